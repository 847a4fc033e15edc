/*
 * Left-hand panel of a secondary screen that hands order loading and resetting to a controller.
 * The constructor creates that controller and attaches it to this control.
 */
using MelveLor.ViewModel.Home;
using Selvania.Model;
using System.Windows.Controls;

namespace MelveLor.View.Home
{
    /// <summary>
    /// SecondaryScreenLeft.xaml 的交互逻辑
    /// </summary>
    public partial class SecondaryScreenLeft : UserControl
    {
        SecondaryScreenLeftController controller;

        public SecondaryScreenLeft()
        {
            InitializeComponent();
            // The controller is created and attached only after InitializeComponent, so the named
            // XAML elements already exist when it binds to this view.
            controller = new SecondaryScreenLeftController();
            controller.Attach(this);
        }

        public void LoadOrder(SettleOfOrder order)
        {
            controller.LoadOrder(order);
        }

        public void Reset()
        {
            controller.Reset();
        }
    }
}
