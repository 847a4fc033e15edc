/*
 * Exercises the local Database wrapper directly: id allocation, Set queries, Update and Delete by
 * entity or by predicate, and the rule that only one instance is open at a time. The constructor
 * resets the database so ids start from 1.
 */
using System.Linq;
using Selvania.Model;
using Selvania.Model.Map;
using Xunit;

namespace Selvania.Tests
{
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            TestDb.Reset();
        }

        [Fact]
        public void Database_AddReadUpdateDelete_AsTheProgramUsesIt()
        {
            using (var db = new Database())
            {
                // Id gives the next id for a table: 1 when empty, 4 after three adds, and the
                // first row later reads back with OfflineId 1.
                Assert.Equal(1, db.Id("Product"));
                db.Add(new Product { UserId = "u1", Name = "Tea", UnitPriceOfOriginal = 5, BarCode = "690" });
                db.Add(new Product { UserId = "u1", Name = "Rice", UnitPriceOfOriginal = 3 });
                db.Add(new Product { UserId = "u2", Name = "Noodle", UnitPriceOfOriginal = 8 });
                Assert.Equal(4, db.Id("Product"));
            }

            using (var db = new Database())
            {
                var mine = db.Set<Product>().Where(q => q.UserId == "u1" && q.UnitPriceOfOriginal > 4).ToList();
                var tea = Assert.Single(mine);
                Assert.Equal("Tea", tea.Name);
                Assert.Equal(1, tea.OfflineId);

                tea.Name = "Green tea";
                db.Update(tea);
                Assert.Equal("Green tea", db.Set<Product>().First(q => q.OfflineId == 1).Name);

                // Update and delete with a where: only the matching rows change.
                var price = new Product { UserId = "u2", Name = "Noodle", UnitPriceOfOriginal = 9 };
                // The predicate form writes the given values into every matching row; only the u2
                // row matches, so Rice keeps its name.
                db.Update(price, q => q.UserId == "u2");
                Assert.Equal(9, db.Set<Product>().First(q => q.UserId == "u2").UnitPriceOfOriginal);
                Assert.Equal("Rice", db.Set<Product>().First(q => q.OfflineId == 2).Name);

                // Deletes both u1 rows by predicate, leaving only the u2 row.
                db.Delete(new Product(), q => q.UserId == "u1");
                Assert.Equal(1, db.Set<Product>().Count());
                db.Delete(db.Set<Product>().First());
                Assert.Empty(db.Set<Product>().ToList());
            }

            // One open instance at a time: another thread's waits until this one is disposed.
            var first = new Database();
            var opened = new System.Threading.ManualResetEventSlim();
            var other = new System.Threading.Thread(() => { using (new Database()) opened.Set(); });
            other.Start();
            // 300 ms without the signal shows the second Database is blocked while the first is
            // still open.
            Assert.False(opened.Wait(300));
            first.Dispose();
            // Disposing the first instance releases the second; the 5 s limit keeps a failure from
            // hanging the test.
            Assert.True(opened.Wait(5000));
            other.Join();
        }
    }
}
