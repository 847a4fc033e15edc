using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Retail.Easy.ViewModels.Counter;
using Xunit;

namespace Selvania.Tests
{
    /// <summary>
    /// Selvania.Retail.Easy easy retail counter: the pay rules of CounterPageController and a settled sale, run without WPF.
    /// The controllers are internal and PayExecute opens the EasyPay view (a UserControl), so the test builds the
    /// controller by reflection and runs the Verify check that PayExecute hands to EasyPay: the program's own closure;
    /// the sale follows EasyPay's Confirmed to the settlement on the API stand-in.
    /// </summary>
    public class EasyRetailTests
    {
        static readonly Assembly Easy = Assembly.Load("Selvania.Retail.Easy");
        /// <summary>
        /// Passing true makes GetType throw at class load if the controller type is absent, rather
        /// than returning null.
        /// </summary>
        static readonly Type CounterType = Easy.GetType("Selvania.Retail.Easy.ViewModels.Counter.CounterPageController", true);

        /// <summary>
        /// Held as object because the controller type is internal and is only reachable through
        /// CounterType.
        /// </summary>
        readonly object counter;

        /// <summary>
        /// xUnit makes a new instance per test, so each test gets a fresh counter, but the kernel
        /// bindings are global and outlive it.
        /// </summary>
        public EasyRetailTests()
        {
            // As the start binds them (GeneralModule and the shop module), here with stand-ins that record nothing.
            Global.Kernel.Rebind<ISettle>().To<FakeSettle>().InSingletonScope();
            Global.Kernel.Rebind<ISettleViewModel>().To<FakeSettleViewModel>().InSingletonScope();
            Global.Kernel.Rebind<IScalesReader>().To<FakeScalesReader>().InSingletonScope();
            Global.Kernel.Rebind<IOrderReader>().To<FakeOrderReader>().InSingletonScope();
            Global.Kernel.Rebind<IAppIndex>().To<FakeAppIndex>().InSingletonScope();
            ((FakeSettleViewModel)Global.Ioc<ISettleViewModel>()).Member = null;

            // The true argument lets Activator use a non-public constructor.
            counter = Activator.CreateInstance(CounterType, true);
            // Reset runs before LoadOrder so the loaded order starts from cleared counter state.
            CounterType.GetMethod("Reset").Invoke(counter, null);
            // With AmountOfPaid 10 the receivable is 10, which the pay tests rely on: cash 8
            // leaves 2 owed.
            var order = new SettleOfOrder { SerialNo = "20240101001", AmountOfPaid = 10 };
            order.Products.Add(new SettleOfProduct { Product = new Product { OnlineId = 7, Name = "Rice" }, QuantityOfBuy = 1 });
            CounterType.GetMethod("LoadOrder").Invoke(counter, new object[] { order });
        }

        /// <summary>The Verify that PayExecute gives EasyPay for payment method <paramref name="key"/>.</summary>
        Func<double, ResultInfo<bool>> Verify(string key)
        {
            // Single throws unless exactly one nested non-public type has a key field and a method
            // returning ResultInfo<bool>.
            var closure = CounterType.GetNestedTypes(BindingFlags.NonPublic)
                .Single(t => t.GetField("key") != null && t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .Any(m => m.ReturnType == typeof(ResultInfo<bool>)));
            var state = Activator.CreateInstance(closure);
            closure.GetField("key").SetValue(state, key);
            // The one field typed as the controller is pointed at this test's counter, so the
            // check reads this counter's order.
            closure.GetFields().Single(f => f.FieldType == CounterType).SetValue(state, counter);
            var method = closure.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Single(m => m.ReturnType == typeof(ResultInfo<bool>) && m.GetParameters().Length == 1);
            // Errors thrown by the check arrive wrapped in TargetInvocationException.
            return pay => (ResultInfo<bool>)method.Invoke(state, new object[] { pay });
        }

        [Fact]
        public void Pay_OnlyCashGivesChange_AndUnderpaymentIsRefused()
        {
            // Cash 50 against 10 is accepted because cash may give change; WeChat 50 is refused
            // for that reason, WeChat 10 exactly passes, and cash 8 yields "待收2元" since 10 − 8 =
            // 2.
            Assert.True(Verify("现金")(50).IsSucc);
            var wechat = Verify("微信")(50);
            Assert.False(wechat.IsSucc);
            Assert.Equal("仅现金支持找零", wechat.Msg);
            Assert.True(Verify("微信")(10).IsSucc);
            var under = Verify("现金")(8);
            Assert.False(under.IsSucc);
            Assert.Equal("待收2元", under.Msg);
        }

        [Fact]
        public void Pay_StoredValueCard_NeedsTheBalance_AndSettlingDeductsIt()
        {
            // A balance of 6 cannot cover the 10 due, so the stored-value card is refused until
            // the balance is raised to 25.
            var member = new Member { Balance = 6, IntegralAvailable = 1 };
            ((FakeSettleViewModel)Global.Ioc<ISettleViewModel>()).Member = member;
            var poor = Verify("储值卡")(10);
            Assert.False(poor.IsSucc);
            Assert.Equal("会员余额不足", poor.Msg);

            member.Balance = 25;
            Assert.True(Verify("储值卡")(10).IsSucc);

            // What the settlement wrote on the order, as Settled() reads it back into the summary and the member.
            var order = (SettleOfOrder)CounterType.GetProperty("Order").GetValue(counter);
            // These fields stand in for what a settlement writes on the order; Settled then
            // applies them to the member: balance 25 − 10 = 15, points 1 + 10 = 11.
            order.PaymentTypeA = "储值卡";
            order.PaymentMoneyA = 10;
            order.Integral = 10;
            CounterType.GetMethod("Settled").Invoke(counter, null);
            // The 6 is the decimal precision of the double comparison.
            Assert.Equal(15, member.Balance, 6);
            Assert.Equal(11, member.IntegralAvailable);
        }

        /// <summary>
        /// A package (礼包: 1 宫保鸡丁 and 3 鲜榨橙汁) scanned twice at the easy counter and paid in cash, as EasyPay's Confirmed
        /// hands it to the retail settlement (RetailModule's ISettleViewModel): the summary, and the parts' stock after a sync.
        /// </summary>
        [Fact]
        public void Settled_SummaryShowsOrderPaidAndChange()
        {
            var server = TestServer.StartAndLogin();
            // IsCatering is global and saved here so the finally block can put it back.
            var isCatering = Global.Setting.IsCatering;
            try
            {
                Global.Setting.IsCatering = false;
                // The copied row becomes a package (id 100, price 20) made of 1 of product 1 and 3
                // of product 3, by its combination_new JSON.
                var row = ApiServer.Json.Copy(server.Store.Product(5));
                row["product_id"] = 100;
                row["sv_p_name"] = "礼包";
                row["sv_p_barcode"] = "6900000001001";
                row["sv_p_unitprice"] = 20;
                row["combination_new"] = "[{\"product_list_id\":1,\"product_number\":1,\"is_required\":true,\"groupingid\":0},{\"product_list_id\":3,\"product_number\":3,\"is_required\":true,\"groupingid\":0}]";
                server.Store.Products.Add(row);
                // The last argument runs each action it is handed straight away, on the test
                // thread.
                Func<bool> sync = () => new MelveLor.ViewModel.Synchronize.SyncMainController().Synchronize(true, true, null, a => a()).IsSucc;
                Assert.True(sync());

                Global.Kernel.Rebind<ISettleViewModel>().To<Selvania.Retail.ViewModels.Counter.SettlementPageController>().InSingletonScope();
                Global.Kernel.Rebind<IInventoryManager>().To<Selvania.Retail.Utils.InventoryManager>();
                var binding = Global.Kernel.Rebind<IProductManager>();
                // To is called through MakeGenericMethod because SyncProduct is only known as a
                // Type loaded from the MelveLor assembly.
                binding.GetType().GetMethod("To").MakeGenericMethod(Assembly.Load("MelveLor").GetType("MelveLor.View.Synchronize.SyncProduct", true)).Invoke(binding, null);
                var easy = Activator.CreateInstance(CounterType, true);
                CounterType.GetMethod("Reset").Invoke(easy, null);
                // Loading null starts an empty order, so the two scans below build the only line.
                CounterType.GetMethod("LoadOrder").Invoke(easy, new object[] { null });
                for (var i = 0; i < 2; i++)
                {
                    CounterType.GetProperty("Search").SetValue(easy, "6900000001001");
                    ((ICommand)CounterType.GetProperty("SearchCommand").GetValue(easy)).Execute(null);
                }
                var order = (SettleOfOrder)CounterType.GetProperty("Order").GetValue(easy);
                // Two scans of the same barcode add to one line of quantity 2 rather than making
                // two lines.
                Assert.Equal(2, Assert.Single(order.Products).QuantityOfBuy);

                var settle = Global.Ioc<ISettleViewModel>();
                settle.LoadOrder(order);
                settle.PaymentCommand.Execute("现金");
                settle.ChangedPaymentMoneyA(50);
                // Settle is non-public and is looked up on the catering controller type; Invoke
                // accepts the retail instance only if it is of that type.
                var settled = (ResultInfo<string>)typeof(Selvania.Catering.ViewModels.Counter.SettlementPageController)
                    .GetMethod("Settle", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(settle, new object[] { order });
                Assert.True(settled.IsSucc, settled.Msg);
                CounterType.GetMethod("Settled").Invoke(easy, null);
                var info = (SettleInfo)CounterType.GetProperty("SettleInfo").GetValue(easy);
                Assert.Equal(order.SerialNo, info.OrderNo);
                // Two packages at 20 give 40 paid; 50 in cash leaves 10 change.
                Assert.Equal(40, info.Paid, 6);
                Assert.Equal(10, info.Change, 6);

                // The stand-in took the package's parts twice over, and not the package.
                Assert.True(sync());
                // After syncing, product 1 reads 98 and product 3 reads 44, matching two sets
                // taking 2 and 6 of them, while the package row 100 reads 100.
                Assert.Equal(new double[] { 98, 44, 100 }, new long[] { 1, 3, 100 }.Select(id => Global.Setting.Products.Single(p => p.OnlineId == id).QuantityOfStock));
            }
            finally
            {
                // Stopping the server and restoring the flag run even when an assertion fails.
                server.Stop();
                Global.Setting.IsCatering = isCatering;
            }
        }
    }

    public class FakeSettle : ISettle
    {
        public Member Member { get { return Global.Ioc<ISettleViewModel>().Member; } }
        public void Show() { }
        public void Close() { }
        public void LoadOrder(SettleOfOrder order) { }
        public void Reset() { }
    }

    public class FakeSettleViewModel : Selvania.Frame.Mvvm.PropertyChangedBase, ISettleViewModel
    {
        public Member Member { get; set; }
        /// <summary>
        /// Returns null so no PaymentInfo, and with it no WPF image, is ever created.
        /// </summary>
        public ObservableCollection<PaymentInfo> PaymentMethods { get { return null; } }   // PaymentInfo holds a WPF image
        /// <summary>
        /// The commands accept any parameter and do nothing.
        /// </summary>
        public ICommand PayCommand { get; } = new DelegateCommand(o => { });
        public ICommand PaymentCommand { get; } = new DelegateCommand(o => { });
        public ICommand SearchCommand { get; } = new DelegateCommand(o => { });
        public ICommand CashBoxCommand { get; } = new DelegateCommand(o => { });
        public ICommand SettleCommand { get; } = new DelegateCommand(o => { });
        public ICommand NoMemberCommand { get; } = new DelegateCommand(o => { });
        public void Attach(ISettle view) { }
        public void LoadOrder(SettleOfOrder order) { }
        public void Reset() { }
        public void BeginSettle() { }
        public void EndSettle() { }
        public void ChangedPaymentMoneyA(double pay) { }
    }

    public class FakeScalesReader : IScalesReader
    {
        /// <summary>
        /// Reports zero weight and status, so no scale reading reaches the counter.
        /// </summary>
        public double Weight { get { return 0; } }
        public int Status { get { return 0; } }
        public void Start() { }
        public void Stop() { }
    }

    public class FakeOrderReader : IOrderReader
    {
        public int Count { get { return 0; } }
        /// <summary>
        /// Stored but never invoked here, since Start does nothing.
        /// </summary>
        public Action<IOrderReader, SettleOfOrder> ReceivedCallback { get; set; }
        public void Start() { }
    }

    public class FakeAppIndex : IAppIndex
    {
        /// <summary>
        /// Every key maps to index 0.
        /// </summary>
        public Func<string, int> FindIndex { get { return key => 0; } }
        public void SelectMenu(string key) { }
        public void ToggleNavBar() { }
        public void Display(string key) { }
    }
}
