/*
 * Runs a QR-code payment dialog. On load it copies the pay type, QR image and starting countdown
 * from the ScanCodeByApp view, then decrements Countdown once a second. When the count reaches
 * zero, the timer stops, the view closes and the Completed callback runs. Cancel stops the timer
 * and closes the view without calling Completed.
 */
using MelveLor.View.Controls;
using Selvania.Common;
using Selvania.Model;
using Selvania.Common.Command;
using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace MelveLor.ViewModel.Controls
{
    /// <summary>
    /// 扫码支付（微信/支付宝二维码，倒计时结束后关闭并回调）
    /// </summary>
    public sealed class ScanCodeByAppController : ViewModelBase<object>
    {
        private DispatcherTimer timer;

        private string title;
        public string Title { get { return title; } set { Set(ref title, value, () => Title); } }

        private BitmapImage qrCode;
        public BitmapImage QrCode { get { return qrCode; } set { Set(ref qrCode, value, () => QrCode); } }

        private int countdown;
        /// <summary>
        /// 剩余秒数
        /// </summary>
        public int Countdown { get { return countdown; } set { Set(ref countdown, value, () => Countdown); } }

        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            CancelCommand = new DelegateCommand(obj =>
            {
                timer?.Stop();
                ((ScanCodeByApp)AssociatedObject).Close();
            });
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            var view = (ScanCodeByApp)AssociatedObject;
            // PayType 2 selects the Alipay prompt, and every other value selects the WeChat
            // prompt.
            Title = view.PayType == 2 ? "请使用支付宝扫码支付" : "请使用微信扫码支付";
            QrCode = view.QrCode;
            Countdown = view.Countdown;

            // A repeated Loaded stops the old timer first, so two timers never count down at once.
            timer?.Stop();
            timer = TimerHelper.SetInterval(() =>
            {
                Countdown--;
                // Example: a Countdown of 3 ticks to 2, then 1, then 0 on the third second, which
                // closes the view. A start value of 0 or less closes on the first tick.
                if (Countdown > 0) return;
                timer.Stop();
                view.Close();
                view.Completed?.Invoke();
            }, TimeSpan.FromSeconds(1));
        }
    }
}
