/*
 * Backs a text-input dialog whose bound Title, Label and Text raise change notifications through
 * Set, while both commands act on the InputText view held in AssociatedObject. Confirm runs the
 * view's optional Verify on the current Text. If that check fails, it shows the message and keeps
 * the dialog open. Otherwise it closes the view and hands Text to the Confirmed callback. Cancel
 * only closes the view.
 */
using MelveLor.View.Controls;
using Selvania.Common;
using Selvania.Model;
using Selvania.Common.Command;
using System.Windows.Input;

namespace MelveLor.ViewModel.Controls
{
    /// <summary>
    /// 文本输入
    /// </summary>
    public sealed class InputTextController : ViewModelBase<object>
    {
        private string title;
        public string Title { get { return title; } set { Set(ref title, value, () => Title); } }

        private string label;
        public string Label { get { return label; } set { Set(ref label, value, () => Label); } }

        private string text;
        public string Text { get { return text; } set { Set(ref text, value, () => Text); } }

        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            ConfirmCommand = new DelegateCommand(obj =>
            {
                var view = (InputText)AssociatedObject;
                if (view.Verify != null)
                {
                    var result = view.Verify(Text);
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                }
                // The view is closed before Confirmed is invoked, and with no Confirmed handler
                // the entered text is simply discarded.
                view.Close();
                view.Confirmed?.Invoke(Text);
            });
            CancelCommand = new DelegateCommand(obj => ((InputText)AssociatedObject).Close());
        }
    }
}
