using MelveLor.View.Login;
using Selvania.Common;
using Selvania.Model;
using Selvania.Common.Command;
using Selvania.DAL;
using Selvania.Interfaces;
using System.Windows;

namespace MelveLor.ViewModel.Login
{
    /// <summary>
    /// 启动画面：升级本地数据库，然后打开主窗口
    /// </summary>
    internal sealed class AppInitController : ViewModelBase<AppInit>
    {
        private bool isStarted;

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            // Loaded can come again (e.g. after a DPI change); the start runs once.
            if (this.isStarted) return;
            this.isStarted = true;

            // The database upgrade runs off the UI thread so the splash keeps painting.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                var result = LoginService.UpdateDatabase();
                DispatcherHelper.BeginInvoke(() => this.OpenMain(result));
            });
        }

        /// <summary>
        /// 打开主窗口并关闭启动画面
        /// </summary>
        private void OpenMain(ResultInfo<bool> result)
        {
            // A failed upgrade is logged and shown; the tables that did update stay usable.
            if (!result.IsSucc)
            {
                AppLogger.Error("更新数据库失败：" + result.Msg, null, true);
                PromptHelper.Show(result.Msg);
            }

            var main = (Window)Global.Ioc<IAppMain>();
            Application.Current.MainWindow = main;
            main.Show();
            this.AssociatedObject.Close();
        }
    }
}
