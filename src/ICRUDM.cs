/*
 * Calls a repository operation chosen by the name in target; each member fixes the argument and
 * result types, e.g. MethodObject(2, "Read") reads key 2.
 */
namespace PrileTor.ICRUDS.Standard
{
    using System.Collections.Generic;

    public interface ICRUDM<T>
    {
        object Method(string target);

        object MethodObject(object contentObject, string target);

        T MethodContent(T contentObject, string target);

        List<T> MethodContentList(List<T> contentObject, string target);

        T MethodSearch(SearchInput inputObject, string target);

        List<T> MethodSearchList(SearchInput inputObject, string target);

        object MethodSearchObject(SearchInput inputObject, string target);
    }
}
