/*
 * Wraps a table's cart. It creates its own CounterCartController and forwards table loading,
 * reset, add-dish and the search callback to it, while exposing the panel's children as the cart's
 * rows.
 */
using System;
using System.Windows.Controls;
using Selvania.Catering.ViewModels.Counter;
using Selvania.Model;

namespace Selvania.Catering.Views.Counter
{
    /// <summary>
    /// CounterCart.xaml 的交互逻辑
    /// 桌台购物车
    /// </summary>
    public sealed partial class CounterCart : UserControl
    {
        private CounterCartController controller;

        public CounterCart()
        {
            this.InitializeComponent();
            controller = new CounterCartController();
            controller.Attach(this);
        }

        /// <summary>
        /// 购物车里的菜品行（FoodsOfNew、FoodsOfExisted、FoodsOfService）
        /// </summary>
        public UIElementCollection Products { get { return panel_products.Children; } }

        /// <summary>
        /// 搜索回调
        /// </summary>
        public Action<string> Search
        {
            // The callback lives on the controller, so reading or setting it here acts on the
            // controller's value.
            get { return controller.Search; }
            set { controller.Search = value; }
        }

        /// <summary>
        /// 加载桌台
        /// </summary>
        public void LoadTable(CateringTable table)
        {
            controller.LoadTable(table);
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            controller.Reset();
        }

        /// <summary>
        /// 进入加菜
        /// </summary>
        public void AddFood()
        {
            // Add-dish has no method of its own; it goes through the operate command with its key.
            controller.OperateCommand.Execute("加菜");
        }
    }
}
