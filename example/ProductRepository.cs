/*
 * Product repository that replaces the base listing order with ordering by Name.
 */
namespace Example
{
    using System.Data.Entity;
    using System.Linq;
    using PrileTor.CRUDS.Repository.Standard;
    using PrileTor.ICRUDS.Standard;

    public class ProductRepository : EntityRepository<Product>
    {
        public ProductRepository(DbContext context, string relatedObjects = "")
            : base(context, relatedObjects)
        {
        }

        /// <summary>
        /// queryObject is not read, so the order is always by Name; for example, Saw, Hammer, Drill
        /// lists as Drill, Hammer, Saw.
        /// </summary>
        protected override IOrderedQueryable<Product> SortRecords(IQueryable<Product> query, SearchInput queryObject = null)
        {
            return query.OrderBy(x => x.Name);
        }
    }
}
