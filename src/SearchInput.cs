/*
 * Listing options: size and page for List, total for ListRandom.
 */
namespace PrileTor.ICRUDS.Standard
{
    public class SearchInput
    {
        public int? total { get; set; }

        public int? size { get; set; }

        public int? page { get; set; }
    }
}
