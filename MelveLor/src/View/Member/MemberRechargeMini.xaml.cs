/*
 * Overlay for recharging a member, with the work done by the controller attached in the
 * constructor. Member reads and writes straight through to the controller's Member and keeps no
 * copy here. Show and Close add the control to, and remove it from, the main window's overlay
 * layer.
 */
using System;
using System.Windows.Controls;
using MelveLor.ViewModel.Member;
using Selvania.Common;
using Selvania.Interfaces;

namespace MelveLor.View.Member
{
    using Member = Selvania.Model.Member;

    /// <summary>
    /// MemberRechargeMini.xaml 的交互逻辑：会员充值
    /// </summary>
    public sealed partial class MemberRechargeMini : UserControl, IMemberRecharge
    {
        private MemberRechargeMiniController controller = new MemberRechargeMiniController();

        public MemberRechargeMini()
        {
            InitializeComponent();
            controller.Attach<MemberRechargeMini>(this);
        }

        /// <summary>
        /// 充值的会员
        /// </summary>
        public Member Member
        {
            get { return controller.Member; }
            // Setting it after construction changes the controller the view is already attached
            // to.
            set { controller.Member = value; }
        }

        /// <summary>
        /// 充值成功回调
        /// </summary>
        public Action<Member> Completed { get; set; }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }
    }
}
