/*
 * Number-entry popup whose Title, Label and Number are held by an InputNumberController and
 * reached through write-through properties. Confirmed and Verify are plain delegate properties
 * taking a double, and the class body never calls them. Show and Close pass the control to AddLay
 * and RemoveLay on the IAppMain from Global.Ioc.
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
    /// InputNumber.xaml 的交互逻辑
    /// </summary>
    public sealed partial class InputNumber : UserControl, IInputNumber
    {
        private InputNumberController controller;
        public InputNumber()
        {
            InitializeComponent();
            controller = new InputNumberController();
            controller.Attach<InputNumber>(this);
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
        public double Number 
        {
            // A value set here reaches the controller as a double, unchanged and with any fraction
            // intact; the view itself applies no rounding or range check.
            get { return controller.Number; }
            set { controller.Number = value; }
        }

        /// <summary>
        /// 确定委托指定方法
        /// </summary>
        public Action<double> Confirmed { get; set; }

        /// <summary>
        /// 验证委托指定方法
        /// </summary>
        public Func<double, ResultInfo<bool>> Verify { get; set; }
    }
}
