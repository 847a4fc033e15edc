using System.Windows.Input;

namespace Selvania.WPF.Controls
{
    /// <summary>
    /// 屏幕键盘发出的命令，由主窗体处理
    /// </summary>
    public static class KeyboardCommands
    {
        /// <summary>
        /// 发送虚拟键码，参数为键码字符串
        /// </summary>
        public static readonly RoutedCommand Keys = new RoutedCommand("Keys", typeof(KeyboardCommands));

        /// <summary>
        /// 发送Unicode字符，参数为要输入的字符串
        /// </summary>
        public static readonly RoutedCommand UnicodeKey = new RoutedCommand("UnicodeKey", typeof(KeyboardCommands));
    }
}
