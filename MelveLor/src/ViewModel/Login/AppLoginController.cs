/*
 * Runs both the login screen and the overlay that logs in again after the program comes back
 * online. Remembered accounts are loaded first, and the account (and maybe the password) is filled
 * in from them. LoginExecute then runs Login on a worker thread and returns to the UI thread to
 * show an error or call OnLogined. Login checks the MD5 hash of the password against the server,
 * or against local data when offline. It then fills Global.Setting and saves the history.
 * OnLogined opens the sync window: a first login shows the home page when sync completes, while
 * the overlay removes itself.
 */
using MelveLor.View.Login;
using MelveLor.View.Synchronize;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace MelveLor.ViewModel.Login
{
    /// <summary>
    /// 登录：联网登录、离线登录、恢复联网后的重新登录
    /// </summary>
    public sealed class AppLoginController : ViewModelBase<object>
    {
        /// <summary>
        /// True for the overlay that AppMain adds after going back online: it logs in again to
        /// get a fresh token and then removes itself.
        /// </summary>
        private readonly bool is_offline;

        /// <summary>
        /// is_offline is readonly, so the choice between first login and re-login is fixed for this
        /// controller; it steers IsOffline, LoadedExecute and OnLogined.
        /// </summary>
        public AppLoginController(bool is_offline)
        {
            this.is_offline = is_offline;
        }

        #region 属性
        private List<LoginHistory> histories = new List<LoginHistory>();
        /// <summary>
        /// 登录历史（最近的在前）
        /// </summary>
        public List<LoginHistory> Histories
        {
            get { return this.histories; }
            set { this.Set(ref this.histories, value, () => this.Histories); }
        }

        private string account;
        /// <summary>
        /// 账号
        /// </summary>
        public string Account
        {
            get { return this.account; }
            set
            {
                // When Set returns false the switches and the password box are left alone; an
                // account with no matching history also keeps whatever the user typed.
                if (!this.Set(ref this.account, value, () => this.Account)) return;
                // Picking a remembered account brings back its switches and saved password.
                var history = this.Histories.FirstOrDefault(q => q.Account == value);
                if (history == null) return;
                this.IsSave = history.IsSave;
                this.IsAuto = history.IsAuto;
                var view = this.AssociatedObject as AppLogin;
                // With IsSave off the box is set to null, so a password shown for the previously
                // picked account does not stay behind.
                if (view != null) view.Password = history.IsSave ? history.Password : null;
            }
        }

        private bool isSave;
        /// <summary>
        /// 记住密码
        /// </summary>
        public bool IsSave
        {
            get { return this.isSave; }
            set { this.Set(ref this.isSave, value, () => this.IsSave); }
        }

        private bool isAuto;
        /// <summary>
        /// 自动登录
        /// </summary>
        public bool IsAuto
        {
            get { return this.isAuto; }
            set { this.Set(ref this.isAuto, value, () => this.IsAuto); }
        }

        /// <summary>
        /// 当前是否离线模式
        /// </summary>
        public bool IsOffline
        {
            // The overlay is never treated as offline, so its Login goes to the server even while
            // Global.IsOffline is still true.
            get { return Global.IsOffline && !this.is_offline; }
        }

        private bool isBusy;
        /// <summary>
        /// 正在登录
        /// </summary>
        public bool IsBusy
        {
            get { return this.isBusy; }
            set { this.Set(ref this.isBusy, value, () => this.IsBusy); }
        }

        public ICommand LoginCommand { get; private set; }
        #endregion

        protected override void InitCommand()
        {
            base.InitCommand();
            // The can-execute check on IsBusy blocks a second login while one is running; IsBusy
            // is reset in the UI-thread callback whether the login succeeds or fails.
            this.LoginCommand = new DelegateCommand(obj => this.LoginExecute(), obj => !this.IsBusy);
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            // Histories must be loaded before Account is assigned below, because the Account
            // setter and Login both search Histories.
            this.LoadHistories();

            var view = (AppLogin)this.AssociatedObject;
            if (this.is_offline)
            {
                // The overlay logs in again as the user already in the program.
                this.Account = Global.Setting.Login.Account;
                view.Password = Global.Setting.Login.Password;
                return;
            }

            // The first entry is the most recent account. Setting Account has already put its
            // saved password into the view, and auto-login needs auto and save on plus a non-empty
            // saved password.
            var last = this.Histories.FirstOrDefault();
            if (last == null) return;
            this.Account = last.Account;
            if (last.IsAuto && last.IsSave && !string.IsNullOrEmpty(last.Password))
                this.LoginExecute();
        }

        /// <summary>
        /// 读取登录历史
        /// </summary>
        public void LoadHistories()
        {
            var result = LoginService.GetLoginHistory();
            if (result.IsSucc) this.Histories = result.Data;
            else PromptHelper.Show(result.Msg);
        }

        private void LoginExecute()
        {
            var view = (AppLogin)this.AssociatedObject;
            // Account and password are read here on the UI thread, so the worker thread never
            // touches the view.
            var account = this.Account;
            var password = view.Password;
            this.IsBusy = true;
            // The server call runs off the UI thread; the result comes back on it.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                var result = this.Login(account, password);
                DispatcherHelper.BeginInvoke(() =>
                {
                    this.IsBusy = false;
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                    this.OnLogined();
                });
            });
        }

        /// <summary>
        /// 登录成功后：首次登录进入同步；恢复联网的重新登录移除自己并上传离线数据
        /// </summary>
        private void OnLogined()
        {
            var main = Global.Ioc<IAppMain>();
            if (this.is_offline)
            {
                main.RemoveLay((System.Windows.UIElement)this.AssociatedObject);
                new SyncMain { IsFirstTime = false, IsJustLogin = true }.Show();
                return;
            }
            // On a first login the mode binding and home page wait for sync to complete, because
            // they need values that sync fills in.
            new SyncMain
            {
                IsFirstTime = true,
                IsJustLogin = true,
                Completed = () =>
                {
                    // IsDinner (login) and IsEasy (sync) are known now: the mode's counter and home page
                    // are bound before the home page is first resolved.
                    AppStart.BindMode(Global.Kernel, Global.Setting);
                    main.SetContent(Global.Ioc<IAppIndex>());
                }
            }.Show();
        }

        /// <summary>
        /// 登录（不涉及界面）：联网时由服务器验证，离线时对照本机登录历史；成功后填好 Global.Setting 并保存登录历史
        /// </summary>
        public ResultInfo<bool> Login(string account, string password)
        {
            var result = new ResultInfo<bool>();
            // The account is rejected when blank and then trimmed, but the password is only
            // rejected when empty, so a password of spaces is hashed as typed.
            if (string.IsNullOrWhiteSpace(account))
            {
                result.Msg = "请输入账号";
                return result;
            }
            if (string.IsNullOrEmpty(password))
            {
                result.Msg = "请输入密码";
                return result;
            }
            account = account.Trim();
            // Only the MD5 hash goes to the server or the offline check; the plain password is
            // kept in history.Password so a remembered password can be restored into the box.
            var md5 = EncryptHelper.GetMd5String(password);

            // The lookup uses the trimmed account, so " abc" reuses the history of "abc" along
            // with its other fields; an unseen account gets a new history.
            var history = this.Histories.FirstOrDefault(q => q.Account == account) ?? new LoginHistory { Account = account };
            history.Password = password;
            history.Md5Password = md5;
            history.IsSave = this.IsSave;
            history.IsAuto = this.IsAuto;

            var sync = new SyncUserConfig { IsFirstTime = true, IsJustLogin = true, IsBackground = false };
            if (this.IsOffline)
            {
                var offline = LoginService.UserloginOffline(account, md5);
                if (!offline.IsSucc)
                {
                    // An empty message from the offline check is replaced with a hint that offline
                    // login needs one earlier online login.
                    result.Msg = string.IsNullOrEmpty(offline.Msg) ? "账号或密码错误（离线登录需先在有网情况下登录一次）" : offline.Msg;
                    return result;
                }

                // SyncUserConfig.ReadDatabase finds the user by Setting.Login's account and hash.
                Global.Setting.Login = history;
                // ReadDatabase puts in this account's clerk row; the owner has none and keeps the default, every permission.
                Global.Setting.Salesclerk = new Salesclerk();
                var read = sync.ReadDatabase();
                if (!read.IsSucc)
                {
                    result.Msg = read.Msg;
                    return result;
                }
                // No server session exists offline, so the token is cleared.
                Global.Setting.Token = null;
                sync.UpdateGlobal(read.Data);
            }
            else
            {
                var online = LoginService.Userlogin(account, md5);
                if (!online.IsSucc)
                {
                    result.Msg = online.Msg;
                    return result;
                }
                Global.Setting.Login = history;
                // The server result carries the token in Item1, the data for UpdateGlobal in Item2
                // and the clerk in Item3.
                Global.Setting.Token = online.Data.Item1;
                Global.Setting.Salesclerk = online.Data.Item3;
                sync.UpdateGlobal(online.Data.Item2);
            }

            // User is read only after UpdateGlobal has run in either branch.
            var user = Global.Setting.User;
            // 用户行按登录的账号保存（店员与店主各一行），离线登录按它查找
            user.Account = account;
            user.Md5Password = md5;
            // Stores the user id with the history, linking it to the user row saved under this
            // account.
            history.UserId = user.UserId;

            // Both catering industry types count as catering; dinner mode needs catering plus the
            // config value "0", and a missing value means fast food.
            Global.Setting.IsCatering = Global.IndustryType == IndustryType.cache_name_catering || Global.IndustryType == IndustryType.cache_name_catering_neutral;
            // ShopInfoController writes the mode as the config's value: "0" 正餐, "1" 快餐 (none: 快餐).
            Global.Setting.IsDinner = Global.Setting.IsCatering && sync.GetUserConfigValue("Catering_Is_Ceremonial_Eat", "Catering_Is_Ceremonial_Eat") == "0";

            // The history is saved last, after Global.Setting is filled; a failed save is only
            // logged, and the login still succeeds.
            var saved = LoginService.UpdateLoginHistory(history);
            if (!saved.IsSucc) AppLogger.Error("保存登录历史失败：" + saved.Msg, null, false);

            // Success sets both IsSucc and Data to true; every earlier return leaves both false
            // with Msg set.
            result.IsSucc = result.Data = true;
            return result;
        }
    }
}
