/*
 * Exercises the catering and retail counter and settlement controllers against an in-process API
 * server, and checks the amounts on screen, the fields of the orders the server stores, stock
 * levels and the member kept on an order. The fields keep the global settings and the constructor
 * rebinds the kernel, starts the server, logs in and installs two products. Dispose then stops the
 * server and puts the settings back. Helpers reach non-public steps by reflection and read the
 * values the XAML bindings would show. The small classes at the end record what a controller hands
 * the settle page, the scan dialog and the coupon selector, and open no window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using MelveLor.ViewModel.Home;
using Newtonsoft.Json.Linq;
using Selvania.Catering.Utils;
using Selvania.Catering.ViewModels.Counter;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using Xunit;
using RetailInventory = Selvania.Retail.Utils.InventoryManager;
using ScalesReader = MelveLor.Utils.ScalesReader;
using RetailSettlement = Selvania.Retail.ViewModels.Counter.SettlementPageController;

namespace Selvania.Tests
{
    /// <summary>
    /// The counter and the settlement against the API stand-in (in-process, free port): amounts that follow
    /// the cart, scan pay, coupons, weight barcodes, stock and member of hung orders, auto-unbox, the scale. Screens
    /// (settle page, scan dialog, coupon selector) are stand-ins that record what the controller hands them; the
    /// cart and the customer display are followed through their XAML.
    /// </summary>
    public class CounterSettleTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these capture the global settings
        /// as they were before the constructor changes them; Dispose writes them back.
        /// </summary>
        readonly User user = Global.Setting.User;
        readonly string token = Global.Setting.Token;
        readonly List<Product> products = Global.Setting.Products;
        readonly List<ProductBarCode> barCodes = Global.Setting.ProductBarCodes;
        readonly bool ignoreStock = Global.Setting.IgnoreStock;
        readonly bool isOffline = Global.IsOffline;
        readonly string serverUrl = Global.ServerUrl;
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own server and
        /// its own stored orders, products and configs.
        /// </summary>
        readonly ApiServer.Server server = new ApiServer.Server();

        public void Dispose()
        {
            // The server is stopped first, then every global the constructor or a test changed is
            // restored from the captured fields.
            server.Stop();
            Global.Setting.User = user;
            Global.Setting.Token = token;
            Global.Setting.Products = products;
            Global.Setting.ProductBarCodes = barCodes;
            Global.Setting.IgnoreStock = ignoreStock;
            Global.IsOffline = isOffline;
            Global.ServerUrl = serverUrl;
        }

        public CounterSettleTests()
        {
            // Rebind drops any earlier binding, including the retail ones the easy-retail test
            // leaves in the shared kernel, so each test starts on the catering bindings with
            // singletons that are new to this binding.
            Global.Kernel.Rebind<IAppIndex>().To<FfAppIndex>().InSingletonScope();
            Global.Kernel.Rebind<IUserManager>().To<FfUserManager>().InSingletonScope();
            Global.Kernel.Rebind<ILocalConfigManager>().To<FfLocalConfigManager>().InSingletonScope();
            Global.Kernel.Rebind<IPrintBuilder>().To<FfPrintBuilder>();
            Global.Kernel.Rebind<IScalesReader>().To<FakeScalesReader>().InSingletonScope();
            Global.Kernel.Rebind<IOrderReader>().To<FakeOrderReader>().InSingletonScope();
            Global.Kernel.Rebind<IScanCode>().To<StScanCode>().InSingletonScope();
            Global.Kernel.Rebind<ICouponSelector>().To<StCouponSelector>().InSingletonScope();
            // The catering counter and settlement (FastFoodModule); the easy-retail test rebinds them.
            Global.Kernel.Rebind<ICounter>().To<FfCounter>().InSingletonScope();
            Global.Kernel.Rebind<IInventoryManager>().To<InventoryManager>();
            Global.Kernel.Rebind<ISettleViewModel>().To<SettlementPageController>().InSingletonScope();

            // Listening on port 0 lets the OS pick a free loopback port; its number is read and
            // the listener is released so the server can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            server.Start(port);
            // The base URL is stored without its trailing slash.
            Global.ServerUrl = server.BaseUrl.TrimEnd('/');
            // IsOffline is cleared so the services call the server and do not fall back to local
            // data.
            Global.IsOffline = false;
            // The password is sent as its MD5 hash; a failed login fails the constructor and with
            // it the test, showing the server's message.
            var login = LoginService.Userlogin("13800000000", EncryptHelper.GetMd5String("123456"));
            Assert.True(login.IsSucc, login.Msg);
            Global.Setting.Token = login.Data.Item1;
            Global.Setting.User = login.Data.Item2;
            // The user gets a shop when the server returned none.
            if (Global.Setting.User.Shop == null) Global.Setting.User.Shop = new Shop { Name = "测试店" };

            // Stock is enforced, no extra barcodes exist, and two products are in play: juice
            // (OnlineId 3, 12 each, 50 in stock) and a weighed product (OnlineId 4, number 00008,
            // 16 per unit, 20 in stock).
            Global.Setting.IgnoreStock = false;
            Global.Setting.ProductBarCodes = new List<ProductBarCode>();
            Global.Setting.Products = new List<Product>
            {
                new Product { OnlineId = 3, Name = "鲜榨橙汁", BarCode = "6900000000035", UnitPriceOfOriginal = 12, QuantityOfStock = 50 },
                new Product { OnlineId = 4, Name = "称重花生", ProductNo = "00008", PricingMethod = PricingMethod.Weighting, UnitPriceOfOriginal = 16, QuantityOfStock = 20 },
            };
        }

        static object Call(object target, string method, params object[] args)
        {
            // GetMethod on a derived type does not return a private method declared in a base
            // class, so the loop climbs BaseType until the name is found. A name found nowhere
            // ends with a null type and a NullReferenceException.
            var type = target.GetType();
            while (type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null) type = type.BaseType;
            return type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        /// <summary>A new fast-food order of <paramref name="count"/> juices (12 each), loaded into the settlement.</summary>
        static SettlementPageController FastFoodOrder(int count)
        {
            // LoadOrder(null) gives the counter a new empty order. The settlement then loads that
            // same order object, so lines added to it afterwards change the settlement's amounts.
            // For example, FastFoodOrder(3) yields 3 × 12 = 36.
            var counter = Global.Ioc<ICounter>();
            counter.LoadOrder(null);
            var settle = (SettlementPageController)Global.Ioc<ISettleViewModel>();
            settle.LoadOrder(counter.Order);
            // The second argument is the discount factor; 1 means full price.
            var line = Global.Setting.Products[0].ToSettleOfProduct(count, 1);
            // IsNew marks the line as new, which decides whether stock is taken for it when the
            // order is hung.
            line.IsNew = true;
            counter.Order.Products.Add(line);
            return settle;
        }

        JObject Stored(SettleOfOrder order)
        {
            // Finds the stored order by its serial number; Single throws when the server stored
            // none or more than one.
            return server.Store.Orders.Single(o => (string)o["order_running_id"] == order.SerialNo);
        }

        /// <summary>
        /// Swaps in the retail settlement and counter. Only ICounter, IInventoryManager and
        /// ISettleViewModel are rebound again by the next constructor; ISettle stays bound to
        /// StSettle.
        /// </summary>
        [Fact]
        public void EasyRetail_AmountsFollowTheCart_Cash50Settles36WithChange14()
        {
            Global.Kernel.Rebind<ISettleViewModel>().To<RetailSettlement>().InSingletonScope();
            Global.Kernel.Rebind<ISettle>().To<StSettle>().InSingletonScope();
            Global.Kernel.Rebind<ICounter>().To<EasyCounter>().InSingletonScope();
            Global.Kernel.Rebind<IInventoryManager>().To<RetailInventory>();
            var counter = (EasyCounter)Global.Ioc<ICounter>();
            counter.LoadOrder(null);
            var display = new SecondaryScreenLeftController();
            display.LoadOrder(counter.Order);
            // Counts change notifications from the customer display and the controller's Order
            // changes, to prove both refresh when lines are added.
            var refreshed = 0;
            display.PropertyChanged += (s, e) => refreshed++;
            var shown = 0;
            counter.View.PropertyChanged += (s, e) => { if (e.PropertyName == "Order") shown++; };

            // Three juices at 12 each make 36 payable.
            for (var i = 0; i < 3; i++) counter.Add(Global.Setting.Products[0], "6900000000035");
            var order = counter.Order;
            Assert.Equal(36, order.AmountOfPaid, 6);
            Assert.True(refreshed > 0);
            Assert.True(shown > 0);
            Assert.Equal(36, display.Order.AmountOfReceivable, 6);

            // EasyPay's Confirmed for cash 50, then the settlement's steps behind its loading dialog.
            var settle = (RetailSettlement)Global.Ioc<ISettleViewModel>();
            // Cash is chosen and 50 tendered, so the change is 50 − 36 = 14.
            settle.PaymentCommand.Execute("现金");
            settle.ChangedPaymentMoneyA(50);
            // Settle and CompletedOfSettle are not public, so they are called through Call, in the
            // order the loading dialog runs them.
            var settled = (ResultInfo<string>)Call(settle, "Settle", order);
            Assert.True(settled.IsSucc, settled.Msg);
            Call(settle, "CompletedOfSettle", order);
            Assert.Equal(36, (double)Stored(order)["order_receivable"], 6);
            Assert.Equal(14, (double)Stored(order)["order_change"], 6);
        }

        /// <summary>微信 is the name the settle page gives the online WeChat payment (online, enabled).</summary>
        [Theory]
        [InlineData("扫码支付")]
        [InlineData("微信")]
        public void ScanPay_OpensTheScanDialog_AndStaysPendingUntilPaid(string payment)
        {
            // One juice: the scan dialog must be handed 12 and a Verify callback, and nothing may
            // be stored before payment.
            var settle = FastFoodOrder(1);
            settle.PayCommand.Execute(payment);
            var scan = (StScanCode)Global.Ioc<IScanCode>();
            Assert.Equal(12, scan.Amount, 6);
            Assert.NotNull(scan.Verify);
            Assert.Empty(server.Store.Orders);

            // What the dialog's Verify does with the scanned code, without its thread and dispatcher.
            var order = settle.Order;
            order.Authcode = "134567890123456789";
            // SettleByPayCode blocks until the payment is confirmed, so it runs on a worker while
            // the test drives the server.
            var pending = Task.Run(() => (ResultInfo<string>)Call(settle, "SettleByPayCode", order));
            // Waits up to five seconds for the server to hold exactly one pending payment.
            Assert.True(SpinWait.SpinUntil(() => server.PendingPayments().Count == 1, 5000));
            // After 1.5 seconds the settlement must still be waiting and nothing stored; marking
            // the auth code paid then releases it.
            Thread.Sleep(1500);
            Assert.False(pending.IsCompleted);
            Assert.Empty(server.Store.Orders);
            Assert.True(server.MarkPaid(order.Authcode));
            // Reading Result blocks until the worker returns.
            Assert.True(pending.Result.IsSucc, pending.Result.Msg);
            Assert.Equal(payment, (string)Stored(order)["order_payment"]);
        }

        /// <summary>
        /// Three juices (36) with member VIP001; the coupon with a 30 threshold takes 5 off,
        /// leaving 31.
        /// </summary>
        [Fact]
        public void Coupon_PickedForTheMember_LowersTheAmount()
        {
            var settle = FastFoodOrder(3);
            var member = MemberService.GetMemberList(Global.Setting.Token, 1, 1, "VIP001").Data.Item2.Single();
            // Member is assigned through reflection; PayCommand "优惠券" then hands the member's
            // OnlineId to the selector.
            typeof(SettlementPageController).GetProperty("Member").SetValue(settle, member);
            settle.PayCommand.Execute("优惠券");
            var selector = (StCouponSelector)Global.Ioc<ICouponSelector>();
            Assert.Equal(member.OnlineId, selector.MemberId);

            // The selector lists the member's coupons; the cashier picks 满30减5.
            var coupons = MemberService.GetCouponListByMemberIdOrCouponCode(Global.Setting.Token, selector.MemberId);
            Assert.True(coupons.IsSucc, coupons.Msg);
            // Invoking the selector's Picked callback does what the cashier's choice would do.
            selector.Picked(coupons.Data.Single(c => c.sv_coupon_use_conditions == 30));
            Assert.Equal(31, settle.AmountOfReceivable, 6);

            var order = settle.Order;
            settle.PaymentCommand.Execute("现金");
            Assert.True(((ResultInfo<string>)Call(settle, "Settle", order)).IsSucc);
            // The stored order keeps both amounts: 36 before the coupon in order_receivabley and
            // 31 after it, with 5 as the coupon amount.
            Assert.Equal(36, (double)Stored(order)["order_receivabley"], 6);
            Assert.Equal(31, (double)Stored(order)["order_receivable"], 6);
            Assert.Equal(5, (double)Stored(order)["sv_coupon_amount"], 6);
            // After settling, the member's coupon list holds exactly one entry.
            Assert.Single(MemberService.GetCouponListByMemberIdOrCouponCode(Global.Setting.Token, member.OnlineId).Data);
        }

        /// <summary>
        /// Four juices (48) with a discount of 8, which the asserted numbers show as 12 becoming
        /// 9.6: 48 × 0.8 = 38.4, minus the coupon's 5 = 33.4.
        /// </summary>
        [Fact]
        public void MemberDiscountCouponAndCartChanges_KeepTheAmountRight()
        {
            var settle = FastFoodOrder(4);
            var member = MemberService.GetMemberList(Global.Setting.Token, 1, 1, "VIP001").Data.Item2.Single();
            member.Discount = 8;
            typeof(SettlementPageController).GetProperty("Member").SetValue(settle, member);
            settle.PayCommand.Execute("优惠券");
            ((StCouponSelector)Global.Ioc<ICouponSelector>()).Picked(
                MemberService.GetCouponListByMemberIdOrCouponCode(Global.Setting.Token, member.OnlineId).Data.Single(c => c.sv_coupon_use_conditions == 30));
            Assert.Equal(33.4, settle.AmountOfReceivable, 6);

            // A line added as the counter adds it (member discount), then the cart falls below the coupon's 30.
            var line = Global.Setting.Products[0].ToSettleOfProduct(1, Global.Setting.Products[0].GetDiscount(settle.Member) ?? 1);
            settle.Order.Products.Add(line);
            Assert.Equal(43, settle.AmountOfReceivable, 6);
            settle.Order.Products.Remove(line);
            // Dropping the extra line and cutting to three gives 3 × 9.6 = 28.8, below the
            // coupon's threshold of 30, so the coupon must be removed and CouponId reset to 0.
            settle.Order.Products[0].QuantityOfBuy = 3;
            // CalculatePrice is called after the quantity change so the line's price follows the
            // new quantity.
            settle.Order.Products[0].CalculatePrice();
            Assert.Equal(28.8, settle.AmountOfReceivable, 6);
            Assert.Equal(0, settle.Order.CouponId);
            Assert.Null(settle.Coupon);

            // Without the member, the member's coupon goes too.
            settle.NoMemberCommand.Execute(null);
            Assert.Null(settle.Coupon);
            Assert.Equal(36, settle.AmountOfReceivable, 6);
        }

        [Fact]
        public void WeightBarcode_FindsTheWeighedProductByItsNumber()
        {
            // The product search is created through its non-public constructor, because the type
            // is loaded from the MelveLor assembly by name.
            var manager = (IProductManager)Activator.CreateInstance(
                Assembly.Load("MelveLor").GetType("MelveLor.View.Synchronize.SyncProduct", true), true);
            // The search with that barcode must return exactly one product, the weighed one with
            // OnlineId 4.
            Assert.Equal(4, Assert.Single(manager.SearchFromGlobal(-1, -1, "2000008015005")).OnlineId);
        }

        /// <summary>
        /// Two juices hung, then picked up and settled: stock goes from 50 to 48 when hung and must
        /// stay 48 after settling.
        /// </summary>
        [Fact]
        public void HungThenSettled_DeductsStockOnce()
        {
            var settle = FastFoodOrder(2);
            var order = settle.Order;
            // 挂单 as Selvania.Catering.FastFood CounterCartController does it: placed, then stock taken for the new lines.
            order.SerialNo = ProductService.GetSerialNo(Global.Setting.Token).Data;
            var placed = ProductService.PlaceOrder(Global.Setting.Token, order);
            Assert.True(placed.IsSucc, placed.Msg);
            // Stock is taken per line right after hanging, as the cart does.
            foreach (var p in order.Products) Global.Ioc<IInventoryManager>().SetInventoryOfSettle(p);
            Assert.Equal(48, Global.Setting.Products[0].QuantityOfStock);

            // 取单 as OrderPicker reads it back, then settled.
            var hung = OrderService.GetWithoutList(Global.Setting.Token, false, 100, 1, 0, -1).Data.Item2
                .Single(q => q.wt_nober == placed.Data).ToSettleOfOrder();
            Global.Ioc<ICounter>().LoadOrder(hung);
            settle.LoadOrder(hung);
            Assert.True(((ResultInfo<string>)Call(settle, "Settle", hung)).IsSucc);
            Call(settle, "CompletedOfSettle", hung);
            Assert.Equal(48, Global.Setting.Products[0].QuantityOfStock);
            // 取单 lists the open bills only.
            Assert.DoesNotContain(OrderService.GetWithoutList(Global.Setting.Token, false, 100, 1, 0, -1).Data.Item2, q => q.wt_nober == placed.Data);
        }

        /// <summary>
        /// Member VIP002 with a discount of 8 is added on the server: one juice becomes 9.6.
        /// </summary>
        [Fact]
        public void MemberChosen_HungAndPickedUp_KeepsOneDiscountAndTheMember()
        {
            var vip = new Member { CardNo = "VIP002", Name = "八折会员", MemberLevelId = 1, Discount = 8 };
            Assert.True(MemberService.AddMember(Global.Setting.Token, vip).IsSucc);
            var settle = FastFoodOrder(1);
            typeof(SettlementPageController).GetProperty("Member").SetValue(settle, MemberService.GetMemberList(Global.Setting.Token, 1, 1, "VIP002").Data.Item2.Single());
            Assert.Equal(9.6, settle.AmountOfReceivable, 6);

            // 挂单, then 取单 loaded as CounterPage.LoadOrder does it (the settlement reset first).
            var order = settle.Order;
            order.SerialNo = ProductService.GetSerialNo(Global.Setting.Token).Data;
            var placed = ProductService.PlaceOrder(Global.Setting.Token, order);
            Assert.True(placed.IsSucc, placed.Msg);
            // The settlement is reset before the hung order is loaded, so the member and the 9.6
            // must come back from the stored order alone; 9.6 and not 7.68 shows the discount is
            // applied once.
            settle.Reset();
            var hung = OrderService.GetWithoutList(Global.Setting.Token, false, 100, 1, 0, -1).Data.Item2
                .Single(q => q.wt_nober == placed.Data).ToSettleOfOrder();
            Global.Ioc<ICounter>().LoadOrder(hung);
            settle.LoadOrder(hung);
            Assert.Equal(vip.OnlineId, settle.Member.OnlineId);
            Assert.Equal(9.6, settle.AmountOfReceivable, 6);

            settle.PaymentCommand.Execute("现金");
            Assert.True(((ResultInfo<string>)Call(settle, "Settle", hung)).IsSucc);
            Assert.Equal(9.6, (double)Stored(hung)["order_receivable"], 6);
            // The stored order carries the member's OnlineId in user_cardno.
            Assert.Equal(vip.OnlineId, (long)Stored(hung)["user_cardno"]);
        }

        /// <summary>The binding path of the Text in a view's XAML source that holds the label, or of the next one after it.</summary>
        static string BindingOf(string xaml, string label)
        {
            // Climbs from the test output folder to the folder holding Selvania.sln; the XAML path
            // is relative to it. A parent that never has the file ends in a
            // NullReferenceException.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Selvania.sln"))) dir = dir.Parent;
            // Collects every unqualified Text attribute in document order.
            var texts = XDocument.Load(Path.Combine(dir.FullName, xaml)).Descendants().Select(q => (string)q.Attribute("Text")).Where(q => q != null).ToList();
            // Skips to the first text containing the label, then takes the first binding from
            // there on, which may be the label's own text. First throws when there is none.
            var text = texts.SkipWhile(q => !q.Contains(label)).First(q => q.StartsWith("{Binding"));
            // Returns the path after "{Binding ", for example "SettleViewModel.X" from "{Binding
            // SettleViewModel.X}"; the result is empty when the text does not match.
            return Regex.Match(text, @"\{Binding ([\w.]+)").Groups[1].Value;
        }

        /// <summary>What a binding path reads, property by property on the objects as WPF resolves it.</summary>
        static object Read(object source, string path)
        {
            // Each segment is read as a public instance property of the current object; a missing
            // property or a null along the path throws.
            foreach (var name in path.Split('.')) source = source.GetType().GetProperty(name).GetValue(source);
            return source;
        }

        /// <summary>
        /// CounterCart binds through its controller's SettleViewModel, so the prefix is removed and
        /// the rest is read on the settlement. Two juices give 24.
        /// </summary>
        [Fact]
        public void FastFoodCart_ShowsTheAmount()
        {
            // CounterCart's DataContext is its CounterCartController, whose SettleViewModel is the ISettleViewModel.
            var settle = FastFoodOrder(2);
            var path = BindingOf("Selvania.Catering.FastFood/src/Views/Counter/CounterCart.xaml", "金额");
            Assert.StartsWith("SettleViewModel.", path);
            // The value is compared as an object, so the bound property must be a double equal to
            // 24.0.
            Assert.Equal(24.0, Read(settle, path.Substring("SettleViewModel.".Length)));
        }

        /// <summary>
        /// Same setup as the member-and-coupon test (33.4 payable); tendering 50 gives 50 − 33.4 =
        /// 16.6 change on the customer display.
        /// </summary>
        [Fact]
        public void CustomerDisplay_ShowsWhatTheSettleScreenShows()
        {
            var settle = FastFoodOrder(4);
            var display = new SecondaryScreenLeftController();
            display.LoadOrder(settle.Order);
            var member = MemberService.GetMemberList(Global.Setting.Token, 1, 1, "VIP001").Data.Item2.Single();
            member.Discount = 8;
            typeof(SettlementPageController).GetProperty("Member").SetValue(settle, member);
            settle.PayCommand.Execute("优惠券");
            ((StCouponSelector)Global.Ioc<ICouponSelector>()).Picked(
                MemberService.GetCouponListByMemberIdOrCouponCode(Global.Setting.Token, member.OnlineId).Data.Single(c => c.sv_coupon_use_conditions == 30));
            settle.ChangedPaymentMoneyA(50);

            const string xaml = "MelveLor/src/View/Home/SecondaryScreenLeft.xaml";
            Assert.Equal(33.4, (double)Read(display, BindingOf(xaml, "应收")), 6);
            Assert.Equal(16.6, (double)Read(display, BindingOf(xaml, "找零")), 6);
            // The price column shows the line's price (the member's).
            Assert.Equal(9.6, (double)Read(settle.Order.Products[0], BindingOf(xaml, "{}{0:0.00}")), 6);
        }

        [Fact]
        public void Scale_ChangedPortIsUsedAtOnce()
        {
            // The settings as GeneralModule binds them (SyncUserConfig, internal) and ScalesSettingController saves them.
            var binding = Global.Kernel.Rebind<IUserManager>();
            binding.GetType().GetMethod("To").MakeGenericMethod(Assembly.Load("MelveLor").GetType("MelveLor.View.Synchronize.SyncUserConfig", true)).Invoke(binding, null);
            // The scale is enabled before its settings are written.
            Assert.True(LoginService.UpdateUserConfigIsEnable(Global.Setting.Token, "Set_Hareware_Scale", "Set_Hareware_Scale_Type", true).IsSucc);
            // Writes the scale type, port and baud rate in one call and reports whether the server
            // accepted them.
            Func<string, string, bool> save = (port, baud) => LoginService.UpdateUserConfigsValue(Global.Setting.Token, new List<Tuple<string, string, string>>
            {
                Tuple.Create("Set_Hareware_Scale", "Set_Hareware_Scale_Type", "0"),
                Tuple.Create("Set_Hareware_Scale", "Set_Hareware_Scale_Port", port),
                Tuple.Create("Set_Hareware_Scale", "Set_Hareware_Scale_Baud", baud),
            }).IsSucc;
            Assert.True(save("COM3", "9600"));

            // A reader reading COM3 (this machine has no serial port: the open port is put in place).
            var reader = new ScalesReader();
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            typeof(ScalesReader).GetField("port", flags).SetValue(reader, new SerialPort("COM3", 9600));
            typeof(ScalesReader).GetField("isRunning", flags).SetValue(reader, true);

            // COM7 at 4800 saved: the reader lets COM3 go and opens COM7 (absent here, so it reads nothing).
            Assert.True(save("COM7", "4800"));
            reader.Start();
            Assert.Null(typeof(ScalesReader).GetField("port", flags).GetValue(reader));
            Assert.Equal(0, reader.Status);
        }

        /// <summary>
        /// Auto-unbox is enabled; the bottle (id 20, 1 left) lists the case (id 21, 2 left) in
        /// combination_new with 12 per case.
        /// </summary>
        [Fact]
        public void RetailSalePastTheUnitStock_OpensACase()
        {
            // The shop's 自动拆箱 on; a bottle (1 left) packed 12 to a case (2 left).
            server.Store.ModuleConfigs.Single(c => (string)c["sv_user_config_code"] == "SplitOpenACase")["sv_detail_is_enable"] = true;
            server.Store.Products.Add(new JObject { { "product_id", 21 }, { "sv_p_name", "可乐(箱)" }, { "sv_p_storage", 2 }, { "sv_product_type", 0 } });
            server.Store.Products.Add(new JObject { { "product_id", 20 }, { "sv_p_name", "可乐" }, { "sv_p_storage", 1 }, { "sv_product_type", 1 },
                { "combination_new", new JArray { new JObject { { "product_list_id", 21 }, { "product_number", 12 } } }.ToString() } });

            // A cash sale of 5 bottles at 3 each (15) is settled directly through ProductService.
            var order = new SettleOfOrder { UserId = Global.Setting.User.UserId, PaymentTypeA = "现金", PaymentMoneyA = 15, AmountOfReceivable = 15, AmountOfPaid = 15, SettleTime = DateTime.Now, OrderTime = DateTime.Now };
            order.Products.Add(new Product { OnlineId = 20, Name = "可乐", UnitPriceOfOriginal = 3 }.ToSettleOfProduct(5, 1));
            Assert.True(ProductService.Settle(Global.Setting.Token, order).IsSucc);
            // One case is opened: the bottle goes to 1 + 12 − 5 = 8 and the case to 2 − 1 = 1.
            Assert.Equal(8, (double)server.Store.Product(20)["sv_p_storage"], 6);
            Assert.Equal(1, (double)server.Store.Product(21)["sv_p_storage"], 6);
        }
    }

    /// <summary>The settle page as SettlementPageIPadStyle hands the order to its controller.</summary>
    public class StSettle : ISettle
    {
        /// <summary>
        /// Each member resolves ISettleViewModel on every call, so it follows whatever the kernel
        /// binds at that moment.
        /// </summary>
        public Member Member { get { return Global.Ioc<ISettleViewModel>().Member; } }
        /// <summary>
        /// Show and Close do nothing, so no window is opened.
        /// </summary>
        public void Show() { }
        public void Close() { }
        public void LoadOrder(SettleOfOrder order) { Global.Ioc<ISettleViewModel>().LoadOrder(order); }
        public void Reset() { Global.Ioc<ISettleViewModel>().Reset(); }
    }

    /// <summary>The easy-retail counter as the Selvania.Retail.Easy CounterPage drives it: the Selvania.Retail.Easy CounterPageController without the screen.</summary>
    public class EasyCounter : ICounter
    {
        /// <summary>
        /// The controller type is loaded by name; passing true makes GetType throw if the type is
        /// absent.
        /// </summary>
        static readonly Type ControllerType = Assembly.Load("Selvania.Retail.Easy").GetType("Selvania.Retail.Easy.ViewModels.Counter.CounterPageController", true);
        /// <summary>
        /// The controller is created even if its constructor is not public.
        /// </summary>
        readonly object controller = Activator.CreateInstance(ControllerType, true);

        /// <summary>
        /// Order is read by reflection on each access, so it always returns the controller's
        /// current order.
        /// </summary>
        public SettleOfOrder Order { get { return (SettleOfOrder)ControllerType.GetProperty("Order").GetValue(controller); } }
        /// <summary>What the Selvania.Retail.Easy CounterPage binds (its 应收 reads Order.AmountOfPaid).</summary>
        public System.ComponentModel.INotifyPropertyChanged View { get { return (System.ComponentModel.INotifyPropertyChanged)controller; } }
        public CateringTable Table { get { return null; } }
        /// <summary>
        /// Reset runs before LoadOrder, so no state from a previous order carries over.
        /// </summary>
        public void LoadOrder(SettleOfOrder order = null) { Reset(); ControllerType.GetMethod("LoadOrder").Invoke(controller, new object[] { order }); }
        public void Reset() { ControllerType.GetMethod("Reset").Invoke(controller, null); }
        public void Settled() { ControllerType.GetMethod("Settled").Invoke(controller, null); }

        /// <summary>What SearchExecute does with the product the search found.</summary>
        public void Add(Product product, string search)
        {
            // AddProduct is non-public; it receives both the product and the search text.
            ControllerType.GetMethod("AddProduct", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(controller, new object[] { product, search });
        }
    }

    /// <summary>
    /// Keeps the amount, status and Verify callback the settlement hands the scan dialog, so the
    /// test can read them and run Verify's work itself.
    /// </summary>
    public class StScanCode : IScanCode
    {
        public double Amount { get; set; }
        public int Status { get; set; }
        public Func<string, ResultInfo<bool>> Verify { get; set; }
        public void Show() { }
        public void Close() { }
    }

    /// <summary>
    /// Keeps the member id and the Picked callback the settlement sets; the test calls Picked to
    /// act as the cashier's choice.
    /// </summary>
    public class StCouponSelector : ICouponSelector
    {
        public long MemberId { get; set; }
        public Action<CouponModel> Picked { get; set; }
        public void Show() { }
    }
}
