/*
 * Console demo that runs each repository operation against one in-memory SQLite database and
 * prints the results. Main adds a category and creates products from the arguments or three
 * default names. It then reads, lists, pages, updates and deletes, and finally calls operations by
 * their names. Show formats a product or a list and writes "nothing" for null.
 */
namespace Example
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrileTor.CRUDS.Repository.Standard;
    using PrileTor.ICRUDS.Standard;

    public static class Program
    {
        public static void Main(string[] args)
        {
            // Command-line arguments, when any are given, take the place of the default product
            // names.
            var names = args.Length > 0 ? args : new[] { "Saw", "Hammer", "Drill" };
            // Every context below is built over this one open connection, so all of them see the
            // same in-memory data.
            var connection = ExampleContext.OpenDatabase();
            // Gives a fresh context and repository for each call; the argument names related
            // objects to include, such as "Category".
            Func<string, ProductRepository> repository = related => new ProductRepository(new ExampleContext(connection), related);

            var category = new EntityRepository<Category>(new ExampleContext(connection)).Create(new Category { Name = "Tools" });
            Console.WriteLine($"Create category: #{category.Id} {category.Name}");

            var creator = repository("");
            var created = names.Select(name => creator.Create(new Product { Name = name, CategoryId = category.Id })).ToList();
            Console.WriteLine($"Create: {Show(created)}");

            var first = created.First();
            Console.WriteLine($"Read #{first.Id}: {Show(repository("").Read(first.Id))}");
            Console.WriteLine($"Read #999: {Show(repository("").Read(999))}");
            var all = repository("Category").ListAll();
            Console.WriteLine($"ListAll with Category: {string.Join(", ", all.Select(x => $"{x.Name} in {x.Category?.Name ?? "nothing"}"))}");
            // With the default names, sorted as Drill, Hammer, Saw, page 2 of size 2 holds only
            // Saw.
            Console.WriteLine($"List page 2 of size 2: {Show(repository("").List(new SearchInput { size = 2, page = 2 }))}");
            Console.WriteLine($"List with no size: {Show(repository("").List(new SearchInput()))}");
            Console.WriteLine($"ListTotal: {repository("").ListTotal(new SearchInput())}");
            Console.WriteLine($"ListRandom total 2: {Show(repository("").ListRandom(new SearchInput { total = 2 }))}");

            // A new object, not one read from a context, carrying the existing Id and a changed
            // name.
            var changed = new Product { Id = first.Id, Name = first.Name + " (updated)", CategoryId = category.Id };
            Console.WriteLine($"Update: {Show(repository("").Update(changed))}, read back: {Show(repository("").Read(first.Id))}");
            var last = created.Last();
            Console.WriteLine($"Delete: {Show(repository("").Delete(new Product { Id = last.Id, Name = last.Name, CategoryId = category.Id }))}, left: {Show(repository("").ListAll())}");

            var named = repository("");
            Console.WriteLine($"Method(\"ListAll\"): {Show((List<Product>)named.Method("ListAll"))}");
            Console.WriteLine($"MethodObject({first.Id}, \"Read\"): {Show((Product)named.MethodObject(first.Id, "Read"))}");
            Console.WriteLine($"MethodSearchObject(new SearchInput(), \"ListTotal\"): {named.MethodSearchObject(new SearchInput(), "ListTotal")}");
            // An unknown method name returns null, so ?? prints "nothing".
            Console.WriteLine($"Method(\"Missing\"): {named.Method("Missing") ?? "nothing"}");
        }

        private static string Show(Product product)
        {
            return product == null ? "nothing" : $"#{product.Id} {product.Name}";
        }

        private static string Show(List<Product> products)
        {
            return string.Join(", ", products.Select(Show));
        }
    }
}
