using Selvania.Model;
using System.Windows;
using System.Windows.Controls;

namespace Selvania.WPF.Controls.Part
{
    /// <summary>
    /// <see cref="ProductPanel"/> 中的一个商品：显示品名与价格，点击发出 ProductSelected 命令
    /// </summary>
    public class ProductItem : Button
    {
        public ProductItem(Product product)
        {
            var content = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            content.Children.Add(new TextBlock { Text = product.Name, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center });
            content.Children.Add(new TextBlock { Text = string.Format("¥{0:0.##}", product.UnitPriceOfOriginal), TextAlignment = TextAlignment.Center });
            this.Content = content;
            this.Margin = new Thickness(2);
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            this.Command = ProductPanel.ProductSelected;
            this.CommandParameter = product;
        }
    }
}
