/*
 * Create, read, update and delete contract for one entity type.
 */
namespace PrileTor.ICRUDS.Standard
{
    public interface ICRUD<T>
    {
        T Create(T contentObject);

        T Read(object id);

        T Update(T contentObject);

        T Delete(T contentObject);
    }
}
