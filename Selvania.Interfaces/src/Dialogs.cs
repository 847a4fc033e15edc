using Selvania.Model;
using System;

namespace Selvania.Interfaces
{
    /// <summary>
    /// A confirmation dialog.
    /// </summary>
    public interface IConfirm
    {
        /// <summary>
        /// Title.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Message.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Text of the confirm button.
        /// </summary>
        string ConfirmText { get; set; }

        /// <summary>
        /// Text of the cancel button.
        /// </summary>
        string CancelText { get; set; }

        /// <summary>
        /// Whether the cancel button is shown.
        /// </summary>
        bool ShowCancel { get; set; }

        /// <summary>
        /// Called when confirmed.
        /// </summary>
        Action Confirmed { get; set; }

        /// <summary>
        /// Called when canceled.
        /// </summary>
        Action Canceled { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// A loading overlay that the user can cancel.
    /// </summary>
    public interface ILoading
    {
        /// <summary>
        /// Message.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Whether the user canceled.
        /// </summary>
        bool IsCanceled { get; }

        /// <summary>
        /// Shows the overlay.
        /// </summary>
        void Show();

        /// <summary>
        /// Closes the overlay.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// A number input dialog.
    /// </summary>
    public interface IInputNumber
    {
    }

    /// <summary>
    /// A text input dialog.
    /// </summary>
    public interface IInputText
    {
        /// <summary>
        /// Label of the input.
        /// </summary>
        string Label { get; set; }

        /// <summary>
        /// Called with the entered text.
        /// </summary>
        Action<string> Confirmed { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// A password input dialog.
    /// </summary>
    public interface IInputPassword
    {
        /// <summary>
        /// Label of the input.
        /// </summary>
        string Label { get; set; }

        /// <summary>
        /// Checks the entered password.
        /// </summary>
        Func<string, ResultInfo<bool>> Verify { get; set; }

        /// <summary>
        /// Called with the accepted password.
        /// </summary>
        Action<string> Confirmed { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// A date picker dialog.
    /// </summary>
    public interface ICalendar
    {
    }

    /// <summary>
    /// A dialog that changes a password.
    /// </summary>
    public interface IChangePassword
    {
        /// <summary>
        /// Checks the old and the new password.
        /// </summary>
        Func<string, string, ResultInfo<bool>> Verify { get; set; }

        /// <summary>
        /// Called with the accepted new password.
        /// </summary>
        Action<string> Confirmed { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// A dialog that sets a new password.
    /// </summary>
    public interface ISetPassword
    {
        /// <summary>
        /// Checks the entered password.
        /// </summary>
        Func<string, ResultInfo<bool>> Verify { get; set; }

        /// <summary>
        /// Called with the accepted password.
        /// </summary>
        Action<string> Confirmed { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// A dialog that waits for a scanned payment code.
    /// </summary>
    public interface IScanCode
    {
        /// <summary>
        /// The amount to collect, set before showing.
        /// </summary>
        double Amount { get; set; }

        /// <summary>
        /// 0 idle, 1 waiting for the payment, 2 paid, 3 failed.
        /// </summary>
        int Status { get; set; }

        /// <summary>
        /// Called with the scanned code.
        /// </summary>
        Func<string, ResultInfo<bool>> Verify { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// A numeric keypad dialog.
    /// </summary>
    public interface INumberKeypad
    {
        /// <summary>
        /// The number, preset before showing.
        /// </summary>
        double Number { get; set; }

        /// <summary>
        /// Title.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Hint shown under the title.
        /// </summary>
        string Tips { get; set; }

        /// <summary>
        /// Checks the entered number.
        /// </summary>
        Func<double, ResultInfo<bool>> Verify { get; set; }

        /// <summary>
        /// Called with the accepted number.
        /// </summary>
        Action<double> Confirmed { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// A text prompt.
    /// </summary>
    public interface ITextPrompt
    {
    }
}
