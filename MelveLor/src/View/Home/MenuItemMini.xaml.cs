/*
 * Small menu under the logo whose buttons open the web back office, start a manual sync, or exit
 * after a confirmation. Each click handler only calls the matching public method, so the same
 * actions are also reachable through IMenuItemMini.
 */
using MelveLor.View.Synchronize;
using Selvania.Common;
using Selvania.Interfaces;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace MelveLor.View.Home
{
    /// <summary>
    /// MenuItemMini.xaml 的交互逻辑：logo 下的小菜单（云后台、同步数据、退出）
    /// </summary>
    public sealed partial class MenuItemMini : UserControl, IMenuItemMini
    {
        public MenuItemMini()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 打开云后台（业务服务器地址）
        /// </summary>
        public void OpenBackstage()
        {
            try
            {
                // Opens the server URL with the system's default handler. A failure is logged
                // without ending anything and shown as a prompt.
                Process.Start(Global.ServerUrl);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, false);
                PromptHelper.Show("打开云后台失败");
            }
        }

        /// <summary>
        /// 手动同步数据（可取消）
        /// </summary>
        public void Sync()
        {
            if (Global.IsOffline)
            {
                PromptHelper.Show("离线模式下不能同步数据");
                return;
            }
            // Marks this as a manual sync, not the first run and not a sync straight after login.
            new SyncMain { IsFirstTime = false, IsJustLogin = false }.Show();
        }

        /// <summary>
        /// 确认后退出程序
        /// </summary>
        public void AppExit()
        {
            var confirm = Global.Ioc<IConfirm>();
            confirm.Text = "确定退出系统？";
            confirm.ShowCancel = true;
            // Shutdown happens only in the confirm callback; cancelling leaves the program
            // running.
            confirm.Confirmed = () => Application.Current.Shutdown();
            confirm.Show();
        }

        private void Backstage_Click(object sender, RoutedEventArgs e)
        {
            this.OpenBackstage();
        }

        private void Sync_Click(object sender, RoutedEventArgs e)
        {
            this.Sync();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.AppExit();
        }
    }
}
