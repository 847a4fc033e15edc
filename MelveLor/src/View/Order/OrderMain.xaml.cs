/*
 * Order screen that attaches an OrderMainController and at once runs its display command with the
 * in-store tab name, so that tab is shown first.
 */
using System.Windows.Controls;
using MelveLor.ViewModel.Order;
using Selvania.Interfaces;

namespace MelveLor.View.Order
{
    /// <summary>
    /// OrderMain.xaml 的交互逻辑：店内订单、美团外卖、饿了么
    /// </summary>
    public sealed partial class OrderMain : UserControl, IOrderModule
    {
        public OrderMain()
        {
            InitializeComponent();
            var controller = new OrderMainController();
            controller.Attach(this);
            controller.DisplayCommand.Execute("店内订单");
        }
    }
}
