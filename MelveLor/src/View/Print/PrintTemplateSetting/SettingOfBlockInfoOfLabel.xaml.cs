/*
 * Edits one label field's properties: the given BlockInfoOfLabel becomes the DataContext that the
 * XAML bindings read and write.
 */
using System.Windows.Controls;
using Selvania.Model;

namespace MelveLor.View.Print.PrintTemplateSetting
{
    /// <summary>
    /// 标签字段属性；修改后失去焦点时模板页刷新预览
    /// </summary>
    public sealed partial class SettingOfBlockInfoOfLabel : UserControl
    {
        public SettingOfBlockInfoOfLabel(BlockInfoOfLabel info)
        {
            InitializeComponent();
            DataContext = info;
        }
    }
}
