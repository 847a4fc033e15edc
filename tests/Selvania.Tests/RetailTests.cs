using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using Xunit;
using RetailInventory = Selvania.Retail.Utils.InventoryManager;
using RetailSettlement = Selvania.Retail.ViewModels.Counter.SettlementPageController;

namespace Selvania.Tests
{
    /// <summary>
    /// The retail sale of Selvania.Retail as RetailModule joins it, against the API stand-in (stubs/ApiServer, in-process):
    /// the Selvania.Retail CounterPageController, FoodsOfNewController, InventoryManager and SettlementPageController run as
    /// they are. The counter page and the cart (CounterCart, and CounterCartController whose base type is built
    /// over that UserControl) are WPF types that Mono cannot load, so where the code goes through them the test
    /// follows their steps (CounterPage.Search/SelectProduct/PrevAddProduct, CounterCartController.AddQuickProduct
    /// and ConfirmedOfPlaceOrder). The recording stand-ins (FfAppIndex, FfPrintBuilder, ...) are those of FastFoodTests.
    /// </summary>
    public class RetailTests
    {
        static readonly Assembly Retail = Assembly.Load("Selvania.Retail");

        /// <summary>The IProductManager that GeneralModule binds (MelveLor SyncProduct, internal).</summary>
        static readonly IProductManager ProductManager = (IProductManager)Activator.CreateInstance(
            Assembly.Load("MelveLor").GetType("MelveLor.View.Synchronize.SyncProduct", true), true);

        public RetailTests()
        {
            Global.Kernel.Rebind<ICounter>().To<RtCounter>().InSingletonScope();
            Global.Kernel.Rebind<IAppIndex>().To<FfAppIndex>().InSingletonScope();
            Global.Kernel.Rebind<IInventoryManager>().To<RetailInventory>();
            Global.Kernel.Rebind<ISettleViewModel>().To<RetailSettlement>().InSingletonScope();
            Global.Kernel.Rebind<ILocalConfigManager>().To<FfLocalConfigManager>().InSingletonScope();
            Global.Kernel.Rebind<IPrintBuilder>().To<FfPrintBuilder>();
            FfPrintBuilder.Printed.Clear();

            Global.Setting.IgnoreStock = false;
            Global.Setting.IsAutoUnbox = true;
            RetailShop();
            if (Global.Setting.User == null || Global.Setting.User.Shop == null)
                Global.Setting.User = new User { UserId = "10001", CodeName = "店长", Shop = new Shop { Name = "测试店" } };
            Global.Setting.ProductBarCodes = new List<ProductBarCode>();
            Global.Setting.Tastes = new Dictionary<long, List<Taste>>();
            Global.Setting.Products = new List<Product>
            {
                new Product { OnlineId = 1, Name = "矿泉水", BarCode = "6900000000011", UnitPriceOfOriginal = 2, QuantityOfStock = 10 },
                new Product { OnlineId = 3, Name = "面包", BarCode = "6900000000035", UnitPriceOfOriginal = 6, QuantityOfStock = 4 },
                new Product { OnlineId = 5, Name = "购物袋", UnitPriceOfOriginal = 0.5, QuantityOfStock = 0, CategoryType = 1 },
                // A bottle sold alone that unboxes from its case (a combination product, type 1: 12 to a case); the case has 2 in stock.
                new Product { OnlineId = 20, Name = "可乐", UnitPriceOfOriginal = 3, QuantityOfStock = 1, ProductType = 1, PackageProductsJson = Parts(21, 12) },
                new Product { OnlineId = 21, Name = "可乐(箱)", UnitPriceOfOriginal = 30, QuantityOfStock = 2 },
                // A package whose stock is that of its parts: 2 waters and 1 bread.
                new Product { OnlineId = 30, Name = "早餐组合", UnitPriceOfOriginal = 9, ProductType = ProductType.PACKAGE, PackageProductsJson = Parts(1, 2, 3, 1) },
                // The counter's package (ProductType 2 with groups, as CounterPage.SelectProduct reads it): all parts required,
                // none in stock of its own.
                new Product { OnlineId = 100, Name = "午餐组合", BarCode = "6900000001001", UnitPriceOfOriginal = 10, QuantityOfStock = 0, ProductType = 2, PackageProductsJson = Parts(1, 2, 3, 1) },
            };
            Counter.LoadOrder(null);
        }

        /// <summary>A retail shop and its owner, who may do everything (a login sets both anew).</summary>
        static void RetailShop()
        {
            Global.Setting.IsCatering = false;
            Global.Setting.Salesclerk = new Salesclerk { Name = "店长" };
        }

        /// <summary>Component JSON as the server sends it: pairs of (product id, count).</summary>
        static string Parts(params long[] idAndCount)
        {
            var json = new JArray();
            for (var i = 0; i < idAndCount.Length; i += 2)
                json.Add(new JObject { { "product_list_id", idAndCount[i] }, { "sv_p_name", "p" + idAndCount[i] }, { "product_number", idAndCount[i + 1] }, { "groupingid", 0 } });
            return json.ToString();
        }

        static RtCounter Counter { get { return (RtCounter)Global.Ioc<ICounter>(); } }

        static IInventoryManager Inventory { get { return Global.Ioc<IInventoryManager>(); } }

        static Product Local(long id) { return Global.Setting.Products.First(q => q.OnlineId == id); }

        static object Call(object target, string method, params object[] args)
        {
            // The retail settlement derives from the catering one: its private steps are found on the base type.
            var type = target.GetType();
            while (type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null) type = type.BaseType;
            return type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        /// <summary>Runs a step that ends in a WPF call (PromptHelper, DispatcherHelper), which Mono cannot load.</summary>
        static void UpToWpf(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                var inner = e;
                while (inner is TargetInvocationException || inner is TypeInitializationException) inner = inner.InnerException ?? inner;
                Assert.True(inner is FileNotFoundException || inner is TypeLoadException || inner.ToString().Contains("Presentation"), inner.ToString());
            }
        }

        /// <summary>A scan as CounterPage.Search → SelectProduct → PrevAddProduct does it for a plain product.</summary>
        static SettleOfProduct Scan(string barcode)
        {
            var found = ProductManager.SearchFromGlobal(-1, -1, barcode);
            var product = Assert.Single(found).ToSettleOfProduct(discountOfMember: 1);
            product.IsNew = true;
            product.IsByBarCode = true;
            var same = Counter.Order.Products.FirstOrDefault(q => q.Product.OnlineId == product.Product.OnlineId && q.Product.OnlineId > 0);
            if (same == null) { Counter.Order.Products.Add(product); return product; }
            same.QuantityOfBuy += product.QuantityOfBuy;
            same.CalculatePrice();
            return same;
        }

        [Fact]
        public void Sale_ScanAgainAddsToTheLine_Package_PlaceAndSettle()
        {
            var server = TestServer.StartAndLogin();
            try
            {
                RetailShop();
                Counter.LoadOrder(null);
                Assert.Equal("收银", FfAppIndex.Selected);
                // The stand-in holds the till's water, bread and package: the package as a product row, with its parts.
                server.Store.Product(1)["sv_p_storage"] = 10;
                server.Store.Product(3)["sv_p_storage"] = 4;
                var row = ApiServer.Json.Copy(server.Store.Product(5));
                row["product_id"] = 100;
                row["sv_p_storage"] = 0;
                row["combination_new"] = Local(100).PackageProductsJson;
                server.Store.Products.Add(row);

                // The same barcode twice: one line of 2.
                var water = Scan("6900000000011");
                Assert.Same(water, Scan("6900000000011"));
                Assert.Single(Counter.Order.Products);
                Assert.Equal(2, water.QuantityOfBuy);
                Assert.Equal(4, water.TotalOfSales, 6);

                // + on the line through the Selvania.Retail FoodsOfNewController, within the stock of 10.
                var line = Activator.CreateInstance(Retail.GetType("Selvania.Retail.ViewModels.Counter.FoodsOfNewController", true), true);
                line.GetType().GetProperty("Product").SetValue(line, water);
                ((ICommand)line.GetType().GetProperty("AddCommand").GetValue(line)).Execute(null);
                Assert.Equal(3, water.QuantityOfBuy);

                // The package: every part required outside catering, so no chooser; its parts' stock allows it.
                var package = Local(100).ToSettleOfProduct(discountOfMember: 1);
                package.IsNew = true;
                foreach (var group in package.PackageProductGroups)
                    foreach (var child in group.PackageProducts.Where(c => c.IsRequired)) { child.IsSelected = true; package.PackageProducts.Add(child); }
                Assert.Equal(2, package.PackageProducts.Count);
                Assert.True(Inventory.CanBuy(package, package.QuantityOfBuy).IsSucc);
                Counter.Order.Products.Add(package);
                var lineOfPackage = Activator.CreateInstance(line.GetType(), true);
                lineOfPackage.GetType().GetProperty("Product").SetValue(lineOfPackage, package);
                Assert.Equal("套", lineOfPackage.GetType().GetProperty("FlagTxt").GetValue(lineOfPackage));

                // 挂单 as CounterCartController.ConfirmedOfPlaceOrder does it, then 取单 as OrderPicker reads it back.
                var order = Counter.Order;
                var serial = ProductService.GetSerialNo(Global.Setting.Token);
                Assert.True(serial.IsSucc, serial.Msg);
                order.SerialNo = serial.Data;
                order.OrderTime = DateTime.Now;
                foreach (var p in order.Products) { p.OrderTime = DateTime.Now; p.SerialNo = order.SerialNo; }
                var placed = ProductService.PlaceOrder(Global.Setting.Token, order);
                Assert.True(placed.IsSucc, placed.Msg);
                Counter.LoadOrder(null);
                var list = OrderService.GetWithoutList(Global.Setting.Token, false, 100, 1, 0, -1);
                Assert.True(list.IsSucc, list.Msg);
                var hung = list.Data.Item2.Single(q => q.wt_nober == placed.Data).ToSettleOfOrder();
                Assert.Equal(2, hung.Products.Count);
                Counter.LoadOrder(hung);

                // 收款 through the retail SettlementPageController: cash 50.
                var settle = (RetailSettlement)Global.Ioc<ISettleViewModel>();
                settle.LoadOrder(hung);
                Assert.Equal(16, settle.AmountOfReceivable, 6);
                settle.PaymentCommand.Execute("现金");
                settle.ChangedPaymentMoneyA(50);
                Assert.Equal(34, settle.Change, 6);
                Assert.True(((ResultInfo<bool>)Call(settle, "CheckSettle")).IsSucc);
                var settled = (ResultInfo<string>)Call(settle, "Settle", hung);
                Assert.True(settled.IsSucc, settled.Msg);
                Call(settle, "CompletedOfSettle", hung);

                // Stock taken (3 waters, and the package's 2 waters and bread), the settle slip printed, and the counter told
                // (ICounter.Settled opens a new order).
                Assert.Equal(5, Local(1).QuantityOfStock);
                Assert.Equal(3, Local(3).QuantityOfStock);
                var slip = Assert.Single(FfPrintBuilder.Printed);
                Assert.Equal(PrinterTemplateType.Settle, slip.PrinterTemplateType);
                Assert.Equal(1, Counter.SettledCount);
                Assert.NotSame(hung, Counter.Order);
                var stored = server.Store.Orders.Single(o => (string)o["order_running_id"] == hung.SerialNo);
                Assert.Equal("现金", (string)stored["order_payment"]);

                // The stand-in took the package's parts, not the package: a sync keeps the till's figures, and a whole
                // return puts the parts back.
                Assert.True(new MelveLor.ViewModel.Synchronize.SyncMainController().Synchronize(true, true, null, a => a()).IsSucc);
                Assert.Equal(new double[] { 5, 3, 0 }, new[] { 1, 3, 100 }.Select(id => Local(id).QuantityOfStock));
                Assert.True(ProductService.Return(Global.Setting.Token, "test", null, (long)stored["sv_order_list_id"]).IsSucc);
                Assert.True(new MelveLor.ViewModel.Synchronize.SyncMainController().Synchronize(true, true, null, a => a()).IsSucc);
                Assert.Equal(new double[] { 10, 4, 0 }, new[] { 1, 3, 100 }.Select(id => Local(id).QuantityOfStock));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void InventoryManager_IgnoreStock_AutoUnbox_PackageStock()
        {
            // Stock: 4 breads; a product of another category type is not tracked.
            Assert.Equal(4, Inventory.CanBuy(3, 4).Data);
            var over = Inventory.CanBuy(3, 5);
            Assert.False(over.IsSucc);
            Assert.Equal("不能大于库存数量：4", over.Msg);
            Assert.Null(Inventory.CanBuy(5, 1000).Data);

            // Stock ignored: nothing is limited.
            Global.Setting.IgnoreStock = true;
            var free = Inventory.CanBuy(3, 50);
            Assert.True(free.IsSucc);
            Assert.Null(free.Data);
            Global.Setting.IgnoreStock = false;

            // Auto-unbox: 1 bottle + 2 cases of 12 = 25 can be sold; without auto-unbox only the 1.
            var unbox = Inventory.CanBuy(20, 25);
            Assert.True(unbox.IsSucc);
            Assert.Equal("自动拆箱", unbox.Msg);
            Assert.Equal("不能大于库存数量：25", Inventory.CanBuy(20, 26).Msg);
            Global.Setting.IsAutoUnbox = false;
            Assert.Equal("不能大于库存数量：1", Inventory.CanBuy(20, 2).Msg);

            // Lines in the open order count.
            Counter.Order.Products.Add(Local(3).ToSettleOfProduct(3));
            Assert.False(Inventory.CanBuy(3, 2).IsSucc);
            Counter.Order.Products.Clear();

            // Package stock is that of its parts: 2 waters and 1 bread a set, so 4 breads allow 4 sets.
            var package = Local(30).ToSettleOfProduct();
            foreach (var part in Local(30).GetPackageProducts()) package.PackageProducts.Add(part);
            Assert.True(Inventory.CanBuy(package, 4).IsSucc);
            Assert.False(Inventory.CanBuy(package, 5).IsSucc);

            // Settling 2 sets takes the parts (4 waters, 2 breads), never the package; a return gives them back.
            package.QuantityOfBuy = 2;
            Inventory.SetInventoryOfSettle(package);
            Assert.Equal(6, Local(1).QuantityOfStock);
            Assert.Equal(2, Local(3).QuantityOfStock);
            Assert.Equal(0, Local(30).QuantityOfStock);
            Inventory.SetInventoryOfReturn(package);
            Assert.Equal(10, Local(1).QuantityOfStock);
            Assert.Equal(4, Local(3).QuantityOfStock);
        }

        [Fact]
        public void QuickCashItem_IsNotStock()
        {
            // The 无码商品 line of CounterCartController.AddQuickProduct (OnlineId -1); its merge runs in that
            // WPF-bound controller and was followed through the code. Stock never limits or moves for it.
            var quick = new Product { OnlineId = -1, Name = "无码商品", UnitPriceOfOriginal = 5 }.ToSettleOfProduct(2);
            Assert.Null(Inventory.CanBuy(quick, 100).Data);
            Inventory.SetInventoryOfSettle(quick);
            Assert.Equal(10, Local(1).QuantityOfStock);
        }

        [Fact]
        public void AppSocket_TakeOutNotice_PullsAndPrintsTheOrders()
        {
            var server = TestServer.StartAndLogin();
            try
            {
                Global.Kernel.Rebind<IUserManager>().To<FfUserManager>().InSingletonScope();
                // common_by_android_refresh_Switch: the take-out print list is pulled (the server marks it printed),
                // then each order's details; the slips print on the UI dispatcher (WPF).
                var takeOut = server.Store.TakeOutOrders.First(o => o.Value<string>("order_id") == "900001");
                Assert.False(takeOut.Value<bool>("printed"));
                UpToWpf(() => Call(new Selvania.Retail.Utils.AppSocket(), "OnTakeawayOrderReceived", new JObject { { "user_id", "10001" } }));
                Assert.True(takeOut.Value<bool>("printed"));
            }
            finally
            {
                server.Stop();
            }
        }
    }

    /// <summary>The counter as the Selvania.Retail CounterPage drives it: the Selvania.Retail CounterPageController without the screen.</summary>
    public class RtCounter : ICounter
    {
        static readonly Type ControllerType = Assembly.Load("Selvania.Retail").GetType("Selvania.Retail.ViewModels.Counter.CounterPageController", true);
        readonly object controller = Activator.CreateInstance(ControllerType, true);

        public int SettledCount;

        public SettleOfOrder Order { get { return (SettleOfOrder)ControllerType.GetProperty("Order").GetValue(controller); } }

        public CateringTable Table { get { return null; } }

        public void LoadOrder(SettleOfOrder order = null)
        {
            ControllerType.GetMethod("LoadOrder").Invoke(controller, new object[] { order });
        }

        public void Reset()
        {
            ControllerType.GetMethod("Reset").Invoke(controller, null);
        }

        /// <summary>As Selvania.Retail CounterPage.Settled: a new order.</summary>
        public void Settled()
        {
            SettledCount++;
            LoadOrder(null);
        }
    }
}
