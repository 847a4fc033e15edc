using System;
using System.Windows;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Interfaces;

namespace MelveLor.View.More.Update
{
    /// <summary>
    /// About.xaml 的交互逻辑（0：版本信息 1：发现新版本 3：还原备份）
    /// </summary>
    public sealed partial class About : UserControl
    {
        public About(int mode)
        {
            InitializeComponent();
            switch (mode)
            {
                case 1:
                    text.Text = "发现新版本，请到下载中心下载安装。";
                    btn_download.Visibility = Visibility.Visible;
                    break;
                case 3:
                    text.Text = "已找到上一版本的备份（Backup\\update.xml），请退出软件后运行备份中的安装程序完成还原。";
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
