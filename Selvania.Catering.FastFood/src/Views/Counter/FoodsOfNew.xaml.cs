/*
 * Wraps one SettleOfProduct in a user control through its own FoodsOfNewController; Product is
 * read straight from the controller rather than stored here.
 */
using System;
using System.Windows.Controls;
using Selvania.Catering.FastFood.ViewModels.Counter;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Catering.FastFood.Views.Counter
{
    /// <summary>
    /// FoodsOfNew.xaml 的交互逻辑
    /// </summary>
    public sealed partial class FoodsOfNew : UserControl, IGoods, IDisposable
    {
        private FoodsOfNewController controller;

        public FoodsOfNew(SettleOfProduct product)
        {
            this.InitializeComponent();
            controller = new FoodsOfNewController();
            controller.Attach(this);
            // Set after Attach, so the controller has this view attached by the time it receives
            // the product.
            controller.Product = product;
        }

        /// <summary>
        /// 菜品
        /// </summary>
        public SettleOfProduct Product { get { return controller.Product; } }

        public void Dispose()
        {
            // Only the DataContext is released here; the controller field is left as it is.
            this.DataContext = null;
        }
    }
}
