/*
 * Repository tests, each on a fresh in-memory SQLite database from OpenDatabase that is disposed
 * when its using block ends. Each test seeds one "Tools" category and named products through a
 * context of its own. It then calls a new ProductRepository, or in one case the base
 * EntityRepository, and checks the result, often through yet another context. The tests rely on
 * products getting Ids 1, 2 and 3 in the order of the names given to Seed.
 */
namespace Tests
{
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    using Example;
    using PrileTor.CRUDS.Repository.Standard;
    using PrileTor.ICRUDS.Standard;
    using Xunit;

    public class EntityRepositoryTests
    {
        [SqliteFact]
        public void CreateSavesTheRecordWithItsNewKey()
        {
            using (var connection = ExampleContext.OpenDatabase())
            {
                var categoryId = Seed(connection);

                var created = Repository(connection).Create(new Product { Name = "Saw", CategoryId = categoryId });

                // The check reads through a separate context, so the record must be saved to the
                // database and not just tracked.
                Assert.Equal("Saw", new ExampleContext(connection).Products.Find(created.Id).Name);
            }
        }

        [SqliteFact]
        public void ReadFindsTheRecordOfTheKey()
        {
            using (var connection = ExampleContext.OpenDatabase())
            {
                Seed(connection, "Saw", "Hammer");

                Assert.Equal("Hammer", Repository(connection).Read(2).Name);
            }
        }

        [SqliteFact]
        public void UpdateSavesADetachedObject()
        {
            using (var connection = ExampleContext.OpenDatabase())
            {
                var categoryId = Seed(connection, "Saw");

                Repository(connection).Update(new Product { Id = 1, Name = "Jigsaw", CategoryId = categoryId });

                Assert.Equal("Jigsaw", new ExampleContext(connection).Products.Find(1).Name);
            }
        }

        [SqliteFact]
        public void DeleteRemovesADetachedObject()
        {
            using (var connection = ExampleContext.OpenDatabase())
            {
                var categoryId = Seed(connection, "Saw", "Hammer");

                Repository(connection).Delete(new Product { Id = 1, Name = "Saw", CategoryId = categoryId });

                // After Id 1 is deleted, only Hammer, Id 2, should remain.
                Assert.Equal(new[] { "Hammer" }, new ExampleContext(connection).Products.Select(x => x.Name).ToArray());
            }
        }

        [SqliteFact]
        public void ListAllGivesEveryRecordSorted()
        {
            using (var connection = ExampleContext.OpenDatabase())
            {
                Seed(connection, "Saw", "Hammer", "Drill");

                // ProductRepository sorts by Name, so the seed order Saw, Hammer, Drill comes back
                // in alphabetical order.
                Assert.Equal(new[] { "Drill", "Hammer", "Saw" }, Names(Repository(connection).ListAll()));
            }
        }

        [SqliteFact]
        public void ListGivesOnePage()
        {
            using (var connection = ExampleContext.OpenDatabase())
            {
                Seed(connection, "Saw", "Hammer", "Drill");

                // Sorted by name the records are Drill, Hammer, Saw; page 2 of size 2 skips two of
                // them and leaves Saw.
                Assert.Equal(new[] { "Saw" }, Names(Repository(connection).List(new SearchInput { size = 2, page = 2 })));
                // The base repository lacks the Name sort, and the test expects its second page to
                // hold Drill, the third seeded record.
                Assert.Equal(new[] { "Drill" }, Names(new EntityRepository<Product>(new ExampleContext(connection)).List(new SearchInput { size = 2, page = 2 })));
            }
        }

        [SqliteFact]
        public void ListTotalCountsTheRecords()
        {
            using (var connection = ExampleContext.OpenDatabase())
            {
                Seed(connection, "Saw", "Hammer", "Drill");

                // An empty SearchInput counts all three records.
                Assert.Equal(3, Repository(connection).ListTotal(new SearchInput()));
            }
        }

        [SqliteFact]
        public void ListRandomGivesTotalDistinctRecordsWithRelatedObjects()
        {
            using (var connection = ExampleContext.OpenDatabase())
            {
                Seed(connection, "Saw", "Hammer", "Drill");

                // total = 2 asks for two records, and "Category" includes each product's Category.
                var list = Repository(connection, "Category").ListRandom(new SearchInput { total = 2 });

                // Counting distinct Ids checks that no record is picked twice.
                Assert.Equal(2, list.Select(x => x.Id).Distinct().Count());
                Assert.All(list, x => Assert.Equal("Tools", x.Category.Name));
            }
        }

        [SqliteFact]
        public void MethodsCallTheRepositoryMethodOfTheName()
        {
            using (var connection = ExampleContext.OpenDatabase())
            {
                var categoryId = Seed(connection, "Saw", "Hammer", "Drill");
                var repository = Repository(connection);

                Assert.Equal(new[] { "Drill", "Hammer", "Saw" }, Names((List<Product>)repository.Method("ListAll")));
                // MethodObject passes 2 as the key to Read.
                Assert.Equal("Hammer", ((Product)repository.MethodObject(2, "Read")).Name);
                // The count comes back boxed as an object and is compared with 3 through Equals.
                Assert.Equal(3, repository.MethodSearchObject(new SearchInput(), "ListTotal"));
                Assert.Equal(new[] { "Saw" }, Names(repository.MethodSearchList(new SearchInput { size = 2, page = 2 }, "List")));
                // The update uses its own context and the check uses another, so the change must
                // reach the database.
                Repository(connection).MethodContent(new Product { Id = 1, Name = "Jigsaw", CategoryId = categoryId }, "Update");
                Assert.Equal("Jigsaw", new ExampleContext(connection).Products.Find(1).Name);
            }
        }

        [SqliteFact]
        public void RelatedObjectsAreIncludedInTheListJobsNamed()
        {
            using (var connection = ExampleContext.OpenDatabase())
            {
                Seed(connection, "Saw");

                // "Category" includes the related object for every list call, while
                // "List:Category" includes it only for List, so ListAll leaves Category null.
                Assert.Equal("Tools", Repository(connection, "Category").ListAll().Single().Category.Name);
                Assert.Equal("Tools", Repository(connection, "List:Category").List(new SearchInput()).Single().Category.Name);
                Assert.Null(Repository(connection, "List:Category").ListAll().Single().Category);
            }
        }

        [SqliteFact]
        public void ListWithoutSizeOrPageGivesTheWholeList()
        {
            using (var connection = ExampleContext.OpenDatabase())
            {
                Seed(connection, "Saw", "Hammer", "Drill");

                // An input without a size, or with page 0, gets no paging, and all three records
                // come back.
                Assert.Equal(3, Repository(connection).List(new SearchInput()).Count);
                Assert.Equal(3, Repository(connection).List(new SearchInput { size = 2, page = 0 }).Count);
            }
        }

        [SqliteFact]
        public void MissingKeyOrMethodNameGivesNull()
        {
            using (var connection = ExampleContext.OpenDatabase())
            {
                Seed(connection, "Saw");

                // An unknown key and an unknown method name both give null rather than throwing.
                Assert.Null(Repository(connection).Read(999));
                Assert.Null(Repository(connection).Method("Missing"));
            }
        }

        /// <summary>
        /// Each call builds a new context over the shared connection, so nothing tracked by an
        /// earlier repository carries over.
        /// </summary>
        private static ProductRepository Repository(SQLiteConnection connection, string relatedObjects = "")
        {
            return new ProductRepository(new ExampleContext(connection), relatedObjects);
        }

        /// <summary>
        /// Adds one "Tools" category and one product per name in a single SaveChanges and returns
        /// the category's generated Id; with no names, only the category is added.
        /// </summary>
        private static int Seed(SQLiteConnection connection, params string[] names)
        {
            var context = new ExampleContext(connection);
            var category = context.Categories.Add(new Category { Name = "Tools" });
            // Products reference the category object rather than an Id, so EF fills in CategoryId
            // when it saves the category.
            context.Products.AddRange(names.Select(name => new Product { Name = name, Category = category }));
            context.SaveChanges();
            return category.Id;
        }

        private static string[] Names(List<Product> products)
        {
            return products.Select(x => x.Name).ToArray();
        }
    }
}
