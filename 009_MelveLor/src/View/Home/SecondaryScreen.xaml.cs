using Selvania.Interfaces;
using Selvania.Model;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MelveLor.View.Home
{
    /// <summary>
    /// SecondaryScreen.xaml 的交互逻辑：顾客副屏（订单列表、称重信息、轮播图）
    /// </summary>
    public sealed partial class SecondaryScreen : Window, ISecondaryScreen
    {
        public SecondaryScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 在第二块屏幕上全屏显示
        /// </summary>
        public new void Show()
        {
            var screen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(q => !q.Primary);
            if (screen != null)
            {
                var area = screen.Bounds;
                this.Left = area.Left;
                this.Top = area.Top;
                this.Width = area.Width;
                this.Height = area.Height;
            }
            base.Show();
        }

        public void LoadOrder(SettleOfOrder order)
        {
            this.left.LoadOrder(order);
        }

        public void Reset()
        {
            this.left.Reset();
        }

        public void AddLay(UIElement element)
        {
            if (LogicalTreeHelper.GetParent(element) != null) return;
            Grid.SetColumnSpan(element, 2);
            this.grid_main.Children.Add(element);
        }

        public void RemoveLay(UIElement element)
        {
            this.grid_main.Children.Remove(element);
        }
    }
}
