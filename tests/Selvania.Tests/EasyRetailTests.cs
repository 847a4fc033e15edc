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
    /// 008 easy retail counter: the pay rules of CounterPageController, run without WPF.
    /// The controllers are internal and PayExecute opens the EasyPay view (a UserControl), so the test builds the
    /// controller by reflection and runs the Verify check that PayExecute hands to EasyPay: the program's own closure.
    /// </summary>
    public class EasyRetailTests
    {
        static readonly Assembly Easy = Assembly.Load("Selvania.Retail.Easy");
        static readonly Type CounterType = Easy.GetType("Selvania.Retail.Easy.ViewModels.Counter.CounterPageController", true);

        readonly object counter;

        public EasyRetailTests()
        {
            // As the start binds them (GeneralModule and the shop module), here with stand-ins that record nothing.
            Global.Kernel.Rebind<ISettle>().To<FakeSettle>().InSingletonScope();
            Global.Kernel.Rebind<ISettleViewModel>().To<FakeSettleViewModel>().InSingletonScope();
            Global.Kernel.Rebind<IScalesReader>().To<FakeScalesReader>().InSingletonScope();
            Global.Kernel.Rebind<IOrderReader>().To<FakeOrderReader>().InSingletonScope();
            Global.Kernel.Rebind<IAppIndex>().To<FakeAppIndex>().InSingletonScope();
            ((FakeSettleViewModel)Global.Ioc<ISettleViewModel>()).Member = null;

            counter = Activator.CreateInstance(CounterType, true);
            CounterType.GetMethod("Reset").Invoke(counter, null);
            var order = new SettleOfOrder { SerialNo = "20240101001", AmountOfPaid = 10 };
            order.Products.Add(new SettleOfProduct { Product = new Product { OnlineId = 7, Name = "Rice" }, QuantityOfBuy = 1 });
            CounterType.GetMethod("LoadOrder").Invoke(counter, new object[] { order });
        }

        /// <summary>The Verify that PayExecute gives EasyPay for payment method <paramref name="key"/>.</summary>
        Func<double, ResultInfo<bool>> Verify(string key)
        {
            var closure = CounterType.GetNestedTypes(BindingFlags.NonPublic)
                .Single(t => t.GetField("key") != null && t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .Any(m => m.ReturnType == typeof(ResultInfo<bool>)));
            var state = Activator.CreateInstance(closure);
            closure.GetField("key").SetValue(state, key);
            closure.GetFields().Single(f => f.FieldType == CounterType).SetValue(state, counter);
            var method = closure.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Single(m => m.ReturnType == typeof(ResultInfo<bool>) && m.GetParameters().Length == 1);
            return pay => (ResultInfo<bool>)method.Invoke(state, new object[] { pay });
        }

        [Fact]
        public void Pay_OnlyCashGivesChange_AndUnderpaymentIsRefused()
        {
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
            var member = new Member { Balance = 6, IntegralAvailable = 1 };
            ((FakeSettleViewModel)Global.Ioc<ISettleViewModel>()).Member = member;
            var poor = Verify("储值卡")(10);
            Assert.False(poor.IsSucc);
            Assert.Equal("会员余额不足", poor.Msg);

            member.Balance = 25;
            Assert.True(Verify("储值卡")(10).IsSucc);

            // What the settlement wrote on the order, as Settled() reads it back into the summary and the member.
            var order = (SettleOfOrder)CounterType.GetProperty("Order").GetValue(counter);
            order.PaymentTypeA = "储值卡";
            order.PaymentMoneyA = 10;
            order.Integral = 10;
            CounterType.GetMethod("Settled").Invoke(counter, null);
            Assert.Equal(15, member.Balance, 6);
            Assert.Equal(11, member.IntegralAvailable);
        }

        [Fact]
        public void Settled_SummaryShowsOrderPaidAndChange()
        {
            var order = (SettleOfOrder)CounterType.GetProperty("Order").GetValue(counter);
            order.PaymentTypeA = "现金";
            order.PaymentMoneyA = 50;
            order.Change = 40;
            CounterType.GetMethod("Settled").Invoke(counter, null);
            var info = (SettleInfo)CounterType.GetProperty("SettleInfo").GetValue(counter);
            Assert.Equal("20240101001", info.OrderNo);
            Assert.Equal(10, info.Paid, 6);
            Assert.Equal(50, info.Pay, 6);
            Assert.Equal(40, info.Change, 6);
        }
    }

    public class FakeSettle : ISettle
    {
        public Member Member { get { return ((FakeSettleViewModel)Global.Ioc<ISettleViewModel>()).Member; } }
        public void Show() { }
        public void Close() { }
        public void LoadOrder(SettleOfOrder order) { }
        public void Reset() { }
    }

    public class FakeSettleViewModel : Selvania.Frame.Mvvm.PropertyChangedBase, ISettleViewModel
    {
        public Member Member { get; set; }
        public ObservableCollection<PaymentInfo> PaymentMethods { get { return null; } }   // PaymentInfo holds a WPF image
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
        public double Weight { get { return 0; } }
        public int Status { get { return 0; } }
        public void Start() { }
        public void Stop() { }
    }

    public class FakeOrderReader : IOrderReader
    {
        public int Count { get { return 0; } }
        public Action<IOrderReader, SettleOfOrder> ReceivedCallback { get; set; }
        public void Start() { }
    }

    public class FakeAppIndex : IAppIndex
    {
        public Func<string, int> FindIndex { get { return key => 0; } }
        public void SelectMenu(string key) { }
        public void ToggleNavBar() { }
        public void Display(string key) { }
    }
}
