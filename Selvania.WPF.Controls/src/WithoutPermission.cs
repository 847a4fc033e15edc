/*
 * Stands in for a page the user lacks permission for, showing only a centred, 24-point "no
 * permission" message.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selvania.WPF.Controls
{
    /// <summary>
    /// 没有权限时代替功能页面显示
    /// </summary>
    public class WithoutPermission : UserControl
    {
        public WithoutPermission()
        {
            // The constructor sets the text block as the whole content, so the control has no
            // other child.
            this.Content = new TextBlock
            {
                Text = "没有权限",
                FontSize = 24,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }
}
