/*
 * Overlay for choosing a package product's contents; ProductPackageSelector derives from it and
 * uses the same screen. Show ticks the children that are required or already in the package.
 * Confirm checks each optional group's count and rebuilds the package list from fixed groups and
 * ticked children. It then checks stock and recalculates the price before calling Confirmed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Catering.Views.Counter
{
    /// <summary>
    /// ProductPackageDetail.xaml 的交互逻辑
    /// 修改购物车中套餐的构成
    /// </summary>
    public partial class ProductPackageDetail : UserControl, IProductPackageDetail
    {
        public ProductPackageDetail()
        {
            this.InitializeComponent();
        }

        public SettleOfProduct Product { get; set; }

        public bool IsInCart { get; set; }

        public Action<SettleOfProduct> Confirmed { get; set; }

        /// <summary>
        /// A required child is always ticked; any other child is ticked only if the package already
        /// holds that same object.
        /// </summary>
        public void Show()
        {
            // 已在套餐里的子商品显示为选中
            foreach (var group in Product.PackageProductGroups)
                foreach (var child in group.PackageProducts)
                    child.IsSelected = child.IsRequired || Product.PackageProducts.Contains(child);
            this.DataContext = Product;
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Confirm_Click(object sender, RoutedEventArgs e)
        {
            // 可选分组须选够数量（固定分组 Type 0 全部带上）
            foreach (var group in Product.PackageProductGroups)
            {
                if (group.Type == 0) continue;
                var count = group.PackageProducts.Count(q => q.IsSelected);
                // A SelectedCount of 0 enforces no count; for example, a group with SelectedCount
                // 2 and three ticked children stops here with a prompt.
                if (group.SelectedCount > 0 && count != group.SelectedCount)
                {
                    PromptHelper.Show(string.Format("【{0}】请选择{1}个", group.Name, group.SelectedCount), 1000);
                    return;
                }
            }
            // The list is rebuilt only after every group passes. Children of fixed groups (Type 0)
            // are added whether ticked or not.
            Product.PackageProducts.Clear();
            foreach (var group in Product.PackageProductGroups)
                foreach (var child in group.PackageProducts)
                    if (group.Type == 0 || child.IsSelected) Product.PackageProducts.Add(child);

            // A package already in the cart is checked with 0 extra quantity, while one being
            // added is checked with its buy quantity.
            var check = Global.Ioc<IInventoryManager>().CanBuy(Product, IsInCart ? 0 : Product.QuantityOfBuy);
            if (!check.IsSucc)
            {
                PromptHelper.Show(check.Msg, 1000);
                return;
            }
            // The price is recalculated only after the stock check passes.
            Product.CalculatePriceOfPackage();
            Close();
            Confirmed?.Invoke(Product);
        }
    }
}
