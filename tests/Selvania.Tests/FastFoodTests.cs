using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Selvania.Catering.Utils;
using Selvania.Catering.ViewModels.Counter;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using Xunit;

namespace Selvania.Tests
{
    /// <summary>
    /// The fast-food order job of Selvania.Catering/Selvania.Catering.FastFood as the program joins it (FastFoodModule), against the API stand-in
    /// (stubs/ApiServer, in-process): the Selvania.Catering.FastFood controllers and the Catering InventoryManager and
    /// SettlementPageController run as they are; where the code goes through a WPF screen (the counter page,
    /// the cart view, PromptHelper, DispatcherHelper) the test follows the code's steps instead, because Mono
    /// has no PresentationFramework.
    /// </summary>
    public class FastFoodTests : IDisposable
    {
        static readonly Assembly FastFood = Assembly.Load("Selvania.Catering.FastFood");

        // The shared state these tests change, put back afterwards for the other test classes.
        readonly User user = Global.Setting.User;
        readonly string token = Global.Setting.Token;
        readonly Salesclerk salesclerk = Global.Setting.Salesclerk;
        readonly List<Product> products = Global.Setting.Products;
        readonly Dictionary<long, List<Taste>> tastes = Global.Setting.Tastes;
        readonly bool ignoreStock = Global.Setting.IgnoreStock;
        readonly bool isDinner = Global.Setting.IsDinner;
        readonly bool isOffline = Global.IsOffline;
        readonly string serverUrl = Global.ServerUrl;

        public void Dispose()
        {
            Global.Setting.User = user;
            Global.Setting.Token = token;
            Global.Setting.Salesclerk = salesclerk;
            Global.Setting.Products = products;
            Global.Setting.Tastes = tastes;
            Global.Setting.IgnoreStock = ignoreStock;
            Global.Setting.IsDinner = isDinner;
            Global.IsOffline = isOffline;
            Global.ServerUrl = serverUrl;
        }

        public FastFoodTests()
        {
            // As FastFoodModule and GeneralModule bind them; the screens and devices are stand-ins.
            Global.Kernel.Rebind<ICounter>().To<FfCounter>().InSingletonScope();
            Global.Kernel.Rebind<IAppIndex>().To<FfAppIndex>().InSingletonScope();
            Global.Kernel.Rebind<IInventoryManager>().To<InventoryManager>();
            Global.Kernel.Rebind<ISettleViewModel>().To<SettlementPageController>().InSingletonScope();
            Global.Kernel.Rebind<IUserManager>().To<FfUserManager>().InSingletonScope();
            Global.Kernel.Rebind<ILocalConfigManager>().To<FfLocalConfigManager>().InSingletonScope();
            Global.Kernel.Rebind<IPrintBuilder>().To<FfPrintBuilder>();
            FfPrintBuilder.Printed.Clear();

            Global.Setting.IsDinner = false;
            Global.Setting.IgnoreStock = false;
            if (Global.Setting.User == null || Global.Setting.User.Shop == null)
                Global.Setting.User = new User { UserId = "10001", CodeName = "店长", Shop = new Shop { Name = "测试店" } };
            Global.Setting.Products = new List<Product>
            {
                new Product { OnlineId = 1, Name = "宫保鸡丁", UnitPriceOfOriginal = 28, QuantityOfStock = 100 },
                new Product { OnlineId = 2, Name = "麻婆豆腐", UnitPriceOfOriginal = 18, QuantityOfStock = 100, IsMinqing = true, QuantityOfMinqing = 1 },
                new Product { OnlineId = 3, Name = "鲜榨橙汁", UnitPriceOfOriginal = 12, QuantityOfStock = 2, CanChooseSpec = true },
                new Product { OnlineId = 5, Name = "纸巾", UnitPriceOfOriginal = 1, QuantityOfStock = 0, CategoryType = 1 },
                Package(),
            };
            Global.Setting.Tastes = new Dictionary<long, List<Taste>>
            {
                { 3, new List<Taste> { new Taste { OnlineId = 5, Name = "大杯", Price = 4, Type = 2, ProductId = 3 } } },
            };
            Counter.LoadOrder(null);
        }

        static Product Package()
        {
            var json = new JArray
            {
                new JObject { { "product_list_id", 1 }, { "sv_p_name", "宫保鸡丁" }, { "product_number", 1 }, { "is_required", true }, { "groupingid", 0 } },
                new JObject { { "product_list_id", 3 }, { "sv_p_name", "鲜榨橙汁" }, { "product_number", 1 }, { "is_required", true }, { "groupingid", 0 } },
            };
            return new Product { OnlineId = 100, Name = "午餐套餐", UnitPriceOfOriginal = 35, ProductType = 2, PackageProductsJson = json.ToString() };
        }

        static FfCounter Counter { get { return (FfCounter)Global.Ioc<ICounter>(); } }

        static IInventoryManager Inventory { get { return Global.Ioc<IInventoryManager>(); } }

        static Product Local(long id) { return Global.Setting.Products.First(q => q.OnlineId == id); }

        /// <summary>The line CounterPage.SelectProduct makes of a product (member discount 1).</summary>
        static SettleOfProduct Line(long id)
        {
            var product = Local(id).ToSettleOfProduct(1, 1);
            product.IsNew = true;
            return product;
        }

        /// <summary>A Selvania.Catering.FastFood controller (internal) with its Product set.</summary>
        static object Controller(string name, SettleOfProduct product)
        {
            var type = FastFood.GetType("Selvania.Catering.FastFood.ViewModels.Counter." + name, true);
            var controller = Activator.CreateInstance(type, true);
            type.GetProperty("Product").SetValue(controller, product);
            return controller;
        }

        static ICommand Command(object controller, string name)
        {
            return (ICommand)controller.GetType().GetProperty(name).GetValue(controller);
        }

        /// <summary>
        /// Runs a step that ends in a WPF call (PromptHelper, DispatcherHelper): under Mono the call fails for
        /// want of PresentationFramework or PresentationCore, and only that failure is let pass. The steps before it have run.
        /// </summary>
        static void UpToWpf(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                var inner = e;
                while (inner is TargetInvocationException || inner is TypeInitializationException) inner = inner.InnerException ?? inner;
                var file = inner is FileNotFoundException ? ((FileNotFoundException)inner).FileName
                    : inner is TypeLoadException ? System.Text.RegularExpressions.Regex.Match(inner.Message, "assembly '([^']+)'").Groups[1].Value : null;
                var assembly = string.IsNullOrEmpty(file) ? null : new AssemblyName(file).Name;
                Assert.True(assembly == "PresentationFramework" || assembly == "PresentationCore", inner.ToString());
            }
        }

        static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static ApiServer.Server StartAndLogin()
        {
            var server = new ApiServer.Server();
            server.Start(FreePort());
            Global.ServerUrl = server.BaseUrl.TrimEnd('/');
            Global.IsOffline = false;
            var login = LoginService.Userlogin("13800000000", EncryptHelper.GetMd5String("123456"));
            Assert.True(login.IsSucc, login.Msg);
            Global.Setting.Token = login.Data.Item1;
            Global.Setting.User = login.Data.Item2;
            Global.Setting.Salesclerk = login.Data.Item3;
            if (Global.Setting.User.Shop == null) Global.Setting.User.Shop = new Shop { Name = "测试店" };
            return server;
        }

        [Fact]
        public void InventoryManager_SoldOutAndStockRules()
        {
            // Untracked: a product of another category type, and unknown ids, pass with no limit.
            var free = Inventory.CanBuy(5, 1000);
            Assert.True(free.IsSucc);
            Assert.Null(free.Data);
            Assert.True(Inventory.CanBuy(999, 1000).IsSucc);

            // Stock: 2 orange juices in stock.
            var stock = Inventory.CanBuy(3, 2);
            Assert.True(stock.IsSucc);
            Assert.Equal("库存", stock.Msg);
            Assert.Equal(2, stock.Data);
            var over = Inventory.CanBuy(3, 3);
            Assert.False(over.IsSucc);
            Assert.Equal("不能大于库存数量：2", over.Msg);

            // Sold-out (沽清) limit wins over the stock of 100, and holds even when stock is ignored.
            var minqing = Inventory.CanBuy(2, 2);
            Assert.False(minqing.IsSucc);
            Assert.Equal("不能大于沽清数量：1", minqing.Msg);
            Global.Setting.IgnoreStock = true;
            Assert.False(Inventory.CanBuy(2, 2).IsSucc);
            Assert.True(Inventory.CanBuy(3, 50).IsSucc);
            Global.Setting.IgnoreStock = false;

            // New lines already in the order count: one juice in the cart leaves room for one more.
            Counter.Order.Products.Add(Line(3));
            Assert.True(Inventory.CanBuy(3, 1).IsSucc);
            Assert.False(Inventory.CanBuy(3, 2).IsSucc);
            // Lines already sent (not new) do not count.
            Counter.Order.Products[0].IsNew = false;
            Assert.True(Inventory.CanBuy(3, 2).IsSucc);
            Counter.Order.Products.Clear();

            // A package checks each part for its count per set.
            var package = Line(100);
            foreach (var child in package.PackageProductGroups.SelectMany(g => g.PackageProducts).Where(c => c.IsRequired)) package.PackageProducts.Add(child);
            Assert.Equal(2, package.PackageProducts.Count);
            Assert.True(Inventory.CanBuy(package, 2).IsSucc);
            Assert.False(Inventory.CanBuy(package, 3).IsSucc);

            // Deduction: only new lines; a package deducts its parts; a return gives it back, a cancelled return takes it again.
            var rice = Line(1);
            rice.QuantityOfBuy = 3;
            Inventory.SetInventoryOfSettle(rice);
            Assert.Equal(97, Local(1).QuantityOfStock);
            rice.IsNew = false;
            Inventory.SetInventoryOfSettle(rice);
            Assert.Equal(97, Local(1).QuantityOfStock);
            Inventory.SetInventoryOfSettle(package);
            Assert.Equal(96, Local(1).QuantityOfStock);
            Assert.Equal(1, Local(3).QuantityOfStock);
            Inventory.SetInventoryOfReturn(rice);
            Assert.Equal(99, Local(1).QuantityOfStock);
            Inventory.SetInventoryOfReturn(rice, true);
            Assert.Equal(96, Local(1).QuantityOfStock);

            // A sold-out product settled counts down both its stock and its sold-out quantity, on the till and on the
            // server: a sync keeps it sold out, and after a return it sells again.
            var server = TestServer.StartAndLogin();
            try
            {
                server.Store.Product(2)["sv_is_select"] = true;
                server.Store.Product(2)["sv_select_remaining"] = 1;
                var order = Counter.Order;
                order.Products.Add(Line(2));
                var settle = (SettlementPageController)Global.Ioc<ISettleViewModel>();
                settle.LoadOrder(order);
                settle.PaymentCommand.Execute("现金");
                settle.ChangedPaymentMoneyA(18);
                Assert.True(((ResultInfo<string>)Call(settle, "Settle", order)).IsSucc);
                Call(settle, "CompletedOfSettle", order);
                Assert.Equal(0, Local(2).QuantityOfMinqing);
                Assert.Equal(99, Local(2).QuantityOfStock);
                Func<bool> sync = () => new MelveLor.ViewModel.Synchronize.SyncMainController().Synchronize(true, true, null, a => a()).IsSucc;
                Assert.True(sync());
                Assert.Equal("不能大于沽清数量：0", Inventory.CanBuy(2, 1).Msg);
                var stored = server.Store.Orders.Single(o => (string)o["order_running_id"] == order.SerialNo);
                Assert.True(ProductService.Return(Global.Setting.Token, "test", null, (long)stored["sv_order_list_id"]).IsSucc);
                Assert.True(sync());
                Assert.Equal(1, Inventory.CanBuy(2, 1).Data);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void Cart_QuantityChangeThrough003Controllers_BlockedByStock()
        {
            StartAndLogin().Stop();
            // A spec product as ProductDetail confirms it: the chosen spec and its price.
            var juice = Line(3);
            juice.Tastes = new List<Taste> { Global.Setting.Tastes[3][0] };
            juice.UnitPriceOfTaste = 4;
            juice.CalculatePrice();
            Counter.Order.Products.Add(juice);
            Assert.Equal(16, juice.TotalOfSales);

            var line = Controller("FoodsOfNewController", juice);
            Assert.Equal("规", line.GetType().GetProperty("FlagTxt").GetValue(line));

            // + once: stock 2, one in the cart: allowed.
            Command(line, "AddCommand").Execute(null);
            Assert.Equal(2, juice.QuantityOfBuy);
            Assert.Equal(32, juice.TotalOfSales);

            // + again: 3 > 2 in stock, so the controller refuses (its prompt is the WPF boundary).
            UpToWpf(() => Command(line, "AddCommand").Execute(null));
            Assert.Equal(2, juice.QuantityOfBuy);

            // The keypad's check for a typed quantity of 5 says the same.
            var verify = (ResultInfo<bool>)Call(line, "VerifyOfShopping", 5d);
            Assert.False(verify.IsSucc);
            Assert.Equal("不能大于库存数量：2", verify.Msg);

            // Without the permission nothing changes.
            Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeProductNumber = false;
            UpToWpf(() => Command(line, "SubtractCommand").Execute(null));
            Assert.Equal(2, juice.QuantityOfBuy);
            Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeProductNumber = true;

            // - twice removes the line from the order.
            Command(line, "SubtractCommand").Execute(null);
            Assert.Equal(1, juice.QuantityOfBuy);
            Command(line, "SubtractCommand").Execute(null);
            Assert.Empty(Counter.Order.Products);
        }

        [Fact]
        public void OrderJob_PlaceReadBackSettle_OnTheServerStandIn()
        {
            var server = StartAndLogin();
            try
            {
                // The cart: a normal product, a spec product and a package (CounterPage.SelectProduct's steps).
                var order = Counter.Order;
                Assert.Equal("点餐", FfAppIndex.Selected);
                var chicken = Line(1);
                var juice = Line(3);
                juice.Tastes = new List<Taste> { Global.Setting.Tastes[3][0] };
                juice.UnitPriceOfTaste = 4;
                juice.CalculatePrice();
                var package = Line(100);
                foreach (var child in package.PackageProductGroups.SelectMany(g => g.PackageProducts).Where(c => c.IsRequired))
                {
                    child.IsSelected = true;
                    package.PackageProducts.Add(child);
                }
                Assert.True(Inventory.CanBuy(package, package.QuantityOfBuy).IsSucc);
                order.Products.Add(chicken);
                order.Products.Add(juice);
                order.Products.Add(package);

                // The juice is now held twice (alone and in the package): stock 2 allows no more.
                Assert.False(Inventory.CanBuy(juice, 1).IsSucc);

                // 挂单 as Selvania.Catering.FastFood CounterCartController.ConfirmedOfPlaceOrder does it (its loading dialog and thread are WPF).
                order.ShopName = Global.Setting.User.Shop.Name;
                var serial = ProductService.GetSerialNo(Global.Setting.Token);
                Assert.True(serial.IsSucc, serial.Msg);
                order.SerialNo = serial.Data;
                order.OrderTime = DateTime.Now;
                foreach (var p in order.Products) { p.OrderTime = DateTime.Now; p.SerialNo = order.SerialNo; }
                var placed = ProductService.PlaceOrder(Global.Setting.Token, order);
                Assert.True(placed.IsSucc, placed.Msg);
                order.SerialNo = placed.Data;
                // CompletedOfPlaceOrder: stock is deducted for the new lines, then a new order is loaded.
                foreach (var p in order.Products) Inventory.SetInventoryOfSettle(p);
                Assert.Equal(98, Local(1).QuantityOfStock);
                Assert.Equal(0, Local(3).QuantityOfStock);
                Counter.LoadOrder(null);
                Assert.NotSame(order, Counter.Order);

                // 取单: the hung order reads back as OrderPicker reads it.
                var list = OrderService.GetWithoutList(Global.Setting.Token, false, 100, 1, 0, -1);
                Assert.True(list.IsSucc, list.Msg);
                var hung = list.Data.Item2.Single(q => q.wt_nober == order.SerialNo).ToSettleOfOrder();
                Assert.Equal(3, hung.Products.Count);
                Assert.Contains(hung.Products, q => q.Product.OnlineId == 100);
                Counter.LoadOrder(hung);
                Assert.Same(hung, Counter.Order);

                // 收款 through SettlementPageController: cash 200 against what the lines add up to.
                var settle = (SettlementPageController)Global.Ioc<ISettleViewModel>();
                settle.LoadOrder(hung);
                var total = Math.Round(hung.Products.Where(q => q.StatusOfReturn != 2).Sum(q => q.TotalOfSales), 2);
                Assert.True(total > 0);
                Assert.Equal(total, settle.AmountOfReceivable);
                settle.PaymentCommand.Execute("现金");
                settle.ChangedPaymentMoneyA(200);
                Assert.Equal(Math.Round(200 - total, 2), settle.Change);
                var check = (ResultInfo<bool>)Call(settle, "CheckSettle");
                Assert.True(check.IsSucc, check.Msg);
                // (SettleExecute runs the next two steps on a thread behind a loading dialog.)
                var settled = (ResultInfo<string>)Call(settle, "Settle", hung);
                Assert.True(settled.IsSucc, settled.Msg);
                Call(settle, "CompletedOfSettle", hung);
                var slip = Assert.Single(FfPrintBuilder.Printed);
                Assert.Equal(PrinterTemplateType.Settle, slip.PrinterTemplateType);
                Assert.Equal("结账单", slip.PrinterTemplateData.Title);
                Assert.Null(settle.Order);
                Assert.NotSame(hung, Counter.Order);

                // The server has the settled order under the serial number, paid in cash, and the bill is no longer open (selectType 0).
                var stored = server.Store.Orders.Single(o => (string)o["order_running_id"] == hung.SerialNo);
                Assert.Equal("现金", (string)stored["order_payment"]);
                Assert.Equal(total, Math.Round((double)stored["order_receivable"], 2));
                var after = OrderService.GetWithoutList(Global.Setting.Token, false, 100, 1, 0, 0);
                Assert.True(after.IsSucc, after.Msg);
                Assert.DoesNotContain(after.Data.Item2, q => q.wt_nober == hung.SerialNo);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void Settlement_RefusesShortCashAndStoredValueWithoutMember()
        {
            var settle = new SettlementPageController();
            var order = Counter.Order;
            order.Products.Add(Line(1));
            settle.LoadOrder(order);
            Assert.Equal(28, settle.AmountOfReceivable);

            settle.PaymentCommand.Execute("现金");
            settle.ChangedPaymentMoneyA(20);
            var shortCash = (ResultInfo<bool>)Call(settle, "CheckSettle");
            Assert.False(shortCash.IsSucc);
            Assert.Equal("实收金额不足", shortCash.Msg);

            settle.PaymentCommand.Execute("储值卡");
            Assert.Equal(28, settle.PaymentMoneyA);
            Assert.Equal(0, settle.Change);
            var noMember = (ResultInfo<bool>)Call(settle, "CheckSettle");
            Assert.False(noMember.IsSucc);
            Assert.Equal("请先选择会员", noMember.Msg);
        }

        [Fact]
        public void AppSocket_PushedTakeOutAndScanCode_PullTheOrders()
        {
            TestDb.Reset();
            var server = StartAndLogin();
            try
            {
                var socket = new AppSocket();

                // common_by_android_refresh_Switch: the take-out print list is pulled (and marked printed by the
                // server), then the orders' details; printing and the sound run on the UI dispatcher (WPF).
                var takeOut = server.Store.TakeOutOrders.First(o => o.Value<string>("order_id") == "900001");
                Assert.False(takeOut.Value<bool>("printed"));
                UpToWpf(() => Call(socket, "OnTakeawayOrderReceived", new JObject { { "user_id", "10001" } }));
                Assert.True(takeOut.Value<bool>("printed"));

                // lanralor_Catering_PcOrPhone_Switch: a scan-code (mobile) order waiting in the print queue is
                // pulled with sign=true, so the server marks it printed.
                var order = Counter.Order;
                order.Products.Add(Line(1));
                order.SerialNo = ProductService.GetSerialNo(Global.Setting.Token).Data;
                var placed = ProductService.PlaceOrder(Global.Setting.Token, order);
                Assert.True(placed.IsSucc, placed.Msg);
                var bill = server.Store.Bills.Single(b => (string)b["wt_nober"] == placed.Data);
                var entry = new JObject { { "queue", "mobile" }, { "printed", false }, { "order", bill.DeepClone() } };
                server.Store.PrintQueue.Add(entry);
                UpToWpf(() => Call(socket, "OnScanCode", new JObject { { "user_id", "10001" } }));
                Assert.True(entry.Value<bool>("printed"));

                // A scan-code event with nothing waiting is still recorded (接单记录), with no orders: 订单数 0.
                UpToWpf(() => Call(socket, "OnScanCode", new JObject { { "user_id", "10001" } }));
                using (var db = new Selvania.Model.Map.Database())
                {
                    var last = db.Set<OrderNoticeRecord>().OrderByDescending(q => q.OfflineId).First();
                    Assert.Empty(Newtonsoft.Json.JsonConvert.DeserializeObject<List<SettleOfOrder>>(last.OrdersJson));
                }

                // Mp3Player has a sound file for each event (blank placeholders) and does not throw without MCI.
                Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds", "meituan.mp3")));
                Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds", "jiedan_old.mp3")));
                Mp3Player.Play("meituan.mp3");
            }
            finally
            {
                server.Stop();
            }
        }
    }

    /// <summary>The counter as the fast-food CounterPage drives it: the Selvania.Catering.FastFood CounterPageController without the screen.</summary>
    public class FfCounter : ICounter
    {
        static readonly Type ControllerType = Assembly.Load("Selvania.Catering.FastFood").GetType("Selvania.Catering.FastFood.ViewModels.Counter.CounterPageController", true);
        readonly object controller = Activator.CreateInstance(ControllerType, true);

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

        /// <summary>As the fast-food CounterPage: a new order after settling.</summary>
        public void Settled()
        {
            LoadOrder(null);
        }
    }

    public class FfAppIndex : IAppIndex
    {
        public static string Selected;
        public void SelectMenu(string key) { Selected = key; }
        public void ToggleNavBar() { }
        public void Display(string key) { }
        public Func<string, int> FindIndex { get { return key => -1; } }
    }

    public class FfUserManager : IUserManager
    {
        public UserModuleConfigOnline GetUserConfigDetail(string module_code, string config_code) { return null; }
        public List<UserModuleConfigOnline> GetUserConfigDetails(string module_code, string config_code) { return new List<UserModuleConfigOnline>(); }
        public bool GetUserConfigIsEnable(string module_code, string config_code, bool nullValue = false) { return nullValue; }
        public string GetUserConfigValue(string module_code, string config_code, string nullValue = "") { return nullValue; }
        public UserModuleConfigOnline GetOrCreateUserConfigDetail(string module_code, string config_code) { return new UserModuleConfigOnline(); }
    }

    public class FfLocalConfigManager : ILocalConfigManager
    {
        public bool IsEnabled(string groupCode, string configCode, bool defaultValue = false) { return defaultValue; }
        public ResultInfo<bool> UpdateIsEnabled(string groupCode, string configCode, bool isEnabled) { return new ResultInfo<bool> { IsSucc = true, Data = isEnabled }; }
    }

    /// <summary>Records what would be printed.</summary>
    public class FfPrintBuilder : IPrintBuilder
    {
        public static readonly List<FfPrintBuilder> Printed = new List<FfPrintBuilder>();
        public PrinterTemplateData PrinterTemplateData { get; set; }
        public PrinterTemplateType PrinterTemplateType { get; set; }
        public LabelTemplateData LabelTemplateData { get; set; }
        public MemberTemplateData MemberTemplateData { get; set; }
        public ChangeTableTemplateData ChangeTableTemplateData { get; set; }
        public PageInfo PageInfo { get; set; }
        public PageInfoOfLabel PageInfoOfLabel { get; set; }
        public int Copies { get; set; }
        public bool ByIp { get; set; }
        public bool CanRecord { get; set; }
        public void Print() { Printed.Add(this); }
        public void Print(PrintRecord record) { Printed.Add(this); }
        public bool Test(string printerIp, int port, string text) { return false; }
    }
}
