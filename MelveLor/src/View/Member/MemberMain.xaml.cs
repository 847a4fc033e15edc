using System.Windows.Controls;
using MelveLor.ViewModel.Member;
using Selvania.Interfaces;

namespace MelveLor.View.Member
{
    /// <summary>
    /// MemberMain.xaml 的交互逻辑：会员列表、搜索与会员信息
    /// </summary>
    public sealed partial class MemberMain : UserControl, IMemberModule
    {
        public MemberMain()
        {
            InitializeComponent();
            // The record pages inside take this controller as their DataContext.
            new MemberInfoController().Attach<MemberMain>(this);
        }
    }
}
