/*
 * Edits a paragraph's properties: the given BlockInfo becomes the DataContext that the XAML
 * bindings read and write.
 */
using System.Windows.Controls;
using Selvania.Model;

namespace MelveLor.View.Print.PrintTemplateSetting
{
    /// <summary>
    /// 段落属性；修改后失去焦点时模板页刷新预览
    /// </summary>
    public sealed partial class SettingOfParagraph : UserControl
    {
        public SettingOfParagraph(BlockInfo info)
        {
            InitializeComponent();
            DataContext = info;
        }
    }
}
