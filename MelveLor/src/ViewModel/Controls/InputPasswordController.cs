/*
 * Backs a password-entry dialog. Check rejects an empty password and then defers to the caller's
 * Verify. On success the view closes and Confirmed receives the password exactly as it was
 * entered.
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
    /// 密码输入
    /// </summary>
    public sealed class InputPasswordController : ViewModelBase<object>
    {
        private string title = "请输入密码";
        public string Title { get { return title; } set { Set(ref title, value, () => Title); } }

        private string label = "密码";
        public string Label { get { return label; } set { Set(ref label, value, () => Label); } }

        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            ConfirmCommand = new DelegateCommand(obj =>
            {
                var view = (InputPassword)AssociatedObject;
                // The password is read from the view here and again for Confirmed after Close.
                var result = Check(view.Password, view.Verify);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg);
                    return;
                }
                view.Close();
                view.Confirmed?.Invoke(view.Password);
            });
            CancelCommand = new DelegateCommand(obj => ((InputPassword)AssociatedObject).Close());
        }

        /// <summary>
        /// 校验密码：不能为空，再交给调用方的验证
        /// </summary>
        public static ResultInfo<bool> Check(string password, Func<string, ResultInfo<bool>> verify)
        {
            // Only null or empty text is rejected, so a password of spaces passes on to verify.
            if (string.IsNullOrEmpty(password)) return new ResultInfo<bool> { Msg = "请输入密码" };
            if (verify != null) return verify(password);
            return new ResultInfo<bool> { IsSucc = true, Data = true };
        }
    }
}
