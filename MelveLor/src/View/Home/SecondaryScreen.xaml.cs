/*
 * Customer display window that forwards order, price and reset calls to its child controls. Show
 * moves the window onto the first non-primary screen, if there is one, before base.Show. It then
 * loads slideshow images from the user config on a worker thread and hands the list back to the UI
 * thread. AddLay and RemoveLay put overlay elements into grid_main, spanning two columns.
 */
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelveLor.View.Home
{
    /// <summary>
    /// SecondaryScreen.xaml 的交互逻辑：顾客副屏（订单列表、称重信息、轮播图）
    /// </summary>
    public sealed partial class SecondaryScreen : Window, ISecondaryScreen
    {
        public SecondaryScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 在第二块屏幕上全屏显示
        /// </summary>
        public new void Show()
        {
            // With a single screen there is no non-primary screen, and the window keeps its own
            // size and position.
            var screen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(q => !q.Primary);
            if (screen != null)
            {
                var area = screen.Bounds;
                this.Left = area.Left;
                this.Top = area.Top;
                this.Width = area.Width;
                this.Height = area.Height;
            }
            base.Show();
            LoadImages();
        }

        /// <summary>
        /// 轮播副屏设置里保存的图片
        /// </summary>
        private void LoadImages()
        {
            string imgUrls = Global.Ioc<IUserManager>().GetUserConfigValue("WpfShufflingFigure", "WpfShufflingFigure", "");
            // An empty or whitespace config leaves the slideshow as it is.
            if (string.IsNullOrWhiteSpace(imgUrls)) return;
            ThreadHelper.QueueUserWorkItem(() =>
            {
                var images = new List<ImageSource>();
                // The config holds a comma-separated list, and empty pieces such as the middle of
                // "a.png,,b.png" are dropped. Images that fail to load are skipped without a
                // prompt.
                foreach (string url in imgUrls.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    ResultInfo<string> result = ImageHelper.LoadImage(Global.ImagesUrl + url, null);
                    if (result.IsSucc) images.Add(ImageHelper.LoadImageFromCache(result.Data));
                }
                // The slideshow is a UI element, so the list is assigned on the UI thread.
                DispatcherHelper.BeginInvoke(imgs => this.slideshow.Images = imgs, images);
            });
        }

        public void ChangePrice(double price)
        {
            this.weight.ChangePrice(price);
        }

        public void LoadOrder(SettleOfOrder order)
        {
            this.left.LoadOrder(order);
        }

        public void Reset()
        {
            this.left.Reset();
        }

        public void AddLay(UIElement element)
        {
            // WPF lets an element have only one logical parent, so an element that already has
            // one, including one already shown here, is ignored.
            if (LogicalTreeHelper.GetParent(element) != null) return;
            Grid.SetColumnSpan(element, 2);
            this.grid_main.Children.Add(element);
        }

        public void RemoveLay(UIElement element)
        {
            this.grid_main.Children.Remove(element);
        }
    }
}
