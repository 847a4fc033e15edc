/*
 * Member form overlay whose controller is attached only in Load, after the controller has received
 * the mode and member. If Load was never called, Show first calls Load(0, null), so a plain Show
 * opens an empty add form. Load with a null member also uses a new Member. Password goes straight
 * to the password box and turns null into an empty string.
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
    /// NewMember.xaml 的交互逻辑：新增会员、修改会员资料、会员补卡
    /// </summary>
    public sealed partial class NewMember : UserControl, INewMember
    {
        private NewMemberController controller = new NewMemberController();
        private bool loaded;

        public NewMember()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 加载（0：添加 1：修改 2：补卡），控制器的 Member 没有变更通知，所以加载后再关联视图
        /// </summary>
        public void Load(int mode, Member member)
        {
            controller.Load(mode, member ?? new Member());
            controller.Attach<NewMember>(this);
            loaded = true;
        }

        public string Password
        {
            get { return pwd.Password; }
            set { pwd.Password = value ?? string.Empty; }
        }

        public Action<Member> Completed { get; set; }

        public void Show()
        {
            if (!loaded)
                Load(0, null);
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }
    }
}
