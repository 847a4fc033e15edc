/*
 * Holds the settle order for the checkout page. LoadOrder either takes the order it is given or
 * builds an empty one from the global user, salesclerk and shop settings. It clears IsAddNew and
 * then selects the "收银" menu through the app index. Reset drops the order, and both methods go
 * through the private setter.
 */
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Retail.ViewModels.Counter
{
    /// <summary>
    /// 收银页面控制层
    /// </summary>
    internal sealed class CounterPageController : ViewModelBase<object>
    {
        #region Method

        /// <summary>
        /// 加载账单
        /// </summary>
        /// <param name="order"></param>
        public void LoadOrder(SettleOfOrder order)
        {
            if (order != null) Order = order;
            else
            {
                // Creator falls back to the user's code name when the salesclerk's name is null.
                Order = new SettleOfOrder
                {
                    UserId = Global.Setting.User.UserId,
                    Creator = Global.Setting.Salesclerk.Name ?? Global.Setting.User.CodeName,
                    ShopName = Global.Setting.User.Shop.Name,
                };
            }
            // This runs on both branches, so a passed-in order also ends up with IsAddNew false.
            Order.IsAddNew = false;
            // The menu is selected only after Order has been assigned.
            Global.Ioc<IAppIndex>().SelectMenu("收银");
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            // After this, only LoadOrder can give Order a non-null value again.
            Order = null;
        }

        #endregion
        #region Property

        private SettleOfOrder order;
        /// <summary>
        /// 订单
        /// </summary>
        public SettleOfOrder Order
        {
            get { return order; }
            private set { this.Set(ref order, value, q => q.Order); }
        }

        #endregion
    }
}
