/*
 * Tests the common layer's price arithmetic for cart lines (member and category discounts, tastes,
 * specs, packages), the order payloads built from a cart, parsing of server JSON into members,
 * products and permissions, and the local SQLite helpers. Global.Setting and the test database are
 * shared by every test, and several tests change them (IsCatering, CategoryDiscounts, table rows).
 * The constructor puts both back before each test. Most tests build a line with ToSettleOfProduct,
 * change tastes or components, recompute, and check totals worked out by hand in their comments.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Newtonsoft.Json.Linq;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Model;
using Selvania.Model.Map;
using Xunit;

namespace Selvania.Tests
{
    /// <summary>Selvania.Common: cart line prices, order payloads, server parsing and the local database helpers.</summary>
    public class CommonTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this runs before each one and undoes
        /// what the previous test changed, such as IsCatering set to false or CategoryDiscounts
        /// replaced.
        /// </summary>
        public CommonTests()
        {
            TestDb.Reset();
            // As SyncUserConfig does after login.
            Global.Setting.User = new User { UserId = "u1" };
            // Package tests rely on catering mode being on, where only required components are
            // priced.
            Global.Setting.IsCatering = true;
            // An empty list means no category rate applies, so GetDiscount falls back to the
            // member's own rate.
            Global.Setting.CategoryDiscounts = new List<CategoryDiscount>();
        }

        /// <summary>
        /// A plain line with no member factor, for tests where only the price arithmetic matters.
        /// </summary>
        static SettleOfProduct Line(double price, double count = 1)
        {
            return new Product { OnlineId = 7, Name = "Rice", UnitPriceOfOriginal = price }.ToSettleOfProduct(count);
        }

        // ---------- cart line ----------

        [Fact]
        public void CartLine_FromProduct_TakesMemberDiscountAndMinimumPrice()
        {
            // 50 at a member factor of 0.9 sells at 45; two of them make 90. Minimum: 8 (tenths) of 50 = 40 beats 35.
            var product = new Product { Name = "Fish", UnitPriceOfOriginal = 50, UnitPriceOfMinimum = 35, DiscountOfMinimum = 8 };
            // The second argument is the member factor: 50 × 0.9 = 45 per unit, times 2.
            var line = product.ToSettleOfProduct(2, 0.9);

            Assert.Equal(45, line.UnitPriceOfProduct, 6);
            Assert.Equal(90, line.TotalOfProduct, 6);
            Assert.Equal(90, line.TotalOfSales, 6);
            // DiscountOfMinimum is in tenths: 8 gives 50 × 0.8 = 40, which is above
            // UnitPriceOfMinimum 35, so the larger floor is expected.
            Assert.Equal(40, line.MinimumPrice, 6);
            // The line is expected to hold its own product object, not the catalog instance.
            Assert.NotSame(product, line.Product);
        }

        [Fact]
        public void MemberDiscount_CategoryRateBeatsMemberRate_NoMemberGivesNone()
        {
            var product = new Product { CategoryIdOfFirst = 3, CategoryIdOfSecond = 30 };
            var member = new Member { MemberLevelId = 5, Discount = 8.5 };
            // Without a member the result is null (no discount at all), not a factor of 1.
            Assert.Null(product.GetDiscount(null));
            Assert.Equal(0.85, product.GetDiscount(member).Value, 6);   // tenths → factor
            // A member discount of 0 is read as full price, factor 1, rather than as free.
            Assert.Equal(1, product.GetDiscount(new Member { Discount = 0 }).Value, 6);

            // Both rates cover category 30, the product's second-level category; only the one for
            // level 5, the member's level, is expected to count, so the lower 0.5 of level 6 is
            // ignored and 0.7 replaces 0.85.
            Global.Setting.CategoryDiscounts = new List<CategoryDiscount>
            {
                new CategoryDiscount { MemberLevelId = 6, CategoryIds = new long[] { 30 }, Discount = 0.5 },
                new CategoryDiscount { MemberLevelId = 5, CategoryIds = new long[] { 30 }, Discount = 0.7 }
            };
            Assert.Equal(0.7, product.GetDiscount(member).Value, 6);    // second-level category, member's own level
        }

        [Fact]
        public void CalculatePrice_TastesScaleWithQuantity_GiftFreesOnlyTheProduct()
        {
            // Three units at 10, so the product total is 30.
            var line = Line(10, 3);
            line.Tastes.Add(new Taste { Name = "Spicy", Price = 2, Type = 0 });
            // The per-unit taste price is set by hand; CalculatePrice multiplies it by the count:
            // 2 × 3 = 6, and the unit sale price is 10 + 2 = 12.
            line.UnitPriceOfTaste = 2;
            line.CalculatePrice();
            Assert.Equal(30, line.TotalOfProduct, 6);
            Assert.Equal(6, line.TotalOfTaste, 6);
            Assert.Equal(12, line.UnitPriceOfSales, 6);

            // A gift zeroes only the product part; the tastes are still charged.
            line.IsGift = true;
            line.CalculatePrice();
            Assert.Equal(0, line.TotalOfProduct, 6);
            Assert.Equal(6, line.TotalOfTaste, 6);
        }

        [Fact]
        public void TableTaste_ReplacesTheOriginalPrice()
        {
            // Only a type-2 taste priced separately (PricingMethod 1) sets the opening price.
            var line = Line(10);
            // A type-2 taste with PricingMethod 0 does not replace the price, so the product's own
            // 10 stays.
            line.Tastes.Add(new Taste { Type = 2, PricingMethod = 0, Price = 99 });
            Assert.Equal(10, line.GetOriginalPrice(), 6);
            line.Tastes.Add(new Taste { Type = 2, PricingMethod = 1, Price = 68 });
            Assert.Equal(68, line.GetOriginalPrice(), 6);
        }

        [Fact]
        public void Package_GroupsComponents_RequiredOnesSetTheAddPrice()
        {
            // A, B and C belong to group 1; D names group 7, which the group JSON does not
            // declare.
            var product = new Product
            {
                Name = "Set", UnitPriceOfOriginal = 20, ProductType = ProductType.Packaging,
                PackageGroupJson = "[{\"id\":1,\"name\":\"Main\",\"sort\":1,\"type\":1,\"count\":9,\"maxSelect\":1}]",
                PackageProductsJson = "[" +
                    "{\"product_list_id\":11,\"sv_p_name\":\"A\",\"is_required\":true,\"product_number\":2,\"add_price\":1.5,\"groupingid\":1}," +
                    "{\"product_list_id\":12,\"sv_p_name\":\"B\",\"is_required\":true,\"product_number\":1,\"add_price\":3,\"groupingid\":1}," +
                    "{\"product_list_id\":13,\"sv_p_name\":\"C\",\"is_required\":false,\"product_number\":1,\"add_price\":4,\"groupingid\":1}," +
                    "{\"product_list_id\":14,\"sv_p_name\":\"D\",\"is_required\":false,\"product_number\":1,\"add_price\":5,\"groupingid\":7}]"
            };

            var line = product.ToSettleOfProduct();
            Assert.Equal(2, line.PackageProductGroups.Count);
            var main = line.PackageProductGroups[0];
            var loose = line.PackageProductGroups[1];
            Assert.Equal(new[] { "A", "B", "C" }, main.PackageProducts.Select(q => q.Product.Name));
            // The group's JSON count of 9 is ignored in favour of the three members actually
            // present.
            Assert.Equal(3, main.Total);                 // real member count, not the JSON "count"
            // maxSelect is 1, but two components are required, so the selectable count is raised
            // to fit them.
            Assert.Equal(2, main.SelectedCount);         // raised from 1 so both required ones fit
            Assert.Equal(7, loose.GroupId);              // unknown group id gets its own group
            Assert.Equal(1, loose.SelectedCount);
            // Only required components add: A 2 × 1.5 = 3 plus B 3 = 6; the optional C is left
            // out.
            Assert.Equal(6, line.UnitPriceOfAddPrice, 6);   // 2×1.5 + 3
            Assert.Equal(6, line.TotalOfAddPrice, 6);

            // Outside catering every component is required.
            Global.Setting.IsCatering = false;
            // With catering off all four count: 3 + 3 + 4 + 5 = 15.
            Assert.Equal(15, product.ToSettleOfProduct().UnitPriceOfAddPrice, 6);
        }

        [Fact]
        public void Specs_PriceReplacingSpecIsTheUnitPrice_OthersAdd()
        {
            // ProductDetail's confirm: 鲜榨橙汁 12 with 超大杯 (replaces the price: 20) and an add-on of 2.
            var line = new Product { OnlineId = 3, Name = "鲜榨橙汁", UnitPriceOfOriginal = 12 }.ToSettleOfProduct();
            // The PricingMethod 1 spec replaces the price 12 with 20, and the type-1 add-on adds
            // 2: 22.
            line.SetTastes(new List<Taste> { new Taste { Type = 2, PricingMethod = 1, Price = 20 }, new Taste { Type = 1, Price = 2 } });
            Assert.Equal(22, line.TotalOfSales, 6);
            // Chosen again with 大杯 (+4) instead: the product's own price comes back.
            line.SetTastes(new List<Taste> { new Taste { Type = 2, PricingMethod = 0, Price = 4 } });
            Assert.Equal(16, line.TotalOfSales, 6);
        }

        [Fact]
        public void Package_ChosenPartAddsItsAddPrice()
        {
            var product = new Product
            {
                Name = "午餐套餐", UnitPriceOfOriginal = 40, ProductType = ProductType.Packaging,
                PackageGroupJson = "[{\"id\":2,\"name\":\"任选一份\",\"sort\":1,\"type\":1,\"maxSelect\":1}]",
                PackageProductsJson = "[{\"product_list_id\":2,\"sv_p_name\":\"麻婆豆腐\",\"product_number\":1,\"add_price\":0,\"groupingid\":2}," +
                    "{\"product_list_id\":3,\"sv_p_name\":\"鲜榨橙汁\",\"product_number\":1,\"add_price\":3,\"groupingid\":2}]"
            };
            // With nothing chosen the line sells at the package price alone.
            var line = product.ToSettleOfProduct();
            Assert.Equal(40, line.TotalOfSales, 6);
            // ProductPackageDetail's confirm with 鲜榨橙汁 chosen.
            line.PackageProducts.Add(line.PackageProductGroups[0].PackageProducts[1]);
            line.CalculatePriceOfPackage();
            Assert.Equal(43, line.TotalOfSales, 6);
        }

        // ---------- order payloads ----------

        static SettleOfOrder Order(params SettleOfProduct[] lines)
        {
            // Lines keep the order they are passed in, which the payload tests index into.
            var order = new SettleOfOrder { UserId = "u1", SerialNo = "S1", TableName = "T1" };
            foreach (var line in lines) order.Products.Add(line);
            return order;
        }

        [Fact]
        public void Settle_ScalesLinesToPaidPlusWipeZero_GiftsAndReturnsUnscaled()
        {
            // The gift is recalculated first so its product total is already 0 when the order is
            // built.
            var gift = Line(10); gift.IsGift = true; gift.CalculatePrice();
            // A line with StatusOfReturn 2 is expected to keep its full 30 and take no part in the
            // scaling.
            var back = Line(30); back.StatusOfReturn = 2;
            var order = Order(Line(100), Line(50, 2), gift, back);
            // Receivable 200 counts only the two ordinary lines: 100 + 2 × 50.
            order.AmountOfReceivable = 200;
            order.AmountOfPaid = 178;
            order.WipeZero = 2;

            // factor = (178 + 2) / 200 = 0.9 gives 90 and 90, which add up to the paid 178 plus the wiped 2.
            var data = order.ToDataOfSettle(true);
            Assert.Equal(new[] { 90.0, 90.0, 0.0, 30.0 }, data.prlist.Select(q => q.product_total));
            // order_receivable carries the amount paid, while the wiped amount goes separately
            // into free_change.
            Assert.Equal(178, data.order_receivable, 6);
            Assert.Equal(2, data.free_change, 6);
            Assert.Equal("u1", data.user_id);

            // Without isEqual nothing is scaled.
            Assert.Equal(100, order.ToDataOfSettle().prlist[0].product_total, 6);
        }

        [Fact]
        public void Settle_RoundingRemainderGoesToFirstPositiveLine()
        {
            // Three lines of 100 paid with 100: each 33.3333, which sums to 99.99 at two places.
            var free = Line(0);
            var order = Order(free, Line(100), Line(100), Line(100));
            order.AmountOfPaid = 100;
            var totals = order.ToDataOfSettle(true).prlist.Select(q => q.product_total).ToList();
            Assert.Equal(0, totals[0], 6);
            // 100 × 100/300 = 33.3333 each, which rounds to 33.33 and sums to 99.99; the missing
            // 0.01 goes to the first positive line: 33.3433.
            Assert.Equal(33.3433, totals[1], 4);
            Assert.Equal(33.3333, totals[2], 4);
            Assert.Equal(100, totals.Sum(q => System.Math.Round(q, 2)), 6);
        }

        [Fact]
        public void PlaceOrder_DiscountInTenths_TastesSplitByType()
        {
            // 20 at factor 0.85 is 17 a unit and 34 for two.
            var line = new Product { OnlineId = 7, Name = "Tea", UnitPriceOfOriginal = 20 }.ToSettleOfProduct(2, 0.85);
            line.Tastes.Add(new Taste { OnlineId = 1, Name = "Ice", Price = 1, Type = 0 });
            line.Tastes.Add(new Taste { OnlineId = 2, Name = "Pearl", Price = 2, Type = 1 });
            line.Tastes.Add(new Taste { OnlineId = 3, Name = "Large", Price = 30, Type = 2, PricingMethod = 1 });
            // Ice 1 plus Pearl 2; the price-replacing Large is not counted here, so the payload
            // unit price is 17 + 3 = 20.
            line.UnitPriceOfTaste = 3;
            line.CalculatePrice();
            var order = Order(line);
            order.WithoutListId = 42;

            var data = order.ToDataOfPlaceOrder();
            Assert.Equal(42, data.sv_without_list_id);
            var p = Assert.Single(data.prlist);
            // The factor goes to the server in tenths: 0.85 becomes 8.5.
            Assert.Equal(8.5, p.product_discount, 6);
            Assert.Equal(2, (double)p.product_num, 6);
            Assert.Equal(20, p.product_unitprice, 6);      // 17 + 3 of tastes
            Assert.Equal(40, p.product_total, 6);          // 34 + 6
            Assert.Equal(30, p.product_single_untprice, 6); // the table taste's price
            // Type-0 tastes go into ProductTasteJson; types 1 and 2 go into CateringChargingJson.
            Assert.Equal(new[] { "Ice" }, JArray.Parse((string)p.ProductTasteJson).Select(q => (string)q["Name"]));
            Assert.Equal(new[] { "Pearl", "Large" }, JArray.Parse((string)p.CateringChargingJson).Select(q => (string)q["Name"]));
            Assert.Equal(2, p.ProductTasteTotalMoney, 6);   // only PricingMethod 0 tastes: 1 × 2
            // Only the PricingMethod 0 charge adds: Pearl 2 × 2 = 4; Large's 30 appears only as
            // product_single_untprice.
            Assert.Equal(4, p.ProductChargingTotalMoney, 6);
            Assert.Equal(0, p.ProductSpecTotalMoney, 6);
        }

        // ---------- server data ----------

        [Fact]
        public void ParseMember_NestedTagsAndStringIds()
        {
            // membertag arrives as a JSON string holding an array, and the employee and referrer
            // ids arrive as strings.
            var json = JObject.Parse(@"{ ""member_id"": 9, ""sv_mr_name"": ""Ann"", ""sv_mr_cardno"": ""C9"", ""memberlevel_id"": 5,
                ""sv_ml_commondiscount"": 8.5, ""sv_mw_availableamount"": 12.5,
                ""membertag"": ""[{\""tab\"":3,\""name\"":\""VIP\"",\""clord\"":\""red\""}]"",
                ""sv_commissionemployes"": ""12"", ""sv_recommended_peopleid"": ""n/a"" }");
            var member = ModelConvertHelper.ParseJson<Member>(json);
            Assert.Equal(9, member.OnlineId);
            Assert.Equal("Ann", member.Name);
            Assert.Equal(5, member.MemberLevelId);
            Assert.Equal(8.5, member.Discount.Value, 6);
            Assert.Equal(12.5, member.Balance, 6);
            var tag = Assert.Single(member.MemberTags);
            Assert.Equal(3L, tag.Id);
            Assert.Equal("VIP", tag.Name);
            // A numeric string is converted to 12, and the non-numeric "n/a" leaves ReferrerId
            // null.
            Assert.Equal(12L, member.EmployeeId.Value);
            Assert.Null(member.ReferrerId);
        }

        [Fact]
        public void ParseProduct_ZeroPricesStayUnset()
        {
            var json = JObject.Parse(@"{ ""product_id"": 11, ""sv_p_name"": ""Tea"", ""sv_p_unitprice"": 5.5, ""productcategory_id"": 3,
                ""sv_product_type"": 2, ""sv_pricing_method"": 1, ""sv_mnemonic_code"": ""CH"",
                ""sv_p_minunitprice"": 0, ""sv_p_mindiscount"": 8, ""sv_p_memberprice"": 4.5 }");
            var product = ModelConvertHelper.ParseJson<Product>(json);
            Assert.Equal(11, product.OnlineId);
            Assert.Equal(5.5, product.UnitPriceOfOriginal, 6);
            Assert.Equal(3, product.CategoryIdOfFirst);
            Assert.Equal(2, product.ProductType);
            Assert.Equal(1, product.PricingMethod);
            Assert.Equal("CH", product.MnemonicCode);
            // A minimum price of 0 from the server is read as unset (null), not as a floor of 0.
            Assert.Null(product.UnitPriceOfMinimum);
            Assert.Equal(8, product.DiscountOfMinimum);
            Assert.Equal(4.5, product.UnitPriceOfMember);
        }

        [Fact]
        public void ParsePermission_CateringAndRetailKeys_MissingKeyGrants()
        {
            // The shared sections, with every listed permission denied.
            const string rest = @"""Member"":{""DeleteMember"":false},""Analytics"":{""SalesReport"":false},
                ""SystemManage"":{""Clearing_Operation"":false},""CommodityManage"":{""DeleteCommodity"":false}";
            // In catering mode the _catering keys decide; key_num true is expected to be
            // overridden by key_num_catering false.
            var catering = ("{\"FrontManage\":{\"key_num_catering\":false,\"antiSettlement_catering\":false,\"key_num\":true}," + rest + "}")
                .ParseJsonStr<Permission>();
            Assert.False(catering.SalesclerkOfFront.CanChangeProductNumber);
            Assert.False(catering.SalesclerkOfFront.CanAntiSettlement);
            // These keys are absent, so the permission is granted.
            Assert.True(catering.SalesclerkOfFront.CanOpenNewTable);
            Assert.True(catering.SalesclerkOfFront.CanSettle);
            Assert.False(catering.SalesclerkOfMember.CanDeleteMember);
            Assert.True(catering.SalesclerkOfMember.CanAddMember);
            Assert.False(catering.SalesclerkOfAnalysis.CanReadSalesReport);
            Assert.False(catering.SalesclerkOfSystemManage.CanMinqing);
            Assert.False(catering.SalesclerkOfCommodity.CanDeleteProduct);

            // Without catering keys the retail keys key_num and userbur decide.
            var retail = ("{\"FrontManage\":{\"key_num\":false,\"userbur\":false}," + rest + "}").ParseJsonStr<Permission>();
            Assert.False(retail.SalesclerkOfFront.CanChangeProductNumber);
            Assert.False(retail.SalesclerkOfFront.CanSelectMember);
            Assert.False(retail.SalesclerkOfFront.CanAntiSettlement);   // no catering set: left as it was
        }

        // ---------- local database ----------

        [Fact]
        public void SQLiteHelper_CommitsOneStatement_RollsBackAFailedList()
        {
            // A single parameterized statement; Data is the affected row count.
            var ok = SQLiteHelper.ExecuteNonQuery("INSERT INTO Region (UserId, Name) VALUES (@u, @n)",
                System.Data.CommandType.Text, new SQLiteParameter("@u", "u1"), new SQLiteParameter("@n", "Hall"));
            Assert.True(ok.IsSucc);
            Assert.Equal(1, ok.Data);
            Assert.Equal(1L, TestDb.Scalar("SELECT COUNT(*) FROM Region"));

            // The second statement fails, so the whole list is rolled back and the first insert
            // does not stay.
            var failed = SQLiteHelper.ExecuteNonQueryByList(new List<string>
            {
                "INSERT INTO Region (UserId, Name) VALUES ('u1', 'Garden')",
                "INSERT INTO NoSuchTable VALUES (1)"
            });
            Assert.False(failed.IsSucc);
            Assert.Equal(1L, TestDb.Scalar("SELECT COUNT(*) FROM Region"));

            // Both statements succeed together, taking the count from 1 to 3.
            var both = SQLiteHelper.ExecuteNonQueryByList(new List<string>
            {
                "INSERT INTO Region (UserId, Name) VALUES ('u1', 'Garden')",
                "INSERT INTO Region (UserId, Name) VALUES ('u1', 'Roof')"
            });
            Assert.True(both.IsSucc);
            Assert.Equal(3L, TestDb.Scalar("SELECT COUNT(*) FROM Region"));
        }

        [Fact]
        public void UpdateDatabase_MergesInScope_DeletesOnlyWhenAsked()
        {
            // Two rows for the current user and one for another user with the same OnlineId 1.
            using (var db = new Database())
            {
                db.Add(new Region { UserId = "u1", OnlineId = 1, Name = "Hall" });
                db.Add(new Region { UserId = "u1", OnlineId = 2, Name = "Garden" });
                db.Add(new Region { UserId = "u2", OnlineId = 1, Name = "Other shop" });
            }

            // Only rows matching the scope are merged, matched by OnlineId: Hall is updated,
            // Garden is kept because deletion is off, and Roof is added under the current user.
            var result = DataHelper.UpdateDatabase(new List<Region>
            {
                new Region { UserId = "u1", OnlineId = 1, Name = "Main hall" },
                new Region { OnlineId = 3, Name = "Roof" }           // no user: the current one
            }, q => q.UserId == "u1", (a, b) => a.OnlineId == b.OnlineId);
            Assert.True(result.IsSucc);
            using (var db = new Database())
            {
                var mine = db.Set<Region>().Where(q => q.UserId == "u1").OrderBy(q => q.OnlineId).ToList();
                Assert.Equal(new[] { "Main hall", "Garden", "Roof" }, mine.Select(q => q.Name));
                // The row keeps its first key, so the match is updated rather than deleted and
                // inserted again.
                Assert.Equal(1, mine[0].OfflineId);                  // updated in place
                // The other user's row with the same OnlineId is outside the scope and stays
                // unchanged.
                Assert.Equal("Other shop", db.Set<Region>().Single(q => q.UserId == "u2").Name);
            }

            // The last argument asks for deletion: in-scope rows absent from the list (Main hall,
            // Garden) are removed, and Roof is matched.
            result = DataHelper.UpdateDatabase(new List<Region> { new Region { OnlineId = 3, Name = "Roof" } },
                q => q.UserId == "u1", (a, b) => a.OnlineId == b.OnlineId, true);
            Assert.True(result.IsSucc);
            using (var db = new Database())
            {
                Assert.Equal(new[] { "Roof" }, db.Set<Region>().Where(q => q.UserId == "u1").Select(q => q.Name));
                Assert.Equal(1, db.Set<Region>().Count(q => q.UserId == "u2"));
            }
        }
    }
}
