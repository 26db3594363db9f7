/*
 * Provides a generic Entity Framework repository for one entity type T: create, read, update and
 * delete, listing with optional filtering, eager loading, key-based sorting, paging and random
 * sampling, plus calling its own public methods by name. The constructor keeps the DbContext, the
 * DbSet for T and a related-objects string that every listing method reads to decide which
 * navigation properties to Include. The listing methods run the same pipeline: start from the
 * DbSet, apply the Query hook, add Includes, apply the Sort hook, then page or materialise and
 * pass the result through PostList. Each write calls SaveChanges immediately and returns null when
 * no rows were affected.
 */
namespace PrileTor.CRUDS.Repository.Standard
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using PrileTor.ICRUDS.Standard;

    public class EntityRepository<T> : ICRUD<T>, ICRUDL<T>, ICRUDM<T>
        where T : class
    {
        /// <summary>
        /// Delegate types whose signatures mirror the public CRUD, listing and named-method
        /// operations of this repository.
        /// </summary>
        public delegate T CreateDelegate(T contentObject);
        public delegate T DeleteDelegate(T contentObject);

        public delegate List<T> ListDelegate(SearchInput searchInput);
        public delegate T MethodContentDelegate(T contentObject, string target);
        public delegate List<T> MethodContentListDelegate(List<T> contentObject, string target);
        public delegate object MethodDelegate(string target);
        public delegate object MethodObjectDelegate(object contentObject, string target);
        public delegate T MethodSearchDelegate(SearchInput inputObject, string target);
        public delegate List<T> MethodSearchListDelegate(SearchInput inputObject, string target);
        public delegate T ReadDelegate(object key);
        public delegate T UpdateDelegate(T contentObject);
        /// <summary>
        /// Shared by every operation; each write saves through this context immediately.
        /// </summary>
        protected DbContext context;

        protected DbSet<T> entitySet;

        /// <summary>
        /// Either a comma-separated list of navigation paths included by every listing method, or
        /// "methods:paths", where the Includes apply only to the listed method names, e.g.
        /// "List,ListAll:Orders,Address".
        /// </summary>
        protected string relatedObjects;

        public EntityRepository(DbContext context, string relatedObjects = "")
        {
            this.context = context;
            this.relatedObjects = relatedObjects;
            this.entitySet = context.Set<T>();
        }

        /// <summary>
        /// Hook called by Create before Add so subclasses can assign a key; the base returns the
        /// object unchanged.
        /// </summary>
        protected virtual T GenerateNewKey(T contentObject)
        {
            return contentObject;
        }

        /// <summary>
        /// Hook that converts the raw id passed to Read into the type Find expects for the key; the
        /// base passes it through.
        /// </summary>
        protected virtual object GetTypedKey(object key)
        {
            return key;
        }

        /// <summary>
        /// Filtering hook shared by the all-records and list pipelines; queryObject is null when
        /// called for ListAll.
        /// </summary>
        protected virtual IQueryable<T> QueryRecords(IQueryable<T> query, SearchInput queryObject = null)
        {
            return query;
        }

        /// <summary>
        /// Sorts by every primary key member, read from the ObjectContext metadata, in declared
        /// order. The first key gets OrderBy and each later key gets ThenBy, so a composite key (A,
        /// B) becomes OrderBy(A).ThenBy(B). Each selector is built as an expression tree, so it
        /// stays translatable to SQL.
        /// </summary>
        protected virtual IOrderedQueryable<T> SortRecords(IQueryable<T> query, SearchInput queryObject = null)
        {
            var method = "OrderBy";
            foreach (var keyMember in ((IObjectContextAdapter)this.context).ObjectContext.CreateObjectSet<T>().EntitySet.ElementType.KeyMembers)
            {
                var parameter = Expression.Parameter(typeof(T));
                var keySelector = Expression.Lambda(Expression.Property(parameter, keyMember.Name), parameter);
                // Builds a Queryable.OrderBy/ThenBy call on the existing expression, typed by the
                // key property's type, and wraps it in a new query from the same provider.
                query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method, new[] { typeof(T), keySelector.ReturnType }, query.Expression, Expression.Quote(keySelector)));
                method = "ThenBy";
            }

            return (IOrderedQueryable<T>)query;
        }

        protected virtual IQueryable<T> QueryAllRecords(IQueryable<T> query)
        {
            return this.QueryRecords(query);
        }

        protected virtual IOrderedQueryable<T> SortAllRecords(IQueryable<T> query)
        {
            return this.SortRecords(query);
        }

        protected virtual IQueryable<T> QueryListRecords(IQueryable<T> query, SearchInput queryObject)
        {
            return this.QueryRecords(query, queryObject);
        }

        protected virtual IOrderedQueryable<T> SortListRecords(IQueryable<T> query, SearchInput queryObject)
        {
            return this.SortRecords(query, queryObject);
        }

        /// <summary>
        /// Returns up to total randomly chosen records after filtering and Includes; there is no
        /// sorting or paging here.
        /// </summary>
        public virtual List<T> ListRandom(SearchInput queryObject)
        {
            IQueryable<T> query = entitySet;

            query = QueryListRecords(query, queryObject);

            // A colon at index 0 or no colon at all selects the plain comma-list branch; only text
            // before the first colon names methods, and only the part after it names paths.
            if (relatedObjects.IndexOf(":") > 0)
            {
                var keys = relatedObjects.Split(':');
                var methodNameKeys = keys[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var relatedKeys = keys[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var methodKey in methodNameKeys)
                {
                    // Method names match case-insensitively, so "listrandom" also enables these
                    // Includes.
                    if (methodKey.Equals("ListRandom", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (var relatedKey in relatedKeys)
                        {
                            query = query.Include(relatedKey);
                        }
                    }
                }
            }
            else
            {
                foreach (var relatedObject in relatedObjects.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    query = query.Include(relatedObject);
                }
            }

            // Ordering by Guid.NewGuid() gives a fresh random order on every call; total must have
            // a value, because .Value on an empty nullable throws InvalidOperationException.
            return query.OrderBy(x => Guid.NewGuid()).Take(queryObject.total.Value).ToList();
        }

        #region CRUD

        /// <summary>
        /// Returns the entity as tracked after saving, passed through PostCreate, or null if
        /// SaveChanges reported zero affected rows.
        /// </summary>
        public virtual T Create(T contentObject)
        {
            contentObject = this.GenerateNewKey(contentObject);

            T contentObjectCreated = entitySet.Add(contentObject);

            if (context.SaveChanges() > 0)
            {
                contentObjectCreated = this.PostCreate(contentObjectCreated);
                return contentObjectCreated;
            }

            return null;
        }

        protected virtual T PostCreate(T contentObject)
        {
            return contentObject;
        }

        public virtual T Read(object id)
        {
            // Find returns null when no entity has the key, so PostRead overrides must accept
            // null.
            T contentObject = this.PostRead(entitySet.Find(this.GetTypedKey(id)));

            return contentObject;
        }

        protected virtual T PostRead(T contentObject)
        {
            return contentObject;
        }

        public virtual T Update(T contentObject)
        {
            // Attaching and then marking the entry Modified makes SaveChanges write every scalar
            // property, not only the ones that changed.
            entitySet.Attach(contentObject);
            context.Entry(contentObject).State = EntityState.Modified;

            if (context.SaveChanges() > 0)
            {
                contentObject = this.PostUpdate(contentObject);
                return contentObject;
            }

            return null;
        }

        protected virtual T PostUpdate(T contentObject)
        {
            return contentObject;
        }

        /// <summary>
        /// Accepts tracked or detached instances and returns the removed entity via PostDelete, or
        /// null when nothing was deleted.
        /// </summary>
        public virtual T Delete(T contentObject)
        {
            T contentObjectDelete = null;

            // Remove works only on tracked entities, so a detached instance is attached first; one
            // that is already tracked is used as it is.
            if (context.Entry(contentObject).State == EntityState.Detached)
            {
                entitySet.Attach(contentObject);
            }

            contentObjectDelete = entitySet.Remove(contentObject);

            if (context.SaveChanges() > 0)
            {
                contentObjectDelete = this.PostDelete(contentObjectDelete);
                return contentObjectDelete;
            }

            return null;
        }

        protected virtual T PostDelete(T contentObject)
        {
            return contentObject;
        }

        #endregion CRUD

        #region CRUDL

        /// <summary>
        /// Same Include pipeline as List, but without paging and matching the method name
        /// "ListAll".
        /// </summary>
        public virtual List<T> ListAll()
        {
            IQueryable<T> query = entitySet;

            query = this.QueryAllRecords(query);

            if (relatedObjects.IndexOf(":") > 0)
            {
                var keys = relatedObjects.Split(':');
                var methodNameKeys = keys[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var relatedKeys = keys[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var methodKey in methodNameKeys)
                {
                    if (methodKey.Equals("ListAll", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (var relatedKey in relatedKeys)
                        {
                            query = query.Include(relatedKey);
                        }
                    }
                }
            }
            else
            {
                foreach (var relatedObject in relatedObjects.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    query = query.Include(relatedObject);
                }
            }

            var queryObjectOrder = this.SortAllRecords(query);

            // An override of SortAllRecords may return null to skip sorting, and the unsorted
            // query is then materialised.
            if (queryObjectOrder != null)
            {
                List<T> contentMapList = this.PostList(queryObjectOrder.ToList());

                return contentMapList;
            }

            List<T> list = this.PostList(query.ToList());

            return list;
        }

        /// <summary>
        /// Filters, includes, sorts and optionally pages by queryObject; queryObject must not be
        /// null, because size and page are read from it.
        /// </summary>
        public virtual List<T> List(SearchInput queryObject)
        {
            IQueryable<T> query = entitySet;

            query = this.QueryListRecords(query, queryObject);

            if (relatedObjects.IndexOf(":") > 0)
            {
                var keys = relatedObjects.Split(':');
                var methodNameKeys = keys[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var relatedKeys = keys[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var methodKey in methodNameKeys)
                {
                    if (methodKey.Equals("List", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (var relatedKey in relatedKeys)
                        {
                            query = query.Include(relatedKey);
                        }
                    }
                }
            }
            else
            {
                foreach (var relatedObject in relatedObjects.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    query = query.Include(relatedObject);
                }
            }

            var queryObjectOrder = this.SortListRecords(query, queryObject);

            // A missing size or page counts as 0, which turns paging off and returns every
            // filtered row.
            int size = (queryObject.size == null) ? 0 : queryObject.size.Value;
            int page = (queryObject.page == null) ? 0 : queryObject.page.Value;

            if (queryObjectOrder != null)
            {
                // Pages are 1-based: size 10 and page 3 skip 20 rows and take the next 10.
                if (size > 0 && page > 0)
                {
                    List<T> contentMapList = this.PostList(queryObjectOrder.Skip(size * (page - 1)).Take(size).ToList());
                    return contentMapList;
                }
                else
                {
                    List<T> contentMapList = this.PostList(queryObjectOrder.ToList());
                    return contentMapList;
                }
            }

            // When the Sort hook returned null, the same paging is applied to the unsorted query.
            if (size > 0 && page > 0)
            {
                List<T> contentMapList = this.PostList(query.Skip(size * (page - 1)).Take(size).ToList());
                return contentMapList;
            }

            List<T> list = this.PostList(query.ToList());

            return list;
        }

        /// <summary>
        /// Counts with the same filter as List but ignores Includes, sorting and paging, so it
        /// gives the total number of pages to work from.
        /// </summary>
        public virtual int ListTotal(SearchInput queryObject)
        {
            IQueryable<T> query = entitySet;

            query = this.QueryListRecords(query, queryObject);

            return query.Count();
        }

        /// <summary>
        /// Post-processing hook applied to every list that ListAll and List return.
        /// </summary>
        protected virtual List<T> PostList(List<T> contentsList)
        {
            return contentsList;
        }

        #endregion CRUDL

        #region CRUDM

        /// <summary>
        /// The public Method* entry points wrap the target name in a MethodInput and dispatch
        /// through reflection to a public method of that name on the runtime type, so subclass
        /// methods can be called as well.
        /// </summary>
        public virtual object Method(string target)
        {
            var inputMethodObject = new MethodInput()
            {
                Target = target
            };

            var contentMapObject = this.CRUDMethod(inputMethodObject);

            return contentMapObject;
        }

        public virtual object MethodObject(object contentObject, string target)
        {
            var inputMethodObject = new MethodInput()
            {
                Target = target
            };

            var contentMapObject = this.CRUDMethod(contentObject, inputMethodObject);

            return contentMapObject;
        }

        public virtual T MethodContent(T contentObject, string target)
        {
            var inputMethodObject = new MethodInput()
            {
                Target = target
            };

            var contentMapObject = this.CRUDMethodContent(contentObject, inputMethodObject);

            return contentMapObject;
        }

        public virtual List<T> MethodContentList(List<T> contentObject, string target)
        {
            var inputMethodObject = new MethodInput()
            {
                Target = target
            };

            var contentMapObject = this.CRUDMethodList(contentObject, inputMethodObject);

            return contentMapObject;
        }

        public virtual T MethodSearch(SearchInput inputObject, string target)
        {
            var inputMethodObject = new MethodInput()
            {
                Target = target
            };

            var contentMapObject = this.CRUDMethodSearchContent(inputObject, inputMethodObject);

            return contentMapObject;
        }

        public virtual List<T> MethodSearchList(SearchInput inputObject, string target)
        {
            var inputMethodObject = new MethodInput()
            {
                Target = target
            };

            var contentMapListObject = this.CRUDMethodSearchList(inputObject, inputMethodObject);

            return contentMapListObject;
        }

        public virtual object MethodSearchObject(SearchInput inputObject, string target)
        {
            var inputMethodObject = new MethodInput()
            {
                Target = target
            };

            // Because inputMethodObject is typed MethodInput, overload resolution binds this call
            // to the protected overload, not back to this method.
            var contentMapObject = this.MethodSearchObject(inputObject, inputMethodObject);

            return contentMapObject;
        }

        #region Protected Methods

        /// <summary>
        /// GetMethod looks up public methods by name only, so it returns null when none exists and
        /// then the result is null; an overloaded name makes GetMethod throw
        /// AmbiguousMatchException. The target must take no parameters.
        /// </summary>
        protected virtual object CRUDMethod(MethodInput methodInput)
        {
            var method = this.GetType().GetMethod(methodInput.Target);
            if (method != null)
            {
                return this.GetType().InvokeMember(methodInput.Target, BindingFlags.InvokeMethod, null, this, null);
            }
            return null;
        }

        /// <summary>
        /// Passes inputObject as the single argument; the target must accept exactly one parameter
        /// compatible with it.
        /// </summary>
        protected virtual object CRUDMethod(object inputObject, MethodInput methodInput)
        {
            var method = this.GetType().GetMethod(methodInput.Target);
            if (method != null)
            {
                return this.GetType().InvokeMember(methodInput.Target, BindingFlags.InvokeMethod, null, this, new[] { inputObject });
            }
            return null;
        }

        /// <summary>
        /// The result is cast to T, so a target returning another type throws InvalidCastException.
        /// </summary>
        protected virtual T CRUDMethodContent(T contentObject, MethodInput methodInput)
        {
            var method = this.GetType().GetMethod(methodInput.Target);
            if (method != null)
            {
                return (T)this.GetType().InvokeMember(methodInput.Target, BindingFlags.InvokeMethod, null, this, new object[] { contentObject });
            }
            return null;
        }

        /// <summary>
        /// Passes the whole list as one argument; the target's return value must be a List&lt;T&gt;
        /// or null for the cast to succeed.
        /// </summary>
        protected virtual List<T> CRUDMethodList(List<T> contentObject, MethodInput methodInput)
        {
            var method = this.GetType().GetMethod(methodInput.Target);
            if (method != null)
            {
                return (List<T>)this.GetType().InvokeMember(methodInput.Target, BindingFlags.InvokeMethod, null, this, new object[] { contentObject });
            }
            return null;
        }

        /// <summary>
        /// Dispatches to a method taking one SearchInput argument and returning T, such as a custom
        /// search that finds a single record.
        /// </summary>
        protected virtual T CRUDMethodSearchContent(SearchInput inputObject, MethodInput methodInput)
        {
            var method = this.GetType().GetMethod(methodInput.Target);
            if (method != null)
            {
                return (T)this.GetType().InvokeMember(methodInput.Target, BindingFlags.InvokeMethod, null, this, new object[] { inputObject });
            }
            return null;
        }

        /// <summary>
        /// Dispatches to a method taking one SearchInput argument; List is a matching public target
        /// here.
        /// </summary>
        protected virtual List<T> CRUDMethodSearchList(SearchInput inputObject, MethodInput methodInput)
        {
            var method = this.GetType().GetMethod(methodInput.Target);
            if (method != null)
            {
                return (List<T>)this.GetType().InvokeMember(methodInput.Target, BindingFlags.InvokeMethod, null, this, new object[] { inputObject });
            }
            return null;
        }

        /// <summary>
        /// Same dispatch as CRUDMethodSearchList, but the result is returned as object without a
        /// cast, so any return type is accepted.
        /// </summary>
        protected virtual object MethodSearchObject(SearchInput inputObject, MethodInput methodInput)
        {
            var method = this.GetType().GetMethod(methodInput.Target);
            if (method != null)
            {
                return this.GetType().InvokeMember(methodInput.Target, BindingFlags.InvokeMethod, null, this, new object[] { inputObject });
            }
            return null;
        }

        #endregion Protected Methods

        #endregion CRUDM
    }
}
