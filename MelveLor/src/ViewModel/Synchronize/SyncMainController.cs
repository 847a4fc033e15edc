/*
 * Loads the base data at startup or after login. A worker thread syncs user settings, local
 * settings and the employee, print, printer-association, product and taste lists, then uploads
 * queued offline work, while every in-memory update goes to the UI thread through a callback. When
 * online, each item is fetched from the server and written to memory and to the local database;
 * when offline, or when a fetch fails, the local database is read instead. Failures are gathered
 * into one message rather than stopping the sync. On the UI thread the work ends by loading
 * hotkeys, setting the secondary-screen flag and closing the view.
 */
using MelveLor.View.Synchronize;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Synchronize;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveLor.ViewModel.Synchronize
{
    /// <summary>
    /// 全局资料同步：联网时从服务器取最新数据写入内存与本地数据库，离线时读取本地数据库；联网时上传离线队列
    /// </summary>
    public sealed class SyncMainController : ViewModelBase<object>
    {
        private bool isStarted;

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            // The flag makes the sync run once per controller, even if the view raises Loaded
            // again.
            if (this.isStarted) return;
            this.isStarted = true;

            var view = (SyncMain)this.AssociatedObject;
            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在同步数据...";
            loading.Show();

            // The view flags are read here on the UI thread and captured, so the worker never
            // touches the view.
            var isFirstTime = view.IsFirstTime;
            var isJustLogin = view.IsJustLogin;
            ThreadHelper.QueueUserWorkItem(() =>
            {
                // Only a sync that is not the first one may be canceled.
                var result = this.Synchronize(isFirstTime, isJustLogin, () => !isFirstTime && loading.IsCanceled,
                    a => DispatcherHelper.Invoke(a));
                // This completion is queued on the UI thread after Synchronize returns, whether it
                // succeeded, failed or was canceled. The failure message is shown only after the
                // loading and sync views are closed.
                DispatcherHelper.BeginInvoke(() =>
                {
                    this.OnCompleted();
                    loading.Close();
                    view.Close();
                    if (!result.IsSucc) PromptHelper.Show(result.Msg);
                    view.Completed?.Invoke();
                });
            });
        }

        /// <summary>
        /// 界面线程上的收尾：快捷键与副屏开关
        /// </summary>
        private void OnCompleted()
        {
            var hotKeys = LoginService.LoadHotKey();
            if (hotKeys.IsSucc) Global.Setting.HotKeys = hotKeys.Data;
            else AppLogger.Error("加载快捷键失败：" + hotKeys.Msg, null, false);

            // The secondary screen counts as present only when more than one monitor is attached
            // and the user's secondary-screen setting is enabled.
            Global.Setting.HasSecondaryScreen = System.Windows.Forms.Screen.AllScreens.Length > 1
                && Global.Ioc<IUserManager>().GetUserConfigIsEnable("Set_Hardware_SecondScreen", "Set_Hardware_SecondScreen_URL", false);
        }

        /// <summary>
        /// 同步全部资料（不涉及界面）。onUiThread 在界面线程上执行内存数据的更新。
        /// 单项联网失败时改用本地数据，并把错误汇总在 Msg 中。
        /// </summary>
        public ResultInfo<bool> Synchronize(bool isFirstTime, bool isJustLogin, Func<bool> isCanceled, Action<Action> onUiThread)
        {
            var result = new ResultInfo<bool>();
            var errors = new List<string>();
            // Without a token the sync runs as offline, even when the offline flag is clear.
            var online = !Global.IsOffline && !string.IsNullOrEmpty(Global.Setting.Token);

            // 用户信息与配置：刚登录时内存中已是服务器数据，只写入本地数据库
            var userConfig = new SyncUserConfig { IsFirstTime = isFirstTime, IsJustLogin = isJustLogin, IsBackground = false };
            // When offline, the user step is skipped entirely and nothing is read from the
            // database for it.
            if (online)
            {
                if (isJustLogin)
                    AddError(errors, userConfig.UpdateDatabase(Global.Setting.User, true));
                else
                {
                    var user = userConfig.Sync();
                    if (user.IsSucc)
                    {
                        onUiThread(() => userConfig.UpdateGlobal(user.Data, true));
                        AddError(errors, userConfig.UpdateDatabase(user.Data, true));
                    }
                    else errors.Add(user.Msg);
                }
            }

            // 本机配置只在本地
            var localConfig = new SyncLocalConfig { IsFirstTime = true, IsJustLogin = isJustLogin };
            var local = localConfig.ReadDatabase();
            if (local.IsSucc && local.Data != null) onUiThread(() => localConfig.UpdateGlobal(local.Data));
            else AddError(errors, local);
            // IsEasy is derived from the local config object after its read, and it is set even
            // when that read failed.
            Global.Setting.IsEasy = localConfig.IsEnabled("ReceptionCashierSet", "IsEasy", false);

            // Each step is wrapped in a delegate so that the cancel check below can run between
            // steps. The array order is the sync order.
            var steps = new Func<bool>[]
            {
                () => Step(new SyncEmployee(), online, isFirstTime, isJustLogin, errors, onUiThread),
                () => Step(new SyncPrintConfig(), online, isFirstTime, isJustLogin, errors, onUiThread),
                () => Step(new SyncPrinterAssociation(), online, isFirstTime, isJustLogin, errors, onUiThread),
                // Tastes are fetched per product, so products come first.
                () => Step(new SyncProduct(), online, isFirstTime, isJustLogin, errors, onUiThread),
                () => Step(new SyncTaste(), online, isFirstTime, isJustLogin, errors, onUiThread),
            };
            foreach (var step in steps)
            {
                // Cancellation is checked only before each step, so a step that is running always
                // completes. On cancel the method returns the cancel message without setting
                // IsSucc, and the offline queue is not uploaded.
                if (isCanceled != null && isCanceled())
                {
                    result.Msg = "已取消同步";
                    return result;
                }
                step();
            }

            // 上传离线期间的桌台、下单与结账
            if (online)
            {
                var queue = new SyncHttpQueue { IsFirstTime = isFirstTime, IsJustLogin = isJustLogin }.Sync();
                if (!queue.IsSucc) errors.Add("上传离线数据失败：" + queue.Msg);
            }

            // Empty messages are left out of the text but still counted. For example, errors of ""
            // and "x" give Msg "x" with IsSucc false.
            result.Msg = string.Join(Environment.NewLine, errors.Where(q => !string.IsNullOrEmpty(q)));
            // Data always mirrors IsSucc.
            result.IsSucc = result.Data = errors.Count == 0;
            return result;
        }

        /// <summary>
        /// 一项列表同步：联网取数并写入内存与本地；离线或联网失败时读取本地
        /// </summary>
        private static bool Step<T>(SynchronizeListBase<T> sync, bool online, bool isFirstTime, bool isJustLogin, List<string> errors, Action<Action> onUiThread)
            where T : class, IDatabaseModel, new()
        {
            sync.IsFirstTime = isFirstTime;
            sync.IsJustLogin = isJustLogin;
            sync.IsBackground = false;
            if (online)
            {
                var data = sync.Sync();
                if (data.IsSucc)
                {
                    // Memory is updated through the UI callback before the database write, and the
                    // step's result is the result of that write.
                    onUiThread(() => sync.UpdateGlobal(data.Data, true));
                    var saved = sync.UpdateDatabase(data.Data, true);
                    AddError(errors, saved);
                    return saved.IsSucc;
                }
                // A failed fetch is recorded, and control then falls through to the local read
                // below.
                errors.Add(data.Msg);
            }
            var read = sync.ReadDatabase();
            if (!read.IsSucc)
            {
                errors.Add(read.Msg);
                return false;
            }
            if (read.Data != null) onUiThread(() => sync.UpdateGlobal(read.Data));
            // An offline step returns true when its local read succeeds. An online step that fell
            // back to local data returns false, because its fetch error is already recorded. For
            // example, if the online fetch fails and the local read succeeds, memory gets the
            // local data and the step returns false.
            return !online;
        }

        private static void AddError<T>(List<string> errors, ResultInfo<T> result)
        {
            // Only a failed result adds its Msg; a successful one adds nothing.
            if (!result.IsSucc) errors.Add(result.Msg);
        }
    }
}
