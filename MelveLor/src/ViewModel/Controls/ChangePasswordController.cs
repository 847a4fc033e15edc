/*
 * Validates a password change entered in the view, then either hands the new password to the
 * caller or changes the login password on the server. If the view has a Confirmed callback, that
 * callback gets the new password and no server call is made. Otherwise the change runs on a worker
 * thread, and the dialog closes on the dispatcher only after it succeeds.
 */
using MelveLor.View.Controls;
using Selvania.Common;
using Selvania.Model;
using Selvania.Common.Command;
using Selvania.DAL;
using System;
using System.Windows.Input;

namespace MelveLor.ViewModel.Controls
{
    /// <summary>
    /// 修改密码：调用方未指定 Confirmed 时修改当前账号的登录密码
    /// </summary>
    public sealed class ChangePasswordController : ViewModelBase<object>
    {
        private string title = "修改密码";
        public string Title { get { return title; } set { Set(ref title, value, () => Title); } }

        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            ConfirmCommand = new DelegateCommand(obj => ConfirmExecute());
            CancelCommand = new DelegateCommand(obj => ((ChangePassword)AssociatedObject).Close());
        }

        private void ConfirmExecute()
        {
            var view = (ChangePassword)AssociatedObject;
            // The passwords are read from the view on the UI thread, before the worker starts, and
            // the worker uses only these copies.
            var oldPassword = view.OldPassword;
            var newPassword = view.NewPassword;
            var result = Check(oldPassword, newPassword, view.ConfirmedPassword, view.Verify);
            if (!result.IsSucc)
            {
                PromptHelper.Show(result.Msg);
                return;
            }
            if (view.Confirmed != null)
            {
                view.Close();
                view.Confirmed(newPassword);
                return;
            }
            // The server call runs off the UI thread.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                var changed = ChangeLoginPassword(oldPassword, newPassword);
                DispatcherHelper.BeginInvoke(() =>
                {
                    if (!changed.IsSucc)
                    {
                        PromptHelper.Show(changed.Msg);
                        return;
                    }
                    view.Close();
                    PromptHelper.Show("修改密码成功");
                });
            });
        }

        /// <summary>
        /// 校验：旧密码、新密码不能为空，两次新密码一致且与旧密码不同，再交给调用方的验证
        /// </summary>
        public static ResultInfo<bool> Check(string oldPassword, string newPassword, string confirmedPassword, Func<string, string, ResultInfo<bool>> verify)
        {
            // Checks run in this order and the first failure's message is returned. For example,
            // old "a", new "a" and confirmation "a" pass the first three checks and fail on "same
            // as old". The caller's verify runs only after every local check has passed.
            if (string.IsNullOrEmpty(oldPassword)) return new ResultInfo<bool> { Msg = "请输入旧密码" };
            if (string.IsNullOrEmpty(newPassword)) return new ResultInfo<bool> { Msg = "请输入新密码" };
            if (newPassword != confirmedPassword) return new ResultInfo<bool> { Msg = "两次输入的新密码不一致" };
            if (newPassword == oldPassword) return new ResultInfo<bool> { Msg = "新密码不能与旧密码相同" };
            if (verify != null) return verify(oldPassword, newPassword);
            return new ResultInfo<bool> { IsSucc = true, Data = true };
        }

        /// <summary>
        /// 修改当前账号的登录密码，成功后更新登录历史
        /// </summary>
        public static ResultInfo<bool> ChangeLoginPassword(string oldPassword, string newPassword)
        {
            // The clerk's OnlineId is sent as a string only when it is positive; otherwise null is
            // passed.
            var salesclerkId = Global.Setting.Salesclerk.OnlineId > 0 ? Global.Setting.Salesclerk.OnlineId.ToString() : null;
            var result = LoginService.ChangePassword(Global.Setting.Token, oldPassword, newPassword, Global.Setting.User.Phone, salesclerkId);
            if (!result.IsSucc) return result;

            var login = Global.Setting.Login;
            // After the server accepts the change, the stored login gets both the MD5 and the
            // plain new password, and the user record's MD5 is updated to match.
            login.Md5Password = EncryptHelper.GetMd5String(newPassword);
            login.Password = newPassword;
            Global.Setting.User.Md5Password = login.Md5Password;
            var saved = LoginService.UpdateLoginHistory(login);
            // A failure to save the login history is only logged. The method still returns the
            // server's successful result.
            if (!saved.IsSucc) AppLogger.Error("保存登录历史失败：" + saved.Msg, null, false);
            return result;
        }
    }
}
