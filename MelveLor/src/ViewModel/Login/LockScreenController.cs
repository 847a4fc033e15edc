/*
 * Unlocks the lock screen. UnlockCommand receives the PasswordBox itself and passes its text to
 * Unlock. The box is cleared after every attempt, and the LockScreen view closes only on success.
 * Unlock compares plain text with the lock-screen password when one is set, and otherwise compares
 * the input's MD5 hash with the stored login hash.
 */
using MelveLor.View.Login;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Model;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelveLor.ViewModel.Login
{
    /// <summary>
    /// 锁屏：输入锁屏密码（未设置时为登录密码）解锁
    /// </summary>
    public sealed class LockScreenController : ViewModelBase<object>
    {
        /// <summary>
        /// 当前账号
        /// </summary>
        public string Account
        {
            // Reads the current login, so it needs a completed login with Global.Setting.Login
            // set.
            get { return Global.Setting.Login.Account; }
        }

        /// <summary>
        /// 解锁（参数为密码框）
        /// </summary>
        public ICommand UnlockCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            this.UnlockCommand = new DelegateCommand(obj => this.UnlockExecute(obj));
        }

        private void UnlockExecute(object obj)
        {
            var box = obj as PasswordBox;
            // Any parameter that is not a PasswordBox makes the command do nothing.
            if (box == null) return;
            var result = this.Unlock(box.Password);
            // The box is cleared before the result is checked, so a wrong password also leaves it
            // empty.
            box.Clear();
            if (!result.IsSucc)
            {
                PromptHelper.Show(result.Msg);
                return;
            }
            ((LockScreen)this.AssociatedObject).Close();
        }

        /// <summary>
        /// 校验解锁密码：已设置锁屏密码时对照锁屏密码，否则对照登录密码
        /// </summary>
        public ResultInfo<bool> Unlock(string password)
        {
            var result = new ResultInfo<bool>();
            if (string.IsNullOrEmpty(password))
            {
                result.Msg = "请输入密码";
                return result;
            }
            LoginHistory login = Global.Setting.Login;
            bool ok;
            // A set lock-screen password always takes precedence; without one, an empty stored
            // login hash rejects every input.
            if (!string.IsNullOrEmpty(login.PasswordOfLockScreen))
                ok = password == login.PasswordOfLockScreen;
            else
                ok = !string.IsNullOrEmpty(login.Md5Password) && EncryptHelper.GetMd5String(password) == login.Md5Password;
            if (!ok)
            {
                result.Msg = "密码错误";
                return result;
            }
            result.IsSucc = result.Data = true;
            return result;
        }
    }
}
