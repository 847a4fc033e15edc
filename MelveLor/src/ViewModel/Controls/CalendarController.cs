/*
 * Backs a date-picking dialog. Confirm runs the view's optional Verify on SelectedDate, shows its
 * message and keeps the dialog open on failure, and otherwise closes the view before passing the
 * date to Confirmed.
 */
using MelveLor.View.Controls;
using Selvania.Common;
using Selvania.Model;
using Selvania.Common.Command;
using System;
using System.Windows.Input;

namespace MelveLor.ViewModel.Controls
{
    /// <summary>
    /// 日期选择
    /// </summary>
    public sealed class CalendarController : ViewModelBase<object>
    {
        /// <summary>
        /// Starts at today's date with its time at midnight.
        /// </summary>
        private DateTime selectedDate = DateTime.Today;
        /// <summary>
        /// 当前选定日期
        /// </summary>
        public DateTime SelectedDate { get { return selectedDate; } set { Set(ref selectedDate, value, () => SelectedDate); } }

        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            ConfirmCommand = new DelegateCommand(obj =>
            {
                var view = (Calendar)AssociatedObject;
                // Without a Verify delegate, any date is accepted.
                if (view.Verify != null)
                {
                    var result = view.Verify(SelectedDate);
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                }
                // The dialog closes before Confirmed runs, so the callback runs with the calendar
                // already closed.
                view.Close();
                view.Confirmed?.Invoke(SelectedDate);
            });
            CancelCommand = new DelegateCommand(obj => ((Calendar)AssociatedObject).Close());
        }
    }
}
