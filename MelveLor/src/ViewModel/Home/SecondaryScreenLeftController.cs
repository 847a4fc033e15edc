/*
 * Shows the current order on the customer-facing screen. The constructor resolves the settle view
 * model and, if it raises property changes, reloads the current order whenever AmountOfReceivable
 * changes. LoadOrder clears the field without notifying before setting Order. Reset hides the
 * order by setting it to null.
 */
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Interfaces;
using Selvania.Model;
using System.ComponentModel;

namespace MelveLor.ViewModel.Home
{
    /// <summary>
    /// 副屏订单列表
    /// </summary>
    public sealed class SecondaryScreenLeftController : ViewModelBase<object>
    {
        private SettleOfOrder order;
        /// <summary>
        /// 当前订单，null 时不显示
        /// </summary>
        public SettleOfOrder Order { get { return order; } set { Set(ref order, value, () => Order); } }

        /// <summary>
        /// 结算控制器：应收（减去优惠券）与找零同结算界面
        /// </summary>
        public ISettleViewModel SettleViewModel { get; private set; }

        public SecondaryScreenLeftController()
        {
            SettleViewModel = Global.Ioc<ISettleViewModel>();
            // 结算控制器随购物车重新计算应收后刷新显示
            var settle = SettleViewModel as INotifyPropertyChanged;
            // If the settle model does not implement INotifyPropertyChanged, no refresh is hooked
            // up and Order changes only through LoadOrder.
            if (settle != null) settle.PropertyChanged += (sender, e) =>
            {
                if (order != null && e.PropertyName == "AmountOfReceivable") LoadOrder(order);
            };
        }

        public void LoadOrder(SettleOfOrder order)
        {
            // The same instance is set again after the cart changes, so the bindings refresh.
            this.order = null;
            // Set sees null as the old value, so it reports a change even when the order is the
            // same object.
            Order = order;
        }

        public void Reset()
        {
            Order = null;
        }
    }
}
