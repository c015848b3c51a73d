/*
 * A generic repository over one EF DbContext, and a unit of work that owns that context. Changes
 * queued through DoWork reach the database only when SaveResult calls SaveChanges, and Dispose
 * releases the context. Every UnitOfWork builds its own Repository on its own context, so two
 * units of work track entities separately and do not share unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Models;
using Portals.Models;

namespace DAL
{
    public interface IUnitOfWork<T> : IDisposable where T : class
    {
        IRepository<T> DoWork { get; }
        void SaveResult();
    }

    public interface IRepository<T> where T : class
    {
        void Add(T entity);
        void Edit(T entity);
        void Delete(T entity);
        void DeleteRange(IEnumerable<T> entities);
        T Find(object id);
        T FirstOrDefault(Expression<Func<T, bool>> predicate);
        IEnumerable<T> List(Expression<Func<T, bool>> predicate);
        bool IsExist(Expression<Func<T, bool>> predicate);
    }

    public class Repository<T> : IRepository<T> where T : class
    {
        readonly DbContext context;
        readonly DbSet<T> set;

        public Repository(DbContext context)
        {
            this.context = context;
            set = context.Set<T>();
        }

        public void Add(T entity) { set.Add(entity); }
        /// <summary>
        /// Attaches a detached entity and marks all its properties modified. Saving then overwrites
        /// every column, nulls included.
        /// </summary>
        public void Edit(T entity) { context.Entry(entity).State = EntityState.Modified; }
        public void Delete(T entity) { set.Remove(entity); }
        public void DeleteRange(IEnumerable<T> entities) { set.RemoveRange(entities); }
        /// <summary>
        /// DbSet.Find returns an entity already tracked by this context before querying the
        /// database.
        /// </summary>
        public T Find(object id) { return set.Find(id); }
        /// <summary>
        /// Taking an Expression lets EF translate the predicate to SQL. A predicate EF cannot
        /// translate throws when the query runs.
        /// </summary>
        public T FirstOrDefault(Expression<Func<T, bool>> predicate) { return set.FirstOrDefault(predicate); }
        /// <summary>
        /// ToList runs the query at once, so the results stay usable after the context is disposed.
        /// </summary>
        public IEnumerable<T> List(Expression<Func<T, bool>> predicate) { return set.Where(predicate).ToList(); }
        public bool IsExist(Expression<Func<T, bool>> predicate) { return set.Any(predicate); }
    }

    /// <summary>
    /// One Entity context per unit of work. A null context is made from the given connection
    /// string; the parameterless form reads the "Entity" connection string.
    /// </summary>
    public class UnitOfWork<T> : IUnitOfWork<T> where T : class
    {
        readonly Entity context;

        public UnitOfWork() : this(new Entity(ManageData.GetSqlConnectionString("Entity")))
        {
        }

        public UnitOfWork(Entity context) : this(context, "")
        {
        }

        public UnitOfWork(Entity context, string connectionString)
        {
            // The connection string is used only when context is null. The one-argument
            // constructor passes "", so a null context there means new Entity("").
            this.context = context ?? new Entity(connectionString);
            DoWork = new Repository<T>(this.context);
        }

        public IRepository<T> DoWork { get; }

        public void SaveResult() { context.SaveChanges(); }

        /// <summary>
        /// Disposes the context even when the caller supplied it, which leaves that context
        /// unusable afterwards.
        /// </summary>
        public void Dispose() { context.Dispose(); }
    }
}
