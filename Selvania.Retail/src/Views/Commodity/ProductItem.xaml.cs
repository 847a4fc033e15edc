/*
 * Single product tile whose Product property reads and writes through to a container-resolved
 * ProductItemController, so the controller owns the displayed product.
 */
using System.Windows.Controls;
using Selvania.Retail.ViewModels.Commodity;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Retail.Views.Commodity
{
    /// <summary>
    /// ProductItem.xaml 的交互逻辑
    /// 商品项
    /// </summary>
    public sealed partial class ProductItem : UserControl, IProductItem
    {
        private ProductItemController controller;

        public ProductItem()
        {
            this.InitializeComponent();
            // The cast throws InvalidCastException if the container returns an
            // IProductItemViewModel that is not a ProductItemController.
            controller = (ProductItemController)Global.Ioc<IProductItemViewModel>();
            controller.Attach(this);
        }

        /// <summary>
        /// 显示的商品
        /// </summary>
        public Product Product
        {
            get { return controller.Product; }
            set { controller.Product = value; }
        }
    }
}
