/*
 * Listing contract: every record, a page chosen by SearchInput, or a count.
 */
namespace PrileTor.ICRUDS.Standard
{
    using System.Collections.Generic;

    public interface ICRUDL<T>
    {
        List<T> ListAll();

        List<T> List(SearchInput queryObject);

        int ListTotal(SearchInput queryObject);
    }
}
