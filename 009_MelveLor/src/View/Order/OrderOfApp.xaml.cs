using System.Windows.Controls;

namespace MelveLor.View.Order
{
    /// <summary>
    /// OrderOfApp.xaml 的交互逻辑：外卖平台订单（2：美团 3：饿了么），按状态分页显示
    /// </summary>
    public sealed partial class OrderOfApp : UserControl
    {
        public OrderOfApp(int type)
        {
            InitializeComponent();
            // Type is only known here, so the panels are made in code.
            var statuses = new[] { "待接单", "配送中", "已完成" };
            for (int i = 0; i < statuses.Length; i++)
            {
                tabs.Items.Add(new TabItem { Header = statuses[i], Content = new OrderOfAppPanel { Status = i, Type = type } });
            }
            tabs.SelectedIndex = 0;
        }
    }
}
