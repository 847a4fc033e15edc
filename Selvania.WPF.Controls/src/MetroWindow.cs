using System.Windows;

namespace Selvania.WPF.Controls
{
    /// <summary>
    /// 应用主窗体的基类（AppMain 继承它）
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
