/*
 * Overlay that shows either the current version, for any mode other than 1, or, in mode 1, a new
 * version with one line per log entry and a visible download button. Download closes the overlay
 * and then runs DownloadCallback.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.View.More.Update
{
    /// <summary>
    /// About.xaml 的交互逻辑（0：版本信息 1：发现新版本及其更新日志）
    /// </summary>
    public sealed partial class About : UserControl
    {
        public About(int mode, UpdateRecord record = null)
        {
            InitializeComponent();
            switch (mode)
            {
                case 1:
                    // Mode 1 reads record.Version and record.Logs, so a record must be passed.
                    // Each log becomes "Type：Content" on its own line.
                    text.Text = "发现新版本：" + record.Version + Environment.NewLine
                        + string.Join(Environment.NewLine, record.Logs.Select(q => q.Type + "：" + q.Content));
                    btn_download.Visibility = Visibility.Visible;
                    break;
                default:
                    text.Text = "当前版本：" + Global.Version;
                    break;
            }
        }

        /// <summary>
        /// 打开下载中心
        /// </summary>
        public Action DownloadCallback { get; set; }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            Close();
            DownloadCallback?.Invoke();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
