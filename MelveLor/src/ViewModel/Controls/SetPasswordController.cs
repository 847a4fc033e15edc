/*
 * Backs a set-password dialog. Confirm reads Password and VerifyPassword from the SetPassword view
 * and validates them with Check. It then either shows the failure message or closes the view and
 * passes the password to Confirmed. Check is static and tests in order: an empty password, a
 * mismatch, then the caller's verify, whose result is returned unchanged.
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
    /// 设置密码
    /// </summary>
    public sealed class SetPasswordController : ViewModelBase<object>
    {
        private string title = "设置密码";
        public string Title { get { return title; } set { Set(ref title, value, () => Title); } }

        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            ConfirmCommand = new DelegateCommand(obj =>
            {
                var view = (SetPassword)AssociatedObject;
                var result = Check(view.Password, view.VerifyPassword, view.Verify);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg);
                    return;
                }
                view.Close();
                view.Confirmed?.Invoke(view.Password);
            });
            CancelCommand = new DelegateCommand(obj => ((SetPassword)AssociatedObject).Close());
        }

        /// <summary>
        /// 校验新密码：不能为空，两次输入一致，再交给调用方的验证
        /// </summary>
        public static ResultInfo<bool> Check(string password, string verifyPassword, Func<string, ResultInfo<bool>> verify)
        {
            // Only null or empty fails here, so a password made of spaces passes on to the match
            // and verify steps.
            if (string.IsNullOrEmpty(password)) return new ResultInfo<bool> { Msg = "请输入新密码" };
            if (password != verifyPassword) return new ResultInfo<bool> { Msg = "两次输入的密码不一致" };
            // When a verify delegate is given, its result alone decides success, including the
            // message shown.
            if (verify != null) return verify(password);
            return new ResultInfo<bool> { IsSucc = true, Data = true };
        }
    }
}
