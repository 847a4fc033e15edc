/*
 * Hosts product management through a ProductPageController from Global.Ioc and opens on the dish
 * list by running the controller's display command.
 */
using System.Windows.Controls;
using Selvania.Catering.ViewModels.Commodity;
using Selvania.Common;
using Selvania.Interfaces;

namespace Selvania.Catering.Views.Commodity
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
            // 首次显示菜品列表
            controller.DisplayCommand.Execute("菜品列表");
        }
    }
}
