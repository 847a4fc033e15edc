/*
 * Backs the pay dialog: each change to the entered amount recomputes the change due. On confirm it
 * runs the dialog's Verify with that amount, keeping the dialog open with a prompt on failure, or
 * closing it and passing the amount to Confirmed on success. Unpaid and PaymentMethod are plain
 * properties without change notification.
 */
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Frame.Mvvm;
using Selvania.Model;
using Selvania.Retail.Easy.Views.Counter;
using System.Windows.Input;

namespace Selvania.Retail.Easy.ViewModels.Counter
{
    /// <summary>
    /// 收银付款控制器
    /// </summary>
    internal sealed class EasyPayController : ViewModelBase<EasyPay>
    {
        /// <summary>
        /// 支付金额
        /// </summary>
        private double pay;
        /// <summary>
        /// 找零
        /// </summary>
        private double change;
        /// <summary>
        /// 待支付金额
        /// </summary>
        public double Unpaid { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string PaymentMethod { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public double Pay
        {
            get
            {
                return pay;
            }
            set
            {
                // OnPayChanged runs only when Set reports a change, keeping Change in step with
                // Pay.
                if (this.Set(ref pay, value, q => q.Pay))
                    OnPayChanged(value);
            }
        }

        /// <summary>
        /// 找零
        /// </summary>
        public double Change
        {
            get
            {
                return change;
            }
            set
            {
                this.Set(ref change, value, q => q.Change);
            }
        }

        #region 命令

        /// <summary>
        /// 关闭命令
        /// </summary>
        public ICommand CloseCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 确定命令
        /// </summary>
        public ICommand ConfirmCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 初始化命令。
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
            CloseCommand = new DelegateCommand(obj => CloseExecute());
            ConfirmCommand = new DelegateCommand(obj => ConfirmExecute());
        }

        /// <summary>
        /// 关闭命令执行方法。
        /// </summary>
        private void CloseExecute()
        {
            // Closes without calling Confirmed.
            AssociatedObject.Close();
        }
        /// <summary>
        /// 确定命令执行方法。
        /// </summary>
        private void ConfirmExecute()
        {
            // 进行收银付款验证
            if (AssociatedObject.Verify != null)
            {
                ResultInfo<bool> result = AssociatedObject.Verify(Pay);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg, 1000);
                    return;
                }
            }
            // The dialog closes before Confirmed runs, so the callback (settlement, on the counter
            // page) works with the dialog already gone; a null Verify lets any amount through.
            AssociatedObject.Close();
            // 回调方法
            AssociatedObject.Confirmed?.Invoke(Pay);
        }
        #endregion

        #region 方法
        /// <summary>
        /// 当付款金额发生变化触发方法
        /// </summary>
        /// <param name="pay">全部付款金额。</param>
        private void OnPayChanged(double pay)
        {
            // Change is the excess over Unpaid and never negative, e.g. 35.5 unpaid and 50 entered
            // gives 14.5, while 30 gives 0.
            Change = pay > Unpaid ? pay - Unpaid : 0;
        }
        #endregion
    }
}
