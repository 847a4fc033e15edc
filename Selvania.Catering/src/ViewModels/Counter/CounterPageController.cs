/*
 * Tracks the table and order the cashier page is working on, and assigns both through the base
 * class's Set helper. LoadTable takes the order from the given table, sets default payment types
 * and selects a menu through IAppIndex. Reset sets both back to null.
 */
using System.Linq;
using Selvania.Common.Command;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Frame.Mvvm;
using Selvania.Model;


namespace Selvania.Catering.ViewModels.Counter
{
    /// <summary>
    /// 收银页面控制器
    /// 点菜、结算
    /// </summary>
    sealed class CounterPageController:ViewModelBase<object>
    {
        /// <summary>
        ///获取订单
        /// </summary>
        SettleOfOrder order;
        /// <summary>
        /// 获取/设置桌子
        /// </summary>
        CateringTable table;
        /// <summary>
        /// 加载桌子
        /// </summary>
        /// <param name="table">桌子</param>
        public void LoadTable(CateringTable table)
        {            
            // The table must not be null, and neither may its Order, or the following lines throw.
            this.Table = table;
            this.Order = table.Order;
            this.Order.IsAddNew = false;
            // Every load overwrites both payment types with these defaults, whatever the order
            // held before.
            this.Order.PaymentTypeA = "现金";
            this.Order.PaymentTypeB = "待收";
            Global.Ioc<IAppIndex>().SelectMenu("点餐");
        }
        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            this.Order = null;
            this.Table = null;
        }
        /// <summary>
        ///获取订单
        /// </summary>
        public SettleOfOrder Order
        {
            get
            {
                return this.order;
            }
            private set
            {
                // The setter is private, so only LoadTable and Reset change this from outside the
                // class.
                this.Set(ref this.order, value, _ => _.Order);
            }
        }
        /// <summary>
        /// 获取/设置桌子
        /// </summary>
        public CateringTable Table
        {
            get
            {
                return this.table;
            }
            private set
            {
                this.Set(ref this.table, value, _ => _.Table);
            }
        }
    }
}
