/*
 * Set-password popup where Title forwards to a SetPasswordController, while Password and
 * VerifyPassword read the pwd_new and pwd_check boxes directly. Confirmed and Verify are stored
 * single-string delegates that the class body never calls. Show and Close add or remove the
 * control as a layer of the IAppMain from Global.Ioc.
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
    /// SetPassword.xaml 的交互逻辑
    /// </summary>
    public sealed partial class SetPassword: UserControl, ISetPassword
    {
        private SetPasswordController controller;
        public SetPassword()
        {
            InitializeComponent();
            controller = new SetPasswordController();
            controller.Attach<SetPassword>(this);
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
        /// 确定委托指定方法
        /// </summary>
        public Action<string> Confirmed { get; set; }

        /// <summary>
        /// 验证委托指定方法
        /// </summary>
        public Func<string, ResultInfo<bool>> Verify { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title {
            get { return controller.Title; }
            set { controller.Title = value; }
        }

        /// <summary>
        /// 新密码
        /// </summary>
        public string Password
        {
            get => pwd_new.Password;
        }

        /// <summary>
        /// Like Password, this has no setter and returns the box's current content on each read;
        /// the two values are not compared here.
        /// </summary>
        public string VerifyPassword
        {
            get => pwd_check.Password;
        }
    }
}
