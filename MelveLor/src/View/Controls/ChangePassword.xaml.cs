/*
 * Change-password popup whose title lives in a ChangePasswordController. Its three password values
 * are read live from the pwd_old, pwd_new and pwd_check boxes. Show and Close add or remove the
 * control as a layer of the IAppMain from Global.Ioc. Verify takes two strings and Confirmed takes
 * one, and the class itself never invokes either.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MelveLor.ViewModel.Controls;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.View.Controls
{
    /// <summary>
    /// ChangePassword.xaml 的交互逻辑
    /// </summary>
    public sealed partial class ChangePassword: UserControl, IChangePassword
    {
        private ChangePasswordController controller;
        public ChangePassword()
        {
            InitializeComponent();
            controller = new ChangePasswordController();
            controller.Attach<ChangePassword>(this);
        }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title {
            get { return controller.Title; }
            set { controller.Title = value; }
        }

        /// <summary>
        /// 旧密码
        /// </summary>
        public string OldPassword
        {
            // There is no setter and no cached copy, so each read returns whatever the password
            // box holds at that moment; the three values stay separate until a caller compares
            // them.
            get => pwd_old.Password;
        }

        /// <summary>
        /// 新密码
        /// </summary>
        public string NewPassword
        {
            get => pwd_new.Password;
        }

        /// <summary>
        /// 确认新密码
        /// </summary>
        public string ConfirmedPassword
        {
            get => pwd_check.Password;
        }

        /// <summary>
        /// 确定委托指定方法
        /// </summary>
        public Action<string> Confirmed { get; set; }

        /// <summary>
        /// 验证委托指定方法
        /// </summary>
        public Func<string, string, ResultInfo<bool>> Verify { get; set; }
    }
}
