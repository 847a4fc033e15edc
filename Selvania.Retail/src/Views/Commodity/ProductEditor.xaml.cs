/*
 * Product editing view that hands its work to a ProductEditorController resolved from the
 * container. LoadProduct forwards straight to it, and Saved is a callback slot for whoever opens
 * the editor.
 */
using System;
using System.Windows.Controls;
using Selvania.Retail.ViewModels.Commodity;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Retail.Views.Commodity
{
    /// <summary>
    /// ProductEditor.xaml 的交互逻辑
    /// 商品编辑
    /// </summary>
    public sealed partial class ProductEditor : UserControl, IProductEditorModule
    {
        private ProductEditorController controller;

        public ProductEditor()
        {
            this.InitializeComponent();
            // The resolved view model is cast to the concrete controller, so registering a
            // different IProductEditorViewModel implementation makes this constructor throw
            // InvalidCastException.
            controller = (ProductEditorController)Global.Ioc<IProductEditorViewModel>();
            controller.Attach(this);
        }

        public Action<Product> Saved { get; set; }

        public void LoadProduct(Product product)
        {
            controller.LoadProduct(product);
        }
    }
}
