/*
 * Edits a text run's properties: the given InlineInfo becomes the DataContext that the XAML
 * bindings read and write.
 */
using System.Windows.Controls;
using Selvania.Model;

namespace MelveLor.View.Print.PrintTemplateSetting
{
    /// <summary>
    /// 文字属性；修改后失去焦点时模板页刷新预览
    /// </summary>
    public sealed partial class SettingOfInline : UserControl
    {
        public SettingOfInline(InlineInfo info)
        {
            InitializeComponent();
            DataContext = info;
        }
    }
}
