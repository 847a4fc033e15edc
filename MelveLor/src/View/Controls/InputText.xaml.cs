/*
 * Text-entry popup built like the number input. Title, Label and Text forward to an
 * InputTextController, and Confirmed and Verify are stored string delegates that the class never
 * invokes. Show and Close add or remove the control as a layer of the IAppMain from Global.Ioc.
 */
using System;
using System.Windows.Controls;
using MelveLor.ViewModel.Controls;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.View.Controls
{
    /// <summary>
    /// InputText.xaml 的交互逻辑
    /// </summary>
    public sealed partial class InputText : UserControl, IInputText
    {
        private InputTextController controller;
        public InputText()
        {
            InitializeComponent();
            controller = new InputTextController();
            controller.Attach<InputText>(this);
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
        public string Title
        {
            get { return controller.Title; }
            set { controller.Title = value; }
        }

        /// <summary>
        /// 标签
        /// </summary>
        public string Label 
        {
            get { return controller.Label; }
            set { controller.Label = value; }
        }

        /// <summary>
        /// 值
        /// </summary>
        public string Text 
        {
            // The entered text lives in the controller; this getter returns whatever it currently
            // holds, and the view does no trimming or null check.
            get { return controller.Text; }
            set { controller.Text = value; }
        }

        /// <summary>
        /// 确定委托指定方法
        /// </summary>
        public Action<string> Confirmed { get; set; }

        /// <summary>
        /// 验证委托指定方法
        /// </summary>
        public Func<string, ResultInfo<bool>> Verify { get; set; }
    }
}
