/*
 * Entity Framework 6 context over a SQLite connection the caller opens and owns, plus a helper
 * that opens an in-memory database and creates its tables in SQL. Every context built over the
 * same open connection sees the same data.
 */
namespace Example
{
    using System.Data.Entity;
    using System.Data.SQLite;

    [DbConfigurationType(typeof(SqliteConfiguration))]
    public class ExampleContext : DbContext
    {
        static ExampleContext()
        {
            // A null initializer stops EF from creating or checking the schema, so OpenDatabase's
            // SQL must create it first.
            Database.SetInitializer<ExampleContext>(null);
        }

        /// <summary>
        /// Passing false leaves the connection open when the context is disposed, which keeps the
        /// in-memory data alive for the next context.
        /// </summary>
        public ExampleContext(SQLiteConnection connection)
            : base(connection, false)
        {
        }

        public DbSet<Category> Categories { get; set; }

        public DbSet<Product> Products { get; set; }

        public static SQLiteConnection OpenDatabase()
        {
            // Each ":memory:" connection gets its own separate, empty database.
            var connection = new SQLiteConnection("Data Source=:memory:");
            connection.Open();

            using (var command = connection.CreateCommand())
            {
                command.CommandText =
                    "CREATE TABLE Categories (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL);" +
                    "CREATE TABLE Products (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL, " +
                    "CategoryId INTEGER NOT NULL REFERENCES Categories (Id));";
                command.ExecuteNonQuery();
            }

            return connection;
        }
    }
}
