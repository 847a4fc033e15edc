/*
 * Label printing screen: the right list shows products, and the left panel collects them with copy
 * counts. The constructor gives the left panel this class's Search and Print and then lists every
 * product. Choosing a product adds it to the left panel and clears the selection, so the same
 * product can be chosen again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.View.Print
{
    /// <summary>
    /// 商品标签打印：右侧选商品，左侧设份数并打印
    /// </summary>
    public sealed partial class PrintLabel : UserControl, IPrintLabelModule
    {
        public PrintLabel()
        {
            InitializeComponent();
            left.Search = Search;
            left.Print = Print;
            Search(null);
        }

        private void Search(string text)
        {
            // A null or empty text matches every product; otherwise a product matches on a
            // substring of its name or on an exact barcode.
            products.ItemsSource = Global.Setting.Products
                .Where(q => string.IsNullOrEmpty(text) || (q.Name ?? "").Contains(text) || q.BarCode == text)
                .ToList();
        }

        private void Products_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var product = products.SelectedItem as Product;
            if (product == null) return;
            left.Add(product);
            products.SelectedItem = null;
        }

        /// <summary>
        /// 每个商品按份数打印一次商品标签
        /// </summary>
        private bool Print(List<KeyValuePair<Product, int>> list)
        {
            // Entries with zero or fewer copies are skipped, and each printed product gets a newly
            // requested builder.
            foreach (var pair in list.Where(q => q.Value > 0))
            {
                var builder = Global.Ioc<IPrintBuilder>();
                builder.LabelTemplateData = pair.Key.ToLabelTemplateData();
                builder.PrinterTemplateType = PrinterTemplateType.LabelFk2;
                builder.Copies = pair.Value;
                builder.Print();
            }
            return true;
        }
    }
}
