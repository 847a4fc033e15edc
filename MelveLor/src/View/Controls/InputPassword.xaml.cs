/*
 * Shows a password prompt as an overlay layer. The constructor creates an InputPasswordController,
 * attaches this control to it, and focuses the pwd box once the control has loaded. Show and Close
 * add and remove the control as a layer of the main app window. Title and Label are passed through
 * to the controller, and Confirmed and Verify hold callbacks that the caller supplies.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;
using MelveLor.ViewModel.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelveLor.View.Controls
{
    /// <summary>
    /// InputPassword.xaml 的交互逻辑
    /// </summary>
    public sealed partial class InputPassword : UserControl, IInputPassword
    {
        private InputPasswordController controller;
        public InputPassword()
        {
            this.InitializeComponent();
            controller = new InputPasswordController();
            controller.Attach(this);
            this.ExecuteWhenLoaded(() =>
            {
                pwd.Focus();
            });
        }

        public void Show() => Global.Ioc<IAppMain>().AddLay(this);
        public void Close() => Global.Ioc<IAppMain>().RemoveLay(this);
        public String Title { get => controller.Title; set => controller.Title = value; }
        public String Label { get => controller.Label; set => controller.Label = value; }
        public String Password => pwd.Password;
        public Action<string> Confirmed { get; set; }
        public Func<string, ResultInfo<bool>> Verify { get; set; }
    }
}
