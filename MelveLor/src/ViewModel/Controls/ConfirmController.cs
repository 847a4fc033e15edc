/*
 * Backs a confirmation dialog whose title, text, button labels and cancel visibility can be set.
 * Each command closes the view first and then invokes the matching optional callback, so no
 * callback runs while the dialog is still open.
 */
using MelveLor.View.Controls;
using Selvania.Common.Command;
using Selvania.Common;
using Selvania.Model;
using System.Windows.Input;

namespace MelveLor.ViewModel.Controls
{
    /// <summary>
    /// 确认框
    /// </summary>
    public sealed class ConfirmController : ViewModelBase<object>
    {
        private string title = "提示";
        public string Title { get { return title; } set { Set(ref title, value, () => Title); } }

        private string text;
        public string Text { get { return text; } set { Set(ref text, value, () => Text); } }

        private string confirmText = "确定";
        public string ConfirmText { get { return confirmText; } set { Set(ref confirmText, value, () => ConfirmText); } }

        private string cancelText = "取消";
        public string CancelText { get { return cancelText; } set { Set(ref cancelText, value, () => CancelText); } }

        /// <summary>
        /// The cancel button is shown by default, and callers can set this to false to leave only
        /// the confirm action.
        /// </summary>
        private bool showCancel = true;
        public bool ShowCancel { get { return showCancel; } set { Set(ref showCancel, value, () => ShowCancel); } }

        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            ConfirmCommand = new DelegateCommand(obj =>
            {
                var view = (Confirm)AssociatedObject;
                view.Close();
                view.Confirmed?.Invoke();
            });
            CancelCommand = new DelegateCommand(obj =>
            {
                var view = (Confirm)AssociatedObject;
                view.Close();
                view.Canceled?.Invoke();
            });
        }
    }
}
