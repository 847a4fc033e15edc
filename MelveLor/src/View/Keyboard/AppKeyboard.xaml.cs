/*
 * Builds an on-screen keyboard in code: one centred row of character keys for each string in Rows,
 * then a row with Backspace, Space and Enter. Each key is a non-focusable button bound to a shared
 * command with a string parameter. Character keys pass the character itself, and function keys
 * pass a hexadecimal virtual-key code as text.
 */
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.WPF.Controls;
using System.Windows;
using System.Windows.Controls;

namespace MelveLor.View.Keyboard
{
    /// <summary>
    /// AppKeyboard.xaml 的交互逻辑：屏幕键盘。
    /// 字符键发出 KeyboardCommands.UnicodeKey（参数为字符），功能键发出 KeyboardCommands.Keys（参数为虚拟键码），由主窗口模拟输入。
    /// </summary>
    public sealed partial class AppKeyboard : UserControl, IAppKeyboard
    {
        /// <summary>
        /// Rows of character keys.
        /// </summary>
        private static readonly string[] Rows = { "1234567890", "qwertyuiop", "asdfghjkl", "zxcvbnm.@" };

        public AppKeyboard()
        {
            InitializeComponent();
            foreach (var row in Rows)
            {
                // Each row is its own centred horizontal panel, so rows of different lengths, such
                // as 10 keys against 9, stay centred.
                var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
                foreach (var c in row)
                    panel.Children.Add(CreateKey(c.ToString(), KeyboardCommands.UnicodeKey, c.ToString()));
                this.rows.Children.Add(panel);
            }
            var last = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            // Virtual-key codes: 0x08 Backspace, 0x20 Space, 0x0D Enter.
            last.Children.Add(CreateKey("退格", KeyboardCommands.Keys, "0x08", 100));
            last.Children.Add(CreateKey("空格", KeyboardCommands.Keys, "0x20", 300));
            last.Children.Add(CreateKey("确定", KeyboardCommands.Keys, "0x0D", 100));
            this.rows.Children.Add(last);
        }

        /// <summary>
        /// The default width of 56 is for character keys; the bottom-row keys pass their own widths
        /// of 100 and 300.
        /// </summary>
        private static Button CreateKey(string text, System.Windows.Input.ICommand command, string parameter, double width = 56)
        {
            // Keys never take focus, so the input keeps it and receives the simulated key.
            return new Button { Content = text, Width = width, Height = 48, Margin = new Thickness(2), Focusable = false, Command = command, CommandParameter = parameter };
        }

        /// <summary>
        /// 打开键盘（由主窗口在点击输入框时滑出）
        /// </summary>
        public void Open()
        {
            // The main window does the opening itself; this control only asks it to.
            Global.Ioc<IAppMain>().OpenKeyboard();
        }
    }
}
