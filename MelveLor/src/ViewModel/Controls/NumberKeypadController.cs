/*
 * Drives a number keypad dialog. Key presses build Text through Press, and Confirm checks Text
 * with InputNumberController.Check and the view's Verify before closing and passing the parsed
 * value to Confirmed. Setting Number writes a preset value into Text and marks it preset. The
 * first valid key press then starts from an empty string and replaces the preset rather than
 * appending to it. Press returns null for a rejected key, and KeyCommand then keeps the old Text.
 */
using MelveLor.View.Controls;
using Selvania.Common;
using Selvania.Model;
using Selvania.Common.Command;
using System.Globalization;
using System.Windows.Input;

namespace MelveLor.ViewModel.Controls
{
    /// <summary>
    /// 数字小键盘
    /// </summary>
    public sealed class NumberKeypadController : ViewModelBase<object>
    {
        /// <summary>
        /// The preset number is shown until the first key replaces it.
        /// </summary>
        private bool isPreset;

        private string title;
        public string Title { get { return title; } set { Set(ref title, value, () => Title); } }

        private string tips;
        public string Tips { get { return tips; } set { Set(ref tips, value, () => Tips); } }

        private string text = "";
        public string Text { get { return text; } set { Set(ref text, value, () => Text); } }

        /// <summary>
        /// 值：输入不是数字时为 0
        /// </summary>
        public double Number
        {
            get { return InputNumberController.Parse(Text).Data; }
            set
            {
                // Invariant culture keeps the decimal separator as ".", the only separator Press
                // accepts, whatever the machine's locale.
                Text = value.ToString(CultureInfo.InvariantCulture);
                isPreset = true;
            }
        }

        /// <summary>
        /// 按键：数字、"."、"back"（退格）、"clear"（清空）
        /// </summary>
        public ICommand KeyCommand { get; private set; }
        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            // Example: Number = 12 sets Text to "12" and marks it preset. Pressing "3" calls
            // Press("", "3") and gives "3", "back" gives "", and "." gives "0.". A rejected key
            // leaves Text at "12" and the preset flag still set.
            KeyCommand = new DelegateCommand(obj => Text = Press(isPreset ? "" : Text, obj as string) ?? Text);
            ConfirmCommand = new DelegateCommand(obj =>
            {
                var view = (NumberKeypad)AssociatedObject;
                // Check receives the raw Text and the view's Verify, and its Data is the number
                // handed to Confirmed.
                var result = InputNumberController.Check(Text, view.Verify);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg);
                    return;
                }
                view.Close();
                view.Confirmed?.Invoke(result.Data);
            });
            CancelCommand = new DelegateCommand(obj => ((NumberKeypad)AssociatedObject).Close());
        }

        /// <summary>
        /// 按下一个键后的文本；键无效时为 null（例如第二个小数点）
        /// </summary>
        public string Press(string current, string key)
        {
            current = current ?? "";
            string next;
            switch (key)
            {
                case null:
                    return null;
                case "back":
                    // Backspace on empty text stays empty and still counts as an accepted key.
                    next = current.Length > 0 ? current.Substring(0, current.Length - 1) : current;
                    break;
                case "clear":
                    next = "";
                    break;
                case ".":
                    if (current.Contains(".")) return null;
                    // A point on empty text becomes "0.", so the text never starts with a bare
                    // point.
                    next = current.Length == 0 ? "0." : current + ".";
                    break;
                default:
                    // Any other key string, including multi-character ones, is rejected.
                    if (key.Length != 1 || !char.IsDigit(key[0])) return null;
                    // A leading zero is replaced, so "0" then "5" gives "5", not "05".
                    next = current == "0" ? key : current + key;
                    break;
            }
            // Reached only for accepted keys, so a rejected key leaves a preset value in place.
            isPreset = false;
            return next;
        }
    }
}
