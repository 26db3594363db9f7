/*
 * Product entity; CategoryId is the required key of its Category.
 */
namespace Example
{
    public class Product
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int CategoryId { get; set; }

        public Category Category { get; set; }
    }
}
