/*
 * Adds to a Grid a panel that slides in from the right behind a dimming mask, implementing
 * IFlyout. OnAttached builds the mask and box once and adds them to the grid. Show swaps in the
 * content and slides the box in. A click on the mask outside the box slides it back out and clears
 * the content, and OnDetaching removes the mask.
 */
using Selvania.Common;
using Selvania.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Selvania.WPF.Controls.Behaviors
{
    /// <summary>
    /// 在所附加的 Grid 上以右侧滑出的方式显示内容（浮出层），点击遮罩处关闭
    /// </summary>
    public class FlyoutOnGridBehavior : Behavior<Grid>, IFlyout
    {
        /// <summary>
        /// mask is a translucent black layer over the grid; box is the right-aligned white panel
        /// inside it, moved by translate.
        /// </summary>
        private Grid mask;
        private Border box;
        private TranslateTransform translate;

        protected override void OnAttached()
        {
            base.OnAttached();
            this.translate = new TranslateTransform();
            this.box = new Border
            {
                Background = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Right,
                RenderTransform = this.translate
            };
            this.mask = new Grid
            {
                Background = new SolidColorBrush(Color.FromArgb(0x66, 0, 0, 0)),
                Visibility = Visibility.Collapsed
            };
            this.mask.Children.Add(this.box);
            this.mask.MouseLeftButtonDown += this.OnMaskMouseLeftButtonDown;
            // Clicks inside the box are marked handled so they never reach the mask and close the
            // flyout.
            this.box.MouseLeftButtonDown += (sender, e) => e.Handled = true;
            //盖住整个Grid
            Grid.SetRowSpan(this.mask, int.MaxValue);
            // Spanning int.MaxValue rows and columns covers every cell whatever the grid's layout.
            Grid.SetColumnSpan(this.mask, int.MaxValue);
            Panel.SetZIndex(this.mask, Global.ZIndexOfFlyout);
            this.AssociatedObject.Children.Add(this.mask);
        }

        protected override void OnDetaching()
        {
            this.mask.MouseLeftButtonDown -= this.OnMaskMouseLeftButtonDown;
            this.AssociatedObject.Children.Remove(this.mask);
            base.OnDetaching();
        }

        /// <summary>
        /// 显示浮出内容，替换正在显示的内容
        /// </summary>
        public void Show(UIElement element)
        {
            // Before OnAttached or after detaching there is no grid, so the call does nothing.
            if (this.AssociatedObject == null) return;

            this.box.Child = null;
            this.box.Child = element;
            // Width is 40% of the grid with a 360 minimum: a 1200-wide grid gives 480, and an
            // 800-wide one gives 360.
            this.box.Width = Math.Max(this.AssociatedObject.ActualWidth * 0.4, 360);
            this.mask.Visibility = Visibility.Visible;

            // Starting X at the box width places the box just past the right edge, and easing to 0
            // slides it in over 0.2 s.
            var ani = new DoubleAnimation
            {
                From = this.box.Width,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 2 }
            };
            this.translate.BeginAnimation(TranslateTransform.XProperty, ani);
        }

        private void OnMaskMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.Close();
        }

        //滑出后移除内容
        private void Close()
        {
            var ani = new DoubleAnimation
            {
                To = this.box.ActualWidth,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new PowerEase { EasingMode = EasingMode.EaseIn, Power = 2 }
            };
            // Visibility and content are cleared only after the slide-out finishes, so the panel
            // stays visible while it moves.
            ani.Completed += (sender, e) =>
            {
                this.mask.Visibility = Visibility.Collapsed;
                this.box.Child = null;
            };
            this.translate.BeginAnimation(TranslateTransform.XProperty, ani);
        }
    }
}
