/*
 * Backs a pay-code scanning dialog. Amount is read straight from the ScanCode view and announced
 * on load, and focus moves to the code input box. Confirm ignores presses while the view's Status
 * is 1 or 2 and asks for a scan when PayCode is blank. Otherwise it passes the trimmed code to the
 * view's Verify and shows its message on failure. Confirm never closes the dialog; only Cancel
 * does.
 */
using MelveLor.View.Controls;
using Selvania.Common;
using Selvania.Model;
using Selvania.Common.Command;
using System.Windows.Input;

namespace MelveLor.ViewModel.Controls
{
    /// <summary>
    /// 扫码收款：扫入付款码后交给调用方验证（发起支付）
    /// </summary>
    public sealed class ScanCodeController : ViewModelBase<object>
    {
        private string tips;
        /// <summary>
        /// 状态提示
        /// </summary>
        public string Tips { get { return tips; } set { Set(ref tips, value, () => Tips); } }

        /// <summary>
        /// 金额
        /// </summary>
        public double Amount { get { return ((ScanCode)AssociatedObject).Amount; } }

        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            ConfirmCommand = new DelegateCommand(obj => ConfirmExecute());
            CancelCommand = new DelegateCommand(obj => ((ScanCode)AssociatedObject).Close());
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            // Amount has no backing field or setter, so this notification is what makes bindings
            // read it once the view is attached.
            OnPropertyChanged("Amount");
            ((ScanCode)AssociatedObject).input_code.Focus();
        }

        private void ConfirmExecute()
        {
            var view = (ScanCode)AssociatedObject;
            // While waiting for the customer (1) or after success (2) the code is not sent again.
            if (view.Status == 1 || view.Status == 2) return;
            var code = view.PayCode;
            if (string.IsNullOrWhiteSpace(code))
            {
                PromptHelper.Show("请扫描付款码", 1000);
                return;
            }
            // With no Verify, the code is dropped without any message.
            if (view.Verify == null) return;
            var result = view.Verify(code.Trim());
            if (!result.IsSucc) PromptHelper.Show(result.Msg);
        }
    }
}
