/*
 * Backs a number-entry dialog. Parse turns the text into a finite double using the invariant
 * culture. Check adds the caller's Verify, and Confirm closes the view and passes the parsed
 * number to Confirmed. The Number property gives a typed view of the same Text.
 */
using MelveLor.View.Controls;
using Selvania.Common;
using Selvania.Model;
using Selvania.Common.Command;
using System;
using System.Globalization;
using System.Windows.Input;

namespace MelveLor.ViewModel.Controls
{
    /// <summary>
    /// 数字输入
    /// </summary>
    public sealed class InputNumberController : ViewModelBase<object>
    {
        private string title;
        public string Title { get { return title; } set { Set(ref title, value, () => Title); } }

        private string label;
        public string Label { get { return label; } set { Set(ref label, value, () => Label); } }

        private string text;
        /// <summary>
        /// 输入框文本
        /// </summary>
        public string Text { get { return text; } set { Set(ref text, value, () => Text); } }

        /// <summary>
        /// 值：输入不是数字时为 0
        /// </summary>
        public double Number
        {
            // Invalid text yields the failed result's default Data, so "abc" or an empty box reads
            // as 0.
            get { return Parse(Text).Data; }
            // The invariant culture is used so that a value such as 1.5 is written as "1.5" and
            // parses back the same way.
            set { Text = value.ToString(CultureInfo.InvariantCulture); }
        }

        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            ConfirmCommand = new DelegateCommand(obj =>
            {
                var view = (InputNumber)AssociatedObject;
                var result = Check(Text, view.Verify);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg);
                    return;
                }
                view.Close();
                // Confirmed gets the parsed double, not the raw text.
                view.Confirmed?.Invoke(result.Data);
            });
            CancelCommand = new DelegateCommand(obj => ((InputNumber)AssociatedObject).Close());
        }

        /// <summary>
        /// 把输入转为数字
        /// </summary>
        public static ResultInfo<double> Parse(string text)
        {
            var result = new ResultInfo<double>();
            double number;
            // The text is trimmed, and NumberStyles.Float allows a sign and an exponent, so "1e3"
            // gives 1000. Thousands separators are rejected, so "1,000" fails, as do NaN and
            // infinite values.
            if (string.IsNullOrWhiteSpace(text)
                || !double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                || double.IsNaN(number) || double.IsInfinity(number))
            {
                result.Msg = "请输入正确的数字";
                return result;
            }
            result.Data = number;
            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 校验输入：必须是数字，再交给调用方的验证
        /// </summary>
        public static ResultInfo<double> Check(string text, Func<double, ResultInfo<bool>> verify)
        {
            var result = Parse(text);
            // A failed parse, or a missing verify delegate, returns the parse result unchanged.
            if (!result.IsSucc || verify == null) return result;
            var verified = verify(result.Data);
            if (!verified.IsSucc)
            {
                // On a verify failure the parsed number stays in Data, but IsSucc and Msg come
                // from the verify result.
                result.IsSucc = false;
                result.Msg = verified.Msg;
            }
            return result;
        }
    }
}
