/*
 * Settings screen that gives each of its six setting pages its own new controller, attached as
 * object so the pages need no specific type. Each controller is tied to one named page element
 * from the XAML, so adding a page needs both an element and a line here.
 */
using System.Windows.Controls;
using MelveLor.ViewModel.More.SystemManagement;
using Selvania.Interfaces;

namespace MelveLor.View.More.SystemManagement
{
    /// <summary>
    /// SystemManagementMain.xaml 的交互逻辑：系统设置（客显、IC卡、会员、销售、电子秤、副屏）
    /// </summary>
    public sealed partial class SystemManagementMain : UserControl, ISettingModule
    {
        public SystemManagementMain()
        {
            InitializeComponent();
            // Each page reads its settings when it is first shown (LoadedExecute).
            new GuestDisplaySettingController().Attach<object>(page_guest_display);
            new ICCardSettingController().Attach<object>(page_ic_card);
            new MemberSettingController().Attach<object>(page_member);
            new SalesSettingController().Attach<object>(page_sales);
            new ScalesSettingController().Attach<object>(page_scales);
            new ScreenSettingController().Attach<object>(page_screen);
        }
    }
}
