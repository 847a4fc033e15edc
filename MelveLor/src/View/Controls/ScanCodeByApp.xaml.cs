/*
 * App-payment QR popup whose PayType, QrCode, Countdown and Completed are plain properties on the
 * control. It is shown and removed as a layer of the IAppMain from Global.Ioc.
 */
using System;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MelveLor.ViewModel.Controls;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Common;

namespace MelveLor.View.Controls
{
    /// <summary>
    /// ScanCodeByApp.xaml 的交互逻辑
    /// </summary>
    public sealed partial class ScanCodeByApp : UserControl
    {
        public ScanCodeByApp()
        {
            InitializeComponent();
            // The controller is kept only in this local variable, and the control holds no
            // reference to it after the constructor.
            var controller = new ScanCodeByAppController();
            controller.Attach<ScanCodeByApp>(this);
        }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }

        public int PayType { get; set; }

        public System.Windows.Media.Imaging.BitmapImage QrCode { get; set; }

        /// <summary>
        /// 倒计时
        /// </summary>
        public int Countdown { get; set; }

        /// <summary>
        /// 完成回调
        /// </summary>
        public Action Completed { get; set; }

    }
}
