/*
 * Code-based Entity Framework configuration that registers System.Data.SQLite's ADO.NET factory
 * and its EF6 provider services for ExampleContext.
 */
namespace Example
{
    using System.Data.Entity;
    using System.Data.Entity.Core.Common;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    public class SqliteConfiguration : DbConfiguration
    {
        public SqliteConfiguration()
        {
            this.SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            this.SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            // The services come from the EF6 factory but are registered under
            // "System.Data.SQLite", the name given to the plain factory above.
            this.SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
        }
    }
}
