/*
 * Drives the sales settings page. SwitchCommand routes nine switches by code, and PasswordCommand
 * sets or changes the return password. LoadedExecute reads the category layout, clear-table alert,
 * return-password switch, password presence and offline values into view-model properties. The
 * remaining switches read their current state from the shared settings objects at toggle time.
 * Each toggle flips the current value and shows a loading panel. It then writes either to the
 * local config manager or through LoginService with the session token, and finally, on the
 * dispatcher, closes the panel and stores the new value only if the write succeeded. The
 * simple-mode switch adds a confirmation and restarts the application.
 */
using System;
using System.Windows.Input;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.ViewModel.More.SystemManagement
{
    /// <summary>
    /// 销售设置控制器
    /// </summary>
    internal sealed class SalesSettingController : ViewModelBase<object>
    {
        #region 指令
        /// <summary>
        /// 开关指令
        /// </summary>
        public ICommand SwitchCommand { get; private set; }

        /// <summary>
        /// 撤单密码指令
        /// </summary>
        public ICommand PasswordCommand { get; private set; }
        protected override void InitCommand()
        {
            base.InitCommand();

            //修改开关
            SwitchCommand = new DelegateCommand(obj => SwitchExecute(obj));

            //撤单密码指令
            PasswordCommand = new DelegateCommand(obj => PasswordExecute());
        }
        #endregion

        #region 事件
        /// <summary>
        /// 加载事件
        /// </summary>
        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);

            //读取设置
            var config = Global.Ioc<ILocalConfigManager>();
            var user = Global.Ioc<IUserManager>();
            // Category layout and offline come from the local config manager, while the alert and
            // return-password switch come from IUserManager. This split matches where the
            // corresponding toggle methods write.
            SwitchOfCategoryIsMoreLine = Global.Ioc<ILocalConfigManager>().IsEnabled("ReceptionCashierSet", "ProductCategoryIsMoreLine", false);
            SwitchOfAlertClearTable = user.GetUserConfigIsEnable("ReceptionCashierSet", "IsAlertClearTable", false);
            // The password entry carries both an enabled flag and a stored value. They are read
            // separately because the switch and the password itself are changed by different
            // methods.
            var data = user.GetUserConfigDetail("ReceptionCashierSet", "Return_Vegetables_Pwd");
            if (data != null)
            {
                SwitchOfReturnPwd = data.IsEnabled;
                // A null or empty stored value counts as no password. In that case
                // HasReturnPassword is false, and PasswordExecute then opens the set-password
                // panel instead of the change panel.
                HasReturnPassword = !string.IsNullOrEmpty(data.Value);
            }
            else
            {
                // With no entry at all, both the switch and the password flag start off.
                SwitchOfReturnPwd = false;
                HasReturnPassword = false;
            }
            SwitchOfOffline = config.IsEnabled("Application", "Offline", false);

        }
        /// <summary>
        /// 开关切换
        /// </summary>
        private void SwitchExecute(object obj)
        {
            // A parameter that is not a string becomes null and falls to the default branch.
            var code = obj as string;
            switch (code)
            {
                // The case labels are the codes the view passes, and several differ from what gets
                // written. IgnoreMinimumPrice writes Cash_Allow_Without_Discount,
                // ZeroInventorySales updates Global.Setting.IgnoreStock, and IsAutoUnbox writes
                // SplitOpenACase.
                case "CategoryIsMoreLine":
                    SwitchOfCategoryIsMoreLineChanging();
                    break;
                case "AlertClearTable":
                    SwitchOfAlertClearTableChanging();
                    break;
                case "WithoutImage":
                    SwitchOfWithoutImageChanging();
                    break;
                case "IgnoreMinimumPrice":
                    SwitchOfIgnoreMinimumPriceChanging();
                    break;
                case "ZeroInventorySales":
                    SwitchOfZeroInventorySalesChanging();
                    break;
                case "ReturnPwd":
                    SwitchOfReturnPwdChanging();
                    break;
                case "IsEasy":
                    SwitchOfIsEasyChanging();
                    break;
                case "IsAutoUnbox":
                    SwitchOfIsAutoUnboxChanging();
                    break;
                case "Offline":
                    SwitchOfOfflineChanging();
                    break;
                default:
                    PromptHelper.Show("@开发者：无此开关" + obj);
                    break;
            }
        }
        /// <summary>
        /// 密码指令执行
        /// </summary>
        private void PasswordExecute()
        {
            // Replacing an existing password needs the old one verified first, so the change panel
            // gets VerifyOfReturnPassword. Both panels share ConfirmOfReturnPassword for saving.
            if (HasReturnPassword)
            {
                var panel = Global.Ioc<IChangePassword>();
                panel.Verify = VerifyOfReturnPassword;
                panel.Confirmed = ConfirmOfReturnPassword;
                panel.Show();
                return;
            }
            var panel1 = Global.Ioc<ISetPassword>();
            // A first password only needs six characters. For example, "12345" gives IsSucc false
            // and the fixed message is shown, while "123456" passes. The message is filled in for
            // both outcomes.
            panel1.Verify = pwd => new ResultInfo<bool> { IsSucc = pwd.Length >= 6, Msg = "至少6位数" };
            panel1.Confirmed = ConfirmOfReturnPassword;
            panel1.Show();
        }
        #endregion

        #region 功能
        /// <summary>
        /// 产品模式切换
        /// </summary>
        private void SwitchOfCategoryIsMoreLineChanging()
        {
            // The target is computed before the worker thread starts, and the shown value flips
            // only after the local write succeeds.
            var target = !SwitchOfCategoryIsMoreLine;
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                var result = Global.Ioc<ILocalConfigManager>().UpdateIsEnabled("ReceptionCashierSet", "ProductCategoryIsMoreLine", target);
                DispatcherHelper.Invoke(() =>
                {
                    // A cancelled loading panel drops the result, so no prompt appears and the
                    // property keeps its old value. Every toggle below uses the same check.
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                    PromptHelper.Show();
                    SwitchOfCategoryIsMoreLine = target;
                });
            });
        }
        /// <summary>
        /// 无图商品切换
        /// </summary>
        private void SwitchOfWithoutImageChanging()
        {
            // This switch has no view-model property. Its current state is read from and written
            // back to Global.Setting.SwitchOfWithoutImage, while the stored flag lives in local
            // config.
            var target = !Global.Setting.SwitchOfWithoutImage;
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                //更改本地开关
                var result = Global.Ioc<ILocalConfigManager>().UpdateIsEnabled("ReceptionCashierSet", "WithoutImage", target);
                DispatcherHelper.Invoke(() =>
                {
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                    PromptHelper.Show();
                    Global.Setting.SwitchOfWithoutImage = target;
                });
            });
        }
        /// <summary>
        /// 重复下单提醒开关
        /// </summary>      
        private void SwitchOfAlertClearTableChanging()
        {
            var target = !SwitchOfAlertClearTable;
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                //更改开关
                var result = LoginService.UpdateUserConfigIsEnable(Global.Setting.Token, "ReceptionCashierSet", "IsAlertClearTable", target);
                DispatcherHelper.Invoke(() =>
                {
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                    PromptHelper.Show();
                    SwitchOfAlertClearTable = target;
                });
            });
        }
        /// <summary>
        /// 不限制最低价切换
        /// </summary>
        private void SwitchOfIgnoreMinimumPriceChanging()
        {
            // The current state comes from Setting rather than from a view-model property, and the
            // server key is Cash_Allow_Without_Discount.
            var target = !Setting.IgnoreMinimumPrice;
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                //更改开关
                var result = LoginService.UpdateUserConfigIsEnable(Global.Setting.Token, "ReceptionCashierSet", "Cash_Allow_Without_Discount", target);
                DispatcherHelper.Invoke(() =>
                {
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                    PromptHelper.Show();
                    Setting.IgnoreMinimumPrice = target;
                });
            });
        }
        /// <summary>
        /// 零库存允许销售开关
        /// </summary>
        private void SwitchOfZeroInventorySalesChanging()
        {
            // The value is stored remotely under ZeroInventorySales but tracked in
            // Global.Setting.IgnoreStock, so that flag changes only after the server call
            // succeeds.
            var target = !Global.Setting.IgnoreStock;
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                //更改开关
                var result = LoginService.UpdateUserConfigIsEnable(Global.Setting.Token, "ZeroInventorySales", "ZeroInventorySales", target);
                DispatcherHelper.Invoke(() =>
                {
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                    PromptHelper.Show();
                    Global.Setting.IgnoreStock = target;
                });
            });
        }
        /// <summary>
        /// 简易模式切换
        /// </summary>
        private void SwitchOfIsEasyChanging()
        {
            var target = !Global.Setting.IsEasy;
            var panel = Global.Ioc<IConfirm>();
            // The question depends on the direction. If target is true, meaning simple mode is
            // currently off, it asks to switch in; if false, it asks to leave.
            panel.Text = string.Format("是否{0}简易模式？", target ? "切换" : "退出");
            // The lambda captures target now, so the value written after confirmation is the one
            // the question described.
            panel.Confirmed = () => ConfirmedOfIsEasy(target);
            panel.Show();
        }
        /// <summary>
        /// 确认切换简易模式
        /// </summary>
        /// <param name="target">新值</param>
        private void ConfirmedOfIsEasy(bool target)
        {
            // Runs only from the confirm panel's Confirmed callback, once the user has accepted
            // the question.
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                //更改本地开关
                var result = Global.Ioc<ILocalConfigManager>().UpdateIsEnabled("ReceptionCashierSet", "IsEasy", target);
                DispatcherHelper.Invoke(() =>
                {
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                    PromptHelper.Show();

                    //重新启动当前应用程序
                    if (ProcessHelper.StartApp())
                    {
                        //关闭当前程序
                        System.Environment.Exit(0);
                        return;
                    }
                    PromptHelper.Show();
                });
            });
        }
        /// <summary>
        /// 自动拆台开关
        /// </summary>
        private void SwitchOfIsAutoUnboxChanging()
        {
            // The value is stored remotely under SplitOpenACase and tracked in
            // Global.Setting.IsAutoUnbox.
            var target = !Global.Setting.IsAutoUnbox;
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                //更改开关
                var result = LoginService.UpdateUserConfigIsEnable(Global.Setting.Token, "SplitOpenACase", "SplitOpenACase", target);
                DispatcherHelper.Invoke(() =>
                {
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                    PromptHelper.Show();
                    Global.Setting.IsAutoUnbox = target;
                });
            });
        }
        /// <summary>
        /// 撤单密码开关切换
        /// </summary>
        private void SwitchOfReturnPwdChanging()
        {
            var target = !SwitchOfReturnPwd;
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                //更改开关
                var result = LoginService.UpdateUserConfigIsEnable(Global.Setting.Token, "ReceptionCashierSet", "Return_Vegetables_Pwd", target);
                DispatcherHelper.Invoke(() =>
                {
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                    PromptHelper.Show();
                    SwitchOfReturnPwd = target;
                });
            });

        }
        /// <summary>
        /// 确认撤单密码
        /// </summary>
        /// <param name="pwd"></param>
        private void ConfirmOfReturnPassword(string pwd)
        {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                //修改密码
                var result = LoginService.UpdateUserConfigValue(Global.Setting.Token, "ReceptionCashierSet", "Return_Vegetables_Pwd", EncryptHelper.GetMd5String(pwd));
                DispatcherHelper.Invoke(() =>
                {
                    if (loading.IsCanceled) return;
                    loading.Close();
                    //修改失败
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                    //修改成功
                    PromptHelper.Show(HasReturnPassword ? "修改成功" : "设置成功");
                    HasReturnPassword = true;
                });
            });
        }
        /// <summary>
        /// 验证撤单密码
        /// </summary>
        private ResultInfo<bool> VerifyOfReturnPassword(string pwd_old, string pwd_new)
        {
            var result = new ResultInfo<bool>();
            var old = EncryptHelper.GetMd5String(pwd_old);
            // The stored value is compared as a string with the MD5 of the entered old password.
            // Any mismatch returns the wrong-password message with IsSucc not set.
            var orgin = Global.Ioc<IUserManager>().GetUserConfigValue("ReceptionCashierSet", "Return_Vegetables_Pwd", "");
            if (old != orgin)
            {
                result.Msg = "密码不正确";
                return result;
            }
            // The old password is checked first, so a wrong old password is reported even when the
            // new one is too short. A correct old password with a new one of "abc12" fails with
            // the six-character message.
            if (pwd_new.Length < 6)
            {
                result.Msg = "至少6位数";
                return result;
            }
            // The chained assignment sets Data and then IsSucc to true. The failure paths return
            // without setting either.
            result.IsSucc = result.Data = true;
            return result;
        }
        /// <summary>
        /// 离线模式切换
        /// </summary>
        private void SwitchOfOfflineChanging()
        {
            // Offline is kept in local config under the Application section rather than
            // ReceptionCashierSet, which matches where LoadedExecute reads it.
            var target = !SwitchOfOffline;
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                //更改本地开关
                var result = Global.Ioc<ILocalConfigManager>().UpdateIsEnabled("Application", "Offline", target);
                DispatcherHelper.Invoke(() =>
                {
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                    PromptHelper.Show();
                    SwitchOfOffline = target;
                });
            });
        }
        #endregion

        #region Properties
        /// <summary>
        /// 产品模式开关
        /// </summary>
        public bool SwitchOfCategoryIsMoreLine
        {
            get { return switchOfCategoryIsMoreLine; }
            // The setter goes through the base Set helper with a selector that names this
            // property, the pattern all five properties here share.
            set { this.Set(ref switchOfCategoryIsMoreLine, value, q => q.SwitchOfCategoryIsMoreLine, true); }
        }
        private bool switchOfCategoryIsMoreLine;
        /// <summary>
        /// 重复下单提醒开关
        /// </summary>
        public bool SwitchOfAlertClearTable
        {
            get { return switchOfAlertClearTable; }
            set { this.Set(ref switchOfAlertClearTable, value, q => q.SwitchOfAlertClearTable, true); }
        }
        private bool switchOfAlertClearTable;
        /// <summary>
        /// 撤单密码开关
        /// </summary>
        public bool SwitchOfReturnPwd
        {
            get { return switchOfReturnPwd; }
            set { this.Set(ref switchOfReturnPwd, value, q => q.SwitchOfReturnPwd, true); }
        }
        private bool switchOfReturnPwd;
        /// <summary>
        /// 是否存在密码
        /// </summary>
        public bool HasReturnPassword
        {
            get { return hasReturnPassword; }
            // LoadedExecute sets this to true when a password value is stored, and
            // ConfirmOfReturnPassword sets it after a save. Only a load that finds no value sets
            // it back to false.
            set { this.Set(ref hasReturnPassword, value, q => q.HasReturnPassword, true); }
        }
        private bool hasReturnPassword;
        /// <summary>
        /// 离线模式开关
        /// </summary>
        public bool SwitchOfOffline
        {
            get { return switchOfOffline; }
            set { this.Set(ref switchOfOffline, value, q => q.SwitchOfOffline, true); }
        }
        private bool switchOfOffline; 
        #endregion
    }
}
