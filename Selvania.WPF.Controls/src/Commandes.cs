using System.Windows.Input;

namespace Selvania.WPF.Controls
{
    /// <summary>
    /// 控件库的公共命令
    /// </summary>
    public static class Commandes
    {
        /// <summary>
        /// 选中商品，参数为 Product；与 <see cref="ProductPanel.ProductSelected"/> 是同一个命令
        /// </summary>
        public static readonly RoutedCommand ProductSelected = new RoutedCommand("ProductSelected", typeof(Commandes));
    }
}
