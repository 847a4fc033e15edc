using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.v3;

// Every test shares the one database file named by App.config, as the program does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: Selvania.Tests.WaitForBackgroundWork]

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

    /// <summary>
    /// The DAL saves some server answers locally on a worker thread (ThreadHelper.QueueUserWorkItem)
    /// while the user is still reading the screen. A test waits for that work before it goes on, so
    /// the work never reads the next test's globals or a list the test is changing.
    /// </summary>
    static class Background
    {
        private static int idle = int.MaxValue;

        /// <summary>Pool threads busy now; the fewest seen before a test is the runner's own.</summary>
        public static int Busy()
        {
            int workers, ports, maxWorkers, maxPorts;
            ThreadPool.GetAvailableThreads(out workers, out ports);
            ThreadPool.GetMaxThreads(out maxWorkers, out maxPorts);
            return maxWorkers - workers;
        }

        public static void Idle()
        {
            idle = System.Math.Min(idle, Busy());
        }

        public static void Wait()
        {
            for (var i = 0; i < 300 && Busy() > idle; i++) Thread.Sleep(10);
        }
    }

    sealed class WaitForBackgroundWorkAttribute : BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest, IXunitTest test) { Background.Idle(); }

        public override void After(MethodInfo methodUnderTest, IXunitTest test) { Background.Wait(); }
    }
}
