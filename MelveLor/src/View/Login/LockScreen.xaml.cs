/*
 * Lock overlay that its controller drives. Show adds it as a layer on the main window, which is
 * resolved through the container. Close slides it upward out of view and removes the layer only
 * when that slide ends.
 */
using MelveLor.ViewModel.Login;
using Selvania.Common;
using Selvania.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MelveLor.View.Login
{
    /// <summary>
    /// LockScreen.xaml 的交互逻辑
    /// </summary>
    public sealed partial class LockScreen : UserControl
    {
        public LockScreen()
        {
            this.InitializeComponent();

            LockScreenController controller = new LockScreenController();
            controller.Attach(this);
        }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            // Animating Y to minus the current height moves the overlay up by its full height in
            // 0.3 s, speeding up as it leaves. For example, a 600-pixel overlay ends at Y = -600.
            DoubleAnimation anim = new DoubleAnimation() { To = -this.ActualHeight, Duration = TimeSpan.FromSeconds(.3), EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseIn } };
            // Waiting for Completed keeps the layer present until the slide has finished.
            anim.Completed += (obj, e) => Global.Ioc<IAppMain>().RemoveLay(this);
            this.RenderTransform.BeginAnimation(TranslateTransform.YProperty, anim);
        }
    }
}
