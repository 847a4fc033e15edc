/*
 * Checkout cart view. panel_products holds the cart line controls, while LoadOrder, Reset and the
 * Search callback pass through to a CounterCartController created per instance.
 */
using System;
using System.Windows.Controls;
using Selvania.Model;
using Selvania.Retail.ViewModels.Counter;

namespace Selvania.Retail.Views.Counter
{
    /// <summary>
    /// CounterCart.xaml 的交互逻辑
    /// 收银购物车
    /// </summary>
    public sealed partial class CounterCart : UserControl
    {
        private CounterCartController controller;

        public CounterCart()
        {
            this.InitializeComponent();
            // A new controller is created for each control rather than taken from the container,
            // so each cart keeps its own controller state.
            controller = new CounterCartController();
            controller.Attach(this);
        }

        /// <summary>
        /// 购物车里的商品行（FoodsOfNew）
        /// </summary>
        public UIElementCollection Products { get { return panel_products.Children; } }

        /// <summary>
        /// 搜索回调
        /// </summary>
        public Action<string> Search
        {
            // The search callback is stored on the controller, not in this control, so getting and
            // setting it both go through the controller.
            get { return controller.Search; }
            set { controller.Search = value; }
        }

        /// <summary>
        /// 加载订单
        /// </summary>
        public void LoadOrder(SettleOfOrder order)
        {
            controller.LoadOrder(order);
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            controller.Reset();
        }
    }
}
