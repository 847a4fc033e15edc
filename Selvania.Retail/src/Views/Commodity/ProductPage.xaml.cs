/*
 * Product management page that resolves its ProductPageController from the container, attaches it
 * and opens the product list view through the controller's DisplayCommand at construction.
 */
using System.Windows.Controls;
using Selvania.Retail.ViewModels.Commodity;
using Selvania.Common;
using Selvania.Interfaces;

namespace Selvania.Retail.Views.Commodity
{
    /// <summary>
    /// ProductPage.xaml 的交互逻辑
    /// 商品管理
    /// </summary>
    public sealed partial class ProductPage : UserControl, IProductModule
    {
        private ProductPageController controller;

        public ProductPage()
        {
            this.InitializeComponent();
            controller = (ProductPageController)Global.Ioc<IProductPageViewModel>();
            controller.Attach(this);
            // 首次显示商品列表
            controller.DisplayCommand.Execute("商品列表");
        }
    }
}
