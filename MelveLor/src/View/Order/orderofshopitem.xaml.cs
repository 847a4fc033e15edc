/*
 * Card for one shop order (SettleOfOrder) managed by OrderOfShopItemController; OrderOfShopPanel
 * creates these cards and reuses them through Update.
 */
using Selvania.Model;
using MelveLor.ViewModel.Order;
using System.Windows.Controls;

namespace MelveLor.View.Order
{
    ///<summary>
    ///OrderOfShopItem.xaml 的交互逻辑
    ///</summary>
    public sealed partial class OrderOfShopItem : UserControl
    {
        private OrderOfShopItemController controller;

        public OrderOfShopItem(SettleOfOrder order)
        {
            InitializeComponent();

            controller = new OrderOfShopItemController(order);
            controller.Attach(this);
        }

        ///<summary>
        ///
        ///自身移出panel
        ///
        ///</summary>
        public void Remove()
        {
            (this.Parent as Panel)?.Children.Remove(this);
        }

        ///<summary>
        ///
        ///更新信息
        ///
        ///</summary>
        public void Update(SettleOfOrder order)
        {
            // Passes the new order to the existing controller, so the panel can show another order
            // in this card without rebuilding it.
            controller.Update(order);
        }
    }
}
