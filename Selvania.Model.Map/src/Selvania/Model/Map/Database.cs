/*
 * Wraps one NLite data context behind a single process-wide lock and offers generic query, insert,
 * update and delete calls on it. The static constructor reads the named connection configuration
 * once and registers every ClassMap subclass in this assembly, so all mappings are in place before
 * the first instance exists. Callers create an instance, run their queries and writes through it,
 * then dispose it, which frees the context and lets the next waiting thread proceed.
 */
namespace Selvania.Model.Map
{
    using Selvania.Model;
    using NLite.Data;
    using NLite.Data.Mapping.Fluent;
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// Each instance owns one data context, created in the constructor and released in Dispose, so
    /// use it in a using block. One lock serves all instances: a thread waits in the constructor
    /// until an instance open on another thread is disposed.
    /// </summary>
    public sealed class Database : IDisposable
    {
        private static DbConfiguration dbConfiguration;

        static Database()
        {
            dbConfiguration = DbConfiguration.Configure("connctionSql");

            foreach (var type in Assembly.GetExecutingAssembly().GetTypes())
            {
                // Activator.CreateInstance needs a parameterless constructor on each map type it
                // finds here.
                if (type.IsSubclassOf(typeof(ClassMap)))
                {
                    var clsMap = Activator.CreateInstance(type) as ClassMap;
                    dbConfiguration.AddClass(clsMap);
                }
            }
        }
        private static object locker = new object();
        IDbContext dbContext;
        public Database()
        {
            // The lock is taken before the context is built. Monitor is reentrant, so one thread
            // may hold several instances at once, and each Dispose releases one level.
            Monitor.Enter(locker);
            dbContext = dbConfiguration.CreateDbContext();
        }

        public void Dispose()
        {
            dbContext.Dispose();
            // Exit is called only when the calling thread holds the lock, because Monitor.Exit
            // throws for a thread that does not.
            if (Monitor.IsEntered(locker))
                Monitor.Exit(locker);
        }

        public IQueryable<T> Set<T>() where T : class, new()
        {
            // The returned query runs only when it is enumerated, so enumerate it before disposing
            // this instance.
            return dbContext.Set<T>();
        }

        public int Add<T>(T t) where T : class, IDatabaseModel, new()
        {
            return dbContext.Set<T>().Insert(t);
        }

        public int Delete<T>(T t) where T : class, IDatabaseModel, new()
        {
            return dbContext.Set<T>().Delete(t);
        }

        public int Delete<T>(T t, Expression<Func<T, bool>> where) where T : class, IDatabaseModel, new()
        {
            return dbContext.Set<T>().Delete(t, where);
        }

        public int Update<T>(T t) where T : class, IDatabaseModel, new()
        {
            return dbContext.Set<T>().Update(t);
        }

        public int Update<T>(T t, Expression<Func<T, bool>> where) where T : class, IDatabaseModel, new()
        {
            return dbContext.Set<T>().Update(t, where);
        }

        /// <summary>
        /// 查询当前id
        /// </summary>
        /// <param name="table_name"></param>
        /// <returns></returns>
        public long Id(string table_name)
        {
            // SQLite stores the last AUTOINCREMENT value for each table in sqlite_sequence. If seq
            // is 41, this returns 42. A table with no row there yet returns 1. The value is only
            // read here; nothing is inserted or reserved.
            var last = dbContext.Set<sqlite_sequence>().FirstOrDefault(q => q.name == table_name);

            if (last != null)
                return last.seq + 1;

            return 1;
        }

    }
}
