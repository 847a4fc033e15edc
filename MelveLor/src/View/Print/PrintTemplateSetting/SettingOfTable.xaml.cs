/*
 * Edits a table's properties: the given BlockInfo becomes the DataContext that the XAML bindings
 * read and write.
 */
using System.Windows.Controls;
using Selvania.Model;

namespace MelveLor.View.Print.PrintTemplateSetting
{
    /// <summary>
    /// 表格属性；修改后失去焦点时模板页刷新预览
    /// </summary>
    public sealed partial class SettingOfTable : UserControl
    {
        public SettingOfTable(BlockInfo info)
        {
            InitializeComponent();
            DataContext = info;
        }
    }
}
