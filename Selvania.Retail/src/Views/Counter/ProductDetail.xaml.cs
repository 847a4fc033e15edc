/*
 * Popup for picking options before a product goes into the cart. For a package (ProductType 2) it
 * lists the package groups with children preselected; otherwise it lists the product's tastes and
 * specs. Show fills the lists and adds the control as a layer on the main app. Confirm validates
 * the choices, writes them back into Product, then closes and calls Confirmed. The caller must set
 * Product, and IsInCart for packages, before Show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Retail.Views.Counter
{
    /// <summary>
    /// ProductDetail.xaml 的交互逻辑
    /// 商品详情：普通商品选规格、口味，套餐选子商品
    /// </summary>
    public sealed partial class ProductDetail : UserControl, IProductDetail, IProductPackageDetail
    {
        /// <summary>
        /// Working copy of the options bound to list_tastes; it is empty for packages.
        /// </summary>
        private List<Taste> tastes;

        public ProductDetail()
        {
            this.InitializeComponent();
        }

        public SettleOfProduct Product { get; set; }

        public bool IsInCart { get; set; }

        public Action<SettleOfProduct> Confirmed { get; set; }

        private bool IsPackage { get { return Product.Product.ProductType == 2; } }

        public void Show()
        {
            this.DataContext = Product;
            if (IsPackage)
            {
                // 已在套餐里的子商品显示为选中
                foreach (var group in Product.PackageProductGroups)
                    foreach (var child in group.PackageProducts)
                        child.IsSelected = child.IsRequired || Product.PackageProducts.Contains(child);
                // Packages have no tastes, so an empty list keeps list_tastes empty and still
                // gives CheckBox_Click a list to scan.
                tastes = new List<Taste>();
                list_groups.ItemsSource = Product.PackageProductGroups;
            }
            else
            {
                // 商品的口味、规格，已选的保持选中
                List<Taste> all;
                if (!Global.Setting.Tastes.TryGetValue(Product.Product.OnlineId, out all)) all = new List<Taste>();
                // Fresh Taste copies are made so ticking boxes changes only these copies, not the
                // shared Global.Setting.Tastes entries. A taste starts ticked when its OnlineId is
                // already among Product.Tastes.
                tastes = all.Select(q => new Taste { Name = q.Name, Price = q.Price, Type = q.Type, PricingMethod = q.PricingMethod, ProductId = q.ProductId, OnlineId = q.OnlineId,
                    IsSelected = Product.Tastes != null && Product.Tastes.Any(t => t.OnlineId == q.OnlineId) }).ToList();
                list_groups.ItemsSource = null;
            }
            list_tastes.ItemsSource = tastes;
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

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // 规格一次只选一个
            var taste = (Taste)((FrameworkElement)sender).DataContext;
            if (taste.Type != 2 || !taste.IsSelected) return;
            foreach (var t in tastes.Where(q => q.Type == 2 && q != taste)) t.IsSelected = false;
            list_tastes.Items.Refresh();
        }

        private void Button_Confirm_Click(object sender, RoutedEventArgs e)
        {
            if (IsPackage)
            {
                // 可选分组须选够数量（固定分组 Type 0 全部带上）
                foreach (var group in Product.PackageProductGroups)
                {
                    // Type 0 groups are skipped here, and later all their children are added. A
                    // group with SelectedCount 2 fails with 3 ticked or with 1 ticked; a
                    // SelectedCount of 0 accepts any count.
                    if (group.Type == 0) continue;
                    var count = group.PackageProducts.Count(q => q.IsSelected);
                    if (group.SelectedCount > 0 && count != group.SelectedCount)
                    {
                        PromptHelper.Show(string.Format("【{0}】请选择{1}个", group.Name, group.SelectedCount), 1000);
                        return;
                    }
                }
                Product.PackageProducts.Clear();
                foreach (var group in Product.PackageProductGroups)
                    foreach (var child in group.PackageProducts)
                        if (group.Type == 0 || child.IsSelected) Product.PackageProducts.Add(child);

                // The quantity argument is 0 when the product is already in the cart and its own
                // quantity otherwise. On failure the popup stays open with PackageProducts already
                // rebuilt from the ticks.
                var check = Global.Ioc<IInventoryManager>().CanBuy(Product, IsInCart ? 0 : Product.QuantityOfBuy);
                if (!check.IsSucc)
                {
                    PromptHelper.Show(check.Msg, 1000);
                    return;
                }
                Product.CalculatePriceOfPackage();
            }
            else Product.SetTastes(tastes.Where(q => q.IsSelected).ToList());
            // Close runs before Confirmed, so the caller's handler runs after the layer is
            // removed.
            Close();
            Confirmed?.Invoke(Product);
        }
    }
}
