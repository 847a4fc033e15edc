/*
 * Single download centre page created on first use through Instance, so the same controller and
 * its downloads outlive any container the page is shown in. Building the page attaches the
 * controller and starts loading download records. Download hands the records to the controller on
 * a new thread. Remove detaches the page from a ContentControl or Panel parent so it can be placed
 * elsewhere.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using MelveLor.ViewModel.More.Update;
using Selvania.Common;
using Selvania.Model;

namespace MelveLor.View.More.Update
{
    /// <summary>
    /// DownloadPage.xaml 的交互逻辑：下载中心（单例，下载在离开页面后继续）
    /// </summary>
    public sealed partial class DownloadPage : UserControl
    {
        private static DownloadPage instance;

        /// <summary>
        /// 唯一实例
        /// </summary>
        public static DownloadPage Instance
        {
            get { return instance ?? (instance = new DownloadPage()); }
        }

        private DownloadPageController controller = new DownloadPageController();

        private DownloadPage()
        {
            InitializeComponent();
            controller.Attach<DownloadPage>(this);
            controller.BeginLoadDownloadRecord();
        }

        /// <summary>
        /// 下载文件到下载中心：控制器逐个等到下载完成，故在后台线程进行
        /// </summary>
        public void Download(List<DownloadRecord> records)
        {
            ThreadHelper.CreateThread(() => controller.Download(records));
        }

        /// <summary>
        /// 从所在容器移出
        /// </summary>
        public void Remove()
        {
            // WPF allows an element only one parent, so the page must be detached here before it
            // is put into another container.
            var content = Parent as ContentControl;
            if (content != null)
                content.Content = null;
            else
                (Parent as Panel)?.Children.Remove(this);
        }
    }
}
