using System.Configuration;
using System.Data.SQLite;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

// Every test shares the one database file named by App.config, as the program does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selvania.Tests
{
    /// <summary>Makes the test database afresh from the program's own schema (Res/sql.json).</summary>
    static class TestDb
    {
        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["connctionSql"].ConnectionString; }
        }

        public static void Reset()
        {
            var schema = JArray.Parse(File.ReadAllText("sql.json"));
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                foreach (var item in schema)
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "DROP TABLE IF EXISTS \"" + (string)item["name"] + "\";" + (string)item["sql"];
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        public static object Scalar(string sql)
        {
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    return cmd.ExecuteScalar();
                }
            }
        }
    }
}
