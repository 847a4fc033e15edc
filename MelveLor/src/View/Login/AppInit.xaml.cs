/*
 * Borderless start-up window whose behaviour comes from a controller attached at construction.
 * Pressing the left mouse button anywhere on it drags the whole window.
 */
using MelveLor.ViewModel.Login;
using System.Windows;
using System.Windows.Input;

namespace MelveLor.View.Login
{
    /// <summary>
    /// AppInit.xaml 的交互逻辑
    /// </summary>
    public sealed partial class AppInit : Window
    {
        public AppInit()
        {
            this.InitializeComponent();

            AppInitController controller = new AppInitController();
            controller.Attach(this);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove only works while the left button is held, which is always true inside this
            // handler.
            this.DragMove();
        }
    }
}
