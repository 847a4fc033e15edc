/*
 * In-shop order view; the code here only loads its XAML.
 */
using System.Windows.Controls;

namespace MelveLor.View.Order
{
    /// <summary>
    /// OrderOfShop.xaml 的交互逻辑：店内线上订单，按配送状态分页显示
    /// </summary>
    public sealed partial class OrderOfShop : UserControl
    {
        public OrderOfShop()
        {
            InitializeComponent();
        }
    }
}
