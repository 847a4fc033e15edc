using Selvania.Model;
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
            // Type is only known here, so the panels are made in code. Each tab lists one platform
            // status (EnumMeiTuanStatus).
            var headers = new[] { "待接单", "已接单", "配送中", "已完成" };
            var statuses = new[] { EnumMeiTuanStatus.PushAPP, EnumMeiTuanStatus.Confirmed, EnumMeiTuanStatus.AlreadyDelivered, EnumMeiTuanStatus.Completed };
            for (int i = 0; i < headers.Length; i++)
            {
                tabs.Items.Add(new TabItem { Header = headers[i], Content = new OrderOfAppPanel { Status = (int)statuses[i], Type = type } });
            }
            tabs.SelectedIndex = 0;
        }
    }
}
