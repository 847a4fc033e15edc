/*
 * Payment-code entry popup. Show adds it to the main screen and, when a secondary screen is
 * configured, also puts a ScanCodeTips for Amount there. Setting Status changes the controller's
 * tip text and locks the code box while waiting or after success. Close fades the control out
 * before removing it.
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
    /// ScanCode.xaml 的交互逻辑
    /// </summary>
    public partial class ScanCode : UserControl, IScanCode
    {
        private int status = 0;
        private ScanCodeController controller;
        public ScanCode()
        {
            InitializeComponent();
            controller = new ScanCodeController();
            controller.Attach<ScanCode>(this);
        }

        private Home.ScanCodeTips scss;

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
            if (Global.Setting.HasSecondaryScreen) {
                // Amount is read once here, so changing it after Show does not reach the tips
                // already shown. The instance is kept in scss so Close can remove it.
                Global.Ioc<ISecondaryScreen>().AddLay(scss = new Home.ScanCodeTips(Amount));
            }
        }

        public void Close()
        {
            if (Global.Setting.HasSecondaryScreen)
            {
                Global.Ioc<ISecondaryScreen>().RemoveLay(this.scss);
            }
            
            var opacity = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromSeconds(0.3),
                EasingFunction = new CircleEase { EasingMode = EasingMode.EaseIn }
            };
            // After a successful payment the fade waits 0.3 s first, so removal happens about 0.6
            // s after Close instead of 0.3 s.
            if (Status == 2) opacity.BeginTime = TimeSpan.FromSeconds(0.3);

            opacity.Completed += (object obj, EventArgs e) => {
                Global.Ioc<IAppMain>().RemoveLay(this);
            };
            this.BeginAnimation(OpacityProperty, opacity);
        }

        void OnStatusChagned()
        {
            switch (Status)
            {
                case 1:
                    controller.Tips = "等待客户确认付款或正在支付...";
                    break;
                case 2:
                    controller.Tips = "收款成功";
                    break;
                case 3:
                    controller.Tips = "收款失败";
                    break;
                default:
                    controller.Tips = null;
                    break;
            }

            // Status 1 and 2 make the code read-only; 0, 3 and any other value leave it editable.
            this.input_code.IsReadOnly = Status == 1 || Status == 2;
        }

        public int Status
        {
            get
            {
                return status;
            }
            set
            {
                // Setting the same value again returns early, so the tips and read-only state are
                // recomputed only on a real change.
                if (status == value) return;
                status = value;

                OnStatusChagned();
            }
        }

        /// <summary>
        /// 验证委托指定方法
        /// </summary>
        public Func<string, ResultInfo<bool>> Verify { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public double Amount { get; set; }

        public string PayCode { get => input_code.Text; }
    }
}
