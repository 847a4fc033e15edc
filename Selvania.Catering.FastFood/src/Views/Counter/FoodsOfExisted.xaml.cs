/*
 * Wraps one SettleOfProduct in a user control through its own FoodsOfExistedController; the view
 * keeps no product itself and reads Product back from the controller.
 */
using System;
using System.Windows.Controls;
using Selvania.Catering.FastFood.ViewModels.Counter;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Catering.FastFood.Views.Counter
{
    /// <summary>
    /// FoodsOfExisted.xaml 的交互逻辑
    /// </summary>
    public sealed partial class FoodsOfExisted : UserControl, IGoods, IDisposable
    {
        private FoodsOfExistedController controller;

        public FoodsOfExisted(SettleOfProduct product)
        {
            this.InitializeComponent();
            controller = new FoodsOfExistedController();
            controller.Attach(this);
            // The product is set only after Attach, so the controller already holds this view when
            // it receives the product.
            controller.Product = product;
        }

        /// <summary>
        /// 菜品
        /// </summary>
        public SettleOfProduct Product { get { return controller.Product; } }

        public void Dispose()
        {
            // Disposal only clears DataContext; the controller and its product stay referenced by
            // this control.
            this.DataContext = null;
        }
    }
}
