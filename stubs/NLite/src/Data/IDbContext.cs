// Stand-in for the NLite ORM (replaces the NLite assembly); see DbConfiguration.cs.
namespace NLite.Data
{
    using System;
    using System.Data.SQLite;

    /// <summary>One session on the database: one connection, opened on first use, closed by Dispose.</summary>
    public interface IDbContext : IDisposable
    {
        /// <summary>The mapped table of T; query it with LINQ, write through Insert, Update and Delete.</summary>
        IDbSet<T> Set<T>() where T : class;
    }

    internal sealed class DbContext : IDbContext
    {
        private readonly string connectionString;
        private readonly DbConfiguration configuration;
        private SQLiteConnection connection;

        internal DbContext(string connectionString, DbConfiguration configuration)
        {
            this.connectionString = connectionString;
            this.configuration = configuration;
        }

        public IDbSet<T> Set<T>() where T : class
        {
            return new DbSet<T>(this, configuration.GetMap(typeof(T)));
        }

        internal SQLiteConnection Connection
        {
            get
            {
                if (connection == null)
                {
                    connection = new SQLiteConnection(connectionString);
                    connection.Open();
                }
                return connection;
            }
        }

        public void Dispose()
        {
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }
    }
}
