/*
 * A numeric keypad shown as an overlay layer on the main window. Title, Tips and Number pass
 * through to the controller made in the constructor. Confirmed and Verify are plain properties
 * that this class only stores.
 */
using MelveLor.ViewModel.Controls;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Windows.Controls;

namespace MelveLor.View.Controls
{
    /// <summary>
    /// NumberKeypad.xaml 的交互逻辑：数字小键盘
    /// </summary>
    public sealed partial class NumberKeypad : UserControl, INumberKeypad
    {
        private NumberKeypadController controller;
        public NumberKeypad()
        {
            InitializeComponent();
            // Kept in a field because the forwarding properties below read and write it.
            controller = new NumberKeypadController();
            controller.Attach<NumberKeypad>(this);
        }

        public void Show()
        {
            // Show and Close work as a pair: Close removes this same instance from the main
            // window's layers.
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
        /// 提示
        /// </summary>
        public string Tips
        {
            get { return controller.Tips; }
            set { controller.Tips = value; }
        }

        /// <summary>
        /// 值
        /// </summary>
        public double Number
        {
            get { return controller.Number; }
            set { controller.Number = value; }
        }

        public Action<double> Confirmed { get; set; }

        public Func<double, ResultInfo<bool>> Verify { get; set; }
    }
}
