/*
 * One cart line for a SettleOfProduct, created with its product and backed by its own
 * FoodsOfNewController. Dispose clears DataContext so the line's bindings let go of the data.
 */
using System;
using System.Windows.Controls;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Retail.ViewModels.Counter;

namespace Selvania.Retail.Views.Counter
{
    /// <summary>
    /// FoodsOfNew.xaml 的交互逻辑
    /// 购物车商品行
    /// </summary>
    public sealed partial class FoodsOfNew : UserControl, IGoods, IDisposable
    {
        private FoodsOfNewController controller;

        public FoodsOfNew(SettleOfProduct product)
        {
            this.InitializeComponent();
            controller = new FoodsOfNewController();
            controller.Attach(this);
            // Product is handed to the controller only after Attach has run.
            controller.Product = product;
        }

        /// <summary>
        /// 商品
        /// </summary>
        public SettleOfProduct Product { get { return controller.Product; } }

        public void Dispose()
        {
            this.DataContext = null;
        }
    }
}
