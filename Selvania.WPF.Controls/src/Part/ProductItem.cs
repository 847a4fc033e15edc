/*
 * Builds one clickable product tile with the name and the original unit price stacked as centred
 * text. When image-free mode is off and the product has an image path, a 30-unit-high image is
 * placed above the text and filled in later. Clicking runs ProductPanel.ProductSelected with the
 * product as parameter, so the surrounding command handling decides what selection does.
 */
using Selvania.Common;
using Selvania.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Selvania.WPF.Controls.Part
{
    /// <summary>
    /// <see cref="ProductPanel"/> 中的一个商品：显示图片（无图模式关闭时）、品名与价格，点击发出 ProductSelected 命令
    /// </summary>
    public class ProductItem : Button
    {
        public ProductItem(Product product)
        {
            var content = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            content.Children.Add(new TextBlock { Text = product.Name, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center });
            // The "0.##" format drops trailing zeros: 12.50 shows as "¥12.5" and 10 shows as
            // "¥10".
            content.Children.Add(new TextBlock { Text = string.Format("¥{0:0.##}", product.UnitPriceOfOriginal), TextAlignment = TextAlignment.Center });
            // 无图模式关闭时，在品名上方显示商品图片
            if (!Global.Setting.SwitchOfWithoutImage && !string.IsNullOrEmpty(product.Images))
            {
                var image = new Image { Height = 30 };
                content.Children.Insert(0, image);
                // The image is fetched on a worker thread, and its Source is set back through the
                // image's dispatcher. If loading does not succeed, the image stays empty.
                ThreadHelper.QueueUserWorkItem(() =>
                {
                    var result = ImageHelper.LoadImage(Global.ImagesUrl + product.Images);
                    if (result.IsSucc)
                        image.Dispatcher.BeginInvoke(new Action(() => image.Source = ImageHelper.LoadImageFromCache(result.Data)));
                });
            }
            this.Content = content;
            this.Margin = new Thickness(2);
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            this.Command = ProductPanel.ProductSelected;
            this.CommandParameter = product;
        }
    }
}
