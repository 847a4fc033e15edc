/*
 * Shows a short message near the main window that closes itself and does not take focus. Every
 * Show overload ends in Show(string, int). That method drops empty messages, logs them when no WPF
 * application exists, and otherwise runs ShowWindow on the UI dispatcher. ShowWindow builds a
 * borderless, transparent, topmost window, attaches it to the main window if that window is
 * visible, and closes it from a DispatcherTimer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Selvania.Common
{
    /// <summary>
    /// 轻提示：在主窗口中央显示一条消息，到时自动关闭，不抢焦点
    /// </summary>
    public static class PromptHelper
    {
        /// <summary>
        /// 默认显示时长（毫秒）
        /// </summary>
        private const int DefaultMilliseconds = 2000;

        /// <summary>
        /// 显示“操作成功”
        /// </summary>
        public static void Show()
        {
            Show(Msg.Operate_Success, DefaultMilliseconds);
        }

        public static void Show(string msg)
        {
            Show(msg, DefaultMilliseconds);
        }

        /// <summary>
        /// 显示消息 ms 毫秒。可在任意线程调用，消息总在界面线程上显示
        /// </summary>
        public static void Show(string msg, int ms)
        {
            if (string.IsNullOrEmpty(msg))
                return;

            var app = Application.Current;
            if (app == null)
            {
                // No WPF application (e.g. a console host): the message goes to the log only.
                AppLogger.Info(msg);
                return;
            }

            // CheckAccess skips the queued hop when the caller is already on the UI thread.
            // BeginInvoke returns at once, so a background caller never waits for the message.
            if (app.Dispatcher.CheckAccess())
                ShowWindow(msg, ms);
            else
                app.Dispatcher.BeginInvoke(new Action(() => ShowWindow(msg, ms)));
        }

        private static void ShowWindow(string msg, int ms)
        {
            var owner = Application.Current.MainWindow;
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = owner != null && owner.IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                Content = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(0xCC, 0x33, 0x33, 0x33)),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(24, 12, 24, 12),
                    MaxWidth = 480,
                    Child = new TextBlock
                    {
                        Text = msg,
                        Foreground = Brushes.White,
                        FontSize = 16,
                        TextWrapping = TextWrapping.Wrap,
                        TextAlignment = TextAlignment.Center
                    }
                }
            };
            // Owner is set only under the same condition that chose CenterOwner above, so the two
            // settings agree. Otherwise the message is centred on the screen.
            if (owner != null && owner.IsVisible)
                window.Owner = owner;

            // A zero or negative ms falls back to the default. For example, Show(msg, 0) stays up
            // for 2000 ms.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms > 0 ? ms : DefaultMilliseconds) };
            timer.Tick += (sender, e) =>
            {
                // Stopping first prevents a later tick from closing an already closed window
                // again.
                timer.Stop();
                window.Close();
            };
            window.Show();
            timer.Start();
        }
    }
}
