/*
 * Overlay for picking a product's tastes and specifications. Product must be set before Show,
 * which builds copies of the product's tastes from the global table, ticks those already on the
 * product, and adds itself as a main-window layer. Confirm writes the ticked tastes back to the
 * product, closes the layer, then calls Confirmed.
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

namespace Selvania.Catering.Views.Counter
{
    /// <summary>
    /// ProductDetail.xaml 的交互逻辑
    /// 选择规格、口味
    /// </summary>
    public sealed partial class ProductDetail : UserControl, IProductDetail
    {
        /// <summary>
        /// These are copies of the global tastes, so ticking boxes before confirming leaves the
        /// global table untouched.
        /// </summary>
        private List<Taste> tastes;

        public ProductDetail()
        {
            this.InitializeComponent();
        }

        public SettleOfProduct Product { get; set; }

        public bool IsInCart { get; set; }

        public Action<SettleOfProduct> Confirmed { get; set; }

        public void Show()
        {
            this.DataContext = Product.Product;
            // 商品的口味、规格，已选的保持选中
            List<Taste> all;
            // A product with no entry in the taste table gets an empty list instead of an error.
            if (!Global.Setting.Tastes.TryGetValue(Product.Product.OnlineId, out all)) all = new List<Taste>();
            // Selection is matched by OnlineId, because the product's tastes are different objects
            // from these new copies.
            tastes = all.Select(q => new Taste { Name = q.Name, Price = q.Price, Type = q.Type, PricingMethod = q.PricingMethod, ProductId = q.ProductId, OnlineId = q.OnlineId,
                IsSelected = Product.Tastes != null && Product.Tastes.Any(t => t.OnlineId == q.OnlineId) }).ToList();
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
            // Type 2 entries act as single-choice specifications: ticking one clears every other
            // type 2 entry, while unticking or ticking other types changes nothing else.
            if (taste.Type != 2 || !taste.IsSelected) return;
            foreach (var t in tastes.Where(q => q.Type == 2 && q != taste)) t.IsSelected = false;
            // Refresh redraws the list so the boxes cleared in code show as unticked.
            list_tastes.Items.Refresh();
        }

        private void Button_Confirm_Click(object sender, RoutedEventArgs e)
        {
            Product.SetTastes(tastes.Where(q => q.IsSelected).ToList());
            // The overlay is closed before Confirmed runs, so it is already gone when the callback
            // receives the product.
            Close();
            Confirmed?.Invoke(Product);
        }
    }
}
