/*
 * Keeps the counter page's current order: LoadOrder adopts the given order or builds a blank one
 * from the global user, salesclerk and shop settings, marks it not new and selects the "点餐" menu,
 * while Reset clears it.
 */
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Linq;

namespace Selvania.Catering.FastFood.ViewModels.Counter
{
    class CounterPageController : ViewModelBase<Object>
    {
        #region 私有字段

        private SettleOfOrder order;//订单

        #endregion

        #region 公共方法

        public void LoadOrder(SettleOfOrder order)
        {
            if (order != null)
                this.Order = order;
            else
            {
                // With no order given, the creator is the salesclerk's name, or the user's code
                // name when that name is null.
                this.Order = new SettleOfOrder
                {
                    UserId = Global.Setting.User.UserId,
                    Creator = Global.Setting.Salesclerk.Name??Global.Setting.User.CodeName,
                    ShopName = Global.Setting.User.Shop.Name
                };
            }
            // This applies in both branches, including to orders passed in.
            this.Order.IsAddNew = false;
            Global.Ioc<IAppIndex>().SelectMenu("点餐");
        }
        public void Reset()
        {
            // Order stays null until LoadOrder is called again.
            this.Order = null;
        }

        #endregion

        #region 公共属性

        public SettleOfOrder Order
        {
            get { return this.order; }
            private set { this.Set(ref this.order, value, q => q.Order); }
        }

        #endregion
    }
}
