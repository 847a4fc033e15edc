/*
 * Shows a service-fee row by binding the given product directly as its data context, with no
 * controller involved.
 */
using System;
using System.Windows.Controls;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Catering.Views.Counter
{
    /// <summary>
    /// FoodsOfService.xaml 的交互逻辑
    /// 服务费（没有控制器，只显示）
    /// </summary>
    public sealed partial class FoodsOfService : UserControl, IGoods, IDisposable
    {
        public FoodsOfService(SettleOfProduct product)
        {
            this.InitializeComponent();
            this.Product = product;
            this.DataContext = product;
        }

        /// <summary>
        /// 服务费行
        /// </summary>
        public SettleOfProduct Product { get; private set; }

        public void Dispose()
        {
            // Disposing clears the binding, but the Product property still holds the row.
            this.DataContext = null;
        }
    }
}
