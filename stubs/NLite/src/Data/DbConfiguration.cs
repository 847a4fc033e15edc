// Stand-in for the NLite ORM: replaces the NLite assembly (NLite.Data, NLite.Data.Mapping,
// NLite.Data.Mapping.Fluent) that Selvania.Model.Map uses to map its entities onto the local
// SQLite file. Own code, written from the callers in Selvania.Model.Map: fluent ClassMap<T> maps, a configuration
// read from the application's connection strings, and a data context over System.Data.SQLite whose
// Set<T>() reads the table into objects and answers LINQ over them in memory, while Insert, Update
// and Delete run SQL with parameters.
namespace NLite.Data
{
    using NLite.Data.Mapping.Fluent;
    using System;
    using System.Collections.Generic;
    using System.Configuration;

    /// <summary>
    /// The connection string and the maps of one application; creates the data contexts.
    /// </summary>
    public class DbConfiguration
    {
        private readonly string connectionString;
        private readonly Dictionary<Type, ClassMap> maps = new Dictionary<Type, ClassMap>();

        private DbConfiguration(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Reads the named entry of the application's connectionStrings section (providerName
        /// System.Data.SQLite).
        /// </summary>
        public static DbConfiguration Configure(string connectionStringName)
        {
            var settings = ConfigurationManager.ConnectionStrings[connectionStringName];
            if (settings == null)
                throw new ConfigurationErrorsException("No connection string named \"" + connectionStringName + "\" in the application configuration.");
            return new DbConfiguration(settings.ConnectionString);
        }

        /// <summary>Registers a map; a second map of the same entity replaces the first.</summary>
        public DbConfiguration AddClass(ClassMap map)
        {
            if (map == null)
                throw new ArgumentNullException("map");
            lock (maps)
                maps[map.EntityType] = map;
            return this;
        }

        public IDbContext CreateDbContext()
        {
            return new DbContext(connectionString, this);
        }

        internal ClassMap GetMap(Type entityType)
        {
            ClassMap map;
            lock (maps)
                maps.TryGetValue(entityType, out map);
            if (map == null)
                throw new InvalidOperationException("No ClassMap registered for " + entityType.FullName + ".");
            return map;
        }
    }
}
