namespace Tests
{
    using System;
    using System.Data.SQLite;
    using System.Runtime.InteropServices;
    using Xunit;

    // A test that needs SQLite: skipped only where the processor is not x86-64 and
    // System.Data.SQLite.Core's native library cannot open an in-memory database.
    public sealed class SqliteFactAttribute : FactAttribute
    {
        public SqliteFactAttribute()
        {
            if (RuntimeInformation.ProcessArchitecture == Architecture.X64)
            {
                return;
            }

            try
            {
                using (var connection = new SQLiteConnection("Data Source=:memory:"))
                {
                    connection.Open();
                }
            }
            catch (Exception exception)
            {
                this.Skip = $"System.Data.SQLite.Core has no native SQLite library for {RuntimeInformation.ProcessArchitecture}: {exception.GetBaseException().Message.Split('\n')[0]}";
            }
        }
    }
}
