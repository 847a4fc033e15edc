/*
 * Busy overlay that starts with its border transparent and keeps its text and cancel flag in a
 * LoadingController. It is shown or removed as a layer of the IAppMain resolved through
 * Global.Ioc.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MelveLor.ViewModel.Controls;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.View.Controls
{
    /// <summary>
    /// Loading.xaml 的交互逻辑
    /// </summary>
    public sealed partial class Loading: UserControl, ILoading
    {
        private LoadingController controller;
        public Loading()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates border, so the overlay begins
            // fully transparent.
            border.Opacity = 0;

            controller = new LoadingController();
            controller.Attach<Loading>(this);
        }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }


        /// <summary>
        /// 文本
        /// </summary>
        public string Text
        {
            get { return controller.Text; }
            set { controller.Text = value; }
        }

        /// <summary>
        /// 是否取消操作
        /// </summary>
        public bool IsCanceled {
            // The property is read-only here, so only the controller can change the cancel flag.
            get => controller.IsCanceled;
        }
    }
}
