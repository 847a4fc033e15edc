/*
 * "More" page whose DataContext is the IMorePageViewModel resolved from the container.
 */
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Interfaces;

namespace Selvania.Retail.Views.More
{
    /// <summary>
    /// MorePage.xaml 的交互逻辑
    /// 更多
    /// </summary>
    public sealed partial class MorePage : UserControl, IMoreModule
    {
        public MorePage()
        {
            this.InitializeComponent();
            this.DataContext = Global.Ioc<IMorePageViewModel>();
        }
    }
}
