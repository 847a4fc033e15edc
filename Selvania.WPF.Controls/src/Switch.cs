/*
 * Draws a toggle as a sliding thumb on a coloured track, followed by an optional caption, built in
 * code rather than through a template. A user toggle goes through OnToggle, which asks
 * OnIsCheckChanging about the target state. If that fails, OnToggle shows a prompt and leaves the
 * state unchanged. Otherwise it sets IsChecked and shows the matching warning text. UpdateDisplay
 * repaints the track colour, thumb side and caption, and runs on construction, on checked and
 * unchecked changes, and when OnText or OffText changes.
 */
using Selvania.Common;
using Selvania.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Selvania.WPF.Controls
{
    /// <summary>
    /// 开关控件：切换前经 <see cref="OnIsCheckChanging"/> 确认，成功后提示开启/关闭
    /// </summary>
    public class Switch : ToggleButton
    {
        /// <summary>
        /// Both caption properties share OnTextChanged, so editing either one repaints immediately.
        /// </summary>
        public static readonly DependencyProperty OnTextProperty =
            DependencyProperty.Register("OnText", typeof(string), typeof(Switch), new PropertyMetadata(null, OnTextChanged));

        public static readonly DependencyProperty OffTextProperty =
            DependencyProperty.Register("OffText", typeof(string), typeof(Switch), new PropertyMetadata(null, OnTextChanged));

        /// <summary>
        /// The warning properties have no change callback. They are read only when a toggle
        /// succeeds.
        /// </summary>
        public static readonly DependencyProperty WarningTextWhenOnProperty =
            DependencyProperty.Register("WarningTextWhenOn", typeof(string), typeof(Switch));

        public static readonly DependencyProperty WarningTextWhenOffProperty =
            DependencyProperty.Register("WarningTextWhenOff", typeof(string), typeof(Switch));

        private readonly Border track;
        private readonly Ellipse thumb;
        private readonly TextBlock text;

        public Switch()
        {
            // The 16-unit thumb plus a 2-unit margin on each side fills the 20-unit track height.
            // Switching its horizontal alignment moves it to the other end of the 40-unit track.
            this.thumb = new Ellipse { Width = 16, Height = 16, Fill = Brushes.White, Margin = new Thickness(2) };
            this.track = new Border
            {
                Width = 40,
                Height = 20,
                CornerRadius = new CornerRadius(10),
                VerticalAlignment = VerticalAlignment.Center,
                Child = this.thumb
            };
            this.text = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(this.track);
            panel.Children.Add(this.text);
            this.Content = panel;
            this.UpdateDisplay();
        }

        /// <summary>
        /// 开启时显示的文字
        /// </summary>
        public string OnText
        {
            get { return (string)GetValue(OnTextProperty); }
            set { SetValue(OnTextProperty, value); }
        }

        /// <summary>
        /// 关闭时显示的文字
        /// </summary>
        public string OffText
        {
            get { return (string)GetValue(OffTextProperty); }
            set { SetValue(OffTextProperty, value); }
        }

        /// <summary>
        /// 切换为开启后的提示
        /// </summary>
        public string WarningTextWhenOn
        {
            get { return (string)GetValue(WarningTextWhenOnProperty); }
            set { SetValue(WarningTextWhenOnProperty, value); }
        }

        /// <summary>
        /// 切换为关闭后的提示
        /// </summary>
        public string WarningTextWhenOff
        {
            get { return (string)GetValue(WarningTextWhenOffProperty); }
            set { SetValue(WarningTextWhenOffProperty, value); }
        }

        /// <summary>
        /// 用户切换前调用，参数为切换后的状态；返回失败时不切换
        /// </summary>
        public Func<bool, ResultInfo<bool>> OnIsCheckChanging { get; set; }

        protected override void OnToggle()
        {
            // Any state other than true, including null, counts as off, so a toggle from null goes
            // to on.
            bool flag = this.IsChecked != true;
            if (this.OnIsCheckChanging != null)
            {
                // The callback receives the state the switch is about to take, before anything
                // changes.
                ResultInfo<bool> result = this.OnIsCheckChanging(flag);
                // A null result also counts as failure, and the message falls back to "设置失败！" when
                // there is no result or its Msg is empty.
                if (result == null || !result.IsSucc)
                {
                    PromptHelper.Show(string.IsNullOrEmpty(result?.Msg) ? "设置失败！" : result.Msg, 1000);
                    return;
                }
            }
            // The base toggle is not called, so the state changes only here. Setting IsChecked
            // raises OnChecked or OnUnchecked, which repaint the control.
            this.IsChecked = flag;

            // The warning is shown only after a successful switch, and only when its text for the
            // new state is non-empty.
            string warning = flag ? this.WarningTextWhenOn : this.WarningTextWhenOff;
            if (!string.IsNullOrEmpty(warning)) PromptHelper.Show(warning, 1000);
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            this.UpdateDisplay();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            this.UpdateDisplay();
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Switch)d).UpdateDisplay();
        }

        //按状态刷新滑块与文字
        private void UpdateDisplay()
        {
            // Null counts as off, so an indeterminate state is drawn like unchecked.
            bool on = this.IsChecked == true;
            this.track.Background = on ? Brushes.LimeGreen : Brushes.LightGray;
            this.thumb.HorizontalAlignment = on ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            this.text.Text = on ? this.OnText : this.OffText;
            // An empty caption is collapsed so its left margin leaves no gap beside the track.
            this.text.Visibility = string.IsNullOrEmpty(this.text.Text) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
