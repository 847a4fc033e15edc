/*
 * Wraps an NLite data context for model types that implement IDBModelBase. The static constructor
 * builds one shared configuration and registers each ClassMap subclass in this assembly, so
 * mappings exist before any instance is created. Each instance opens its own context, and Dispose
 * releases it.
 */
using System;
using System.Linq;
using NLite.Data;
using System.Reflection;
using NLite.Data.Mapping.Fluent;
using System.Linq.Expressions;

namespace Selvania.Model.Map
{
    public class DataBase : IDisposable
    {
        private static DbConfiguration dbConfiguration;
        private IDbContext dbContext;
        static DataBase()
        {
            dbConfiguration = DbConfiguration.Configure("connctionSql");
            // Each mapping type is created through its parameterless constructor; a ClassMap
            // subclass without one makes Activator throw inside the static constructor.
            foreach (var type in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (type.IsSubclassOf(typeof(ClassMap)))
                {
                    var map = Activator.CreateInstance(type) as ClassMap;
                    dbConfiguration.AddClass(map);
                }
            }
        }

        public DataBase()
        {
            // Callers should dispose every instance, for example with a using block.
            dbContext = dbConfiguration.CreateDbContext();
        }

        public void Dispose()
        {
            dbContext.Dispose();
        }

        public IQueryable<T> Set<T>() where T : class, IDBModelBase, new()
        {
            return dbContext.Set<T>();
        }
        public int Add<T>(T t) where T :class,IDBModelBase,new()
        {
            // The int returned is whatever the repository call reports.
            return (dbContext.Set<T>() as IReqository).Insert(t);
        }
        public int Delete<T>(T t) where T : class, IDBModelBase, new()
        {
            return (dbContext.Set<T>() as IReqository).Delete(t);
        }
        public int Delete<T>(T t, Expression<Func<T,bool>> where) where T : class, IDBModelBase, new()
        {
            // This overload hands the filter expression straight to the set.
            return dbContext.Set<T>().Delete(t, where);
        }
        public int Update<T>(T t) where T : class, IDBModelBase, new()
        {
            return (dbContext.Set<T>() as IReqository).Update(t);
        }
        public int Update<T>(T t, Expression<Func<T, bool>> where) where T : class, IDBModelBase, new()
        {
            return dbContext.Set<T>().Update(t, where);
        }
    }
}
