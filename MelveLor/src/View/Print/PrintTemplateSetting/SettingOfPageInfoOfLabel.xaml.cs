/*
 * Edits a label page's properties: the given PageInfoOfLabel becomes the DataContext that the XAML
 * bindings read and write.
 */
using System.Windows.Controls;
using Selvania.Model;

namespace MelveLor.View.Print.PrintTemplateSetting
{
    /// <summary>
    /// 标签页属性；修改后失去焦点时模板页刷新预览
    /// </summary>
    public sealed partial class SettingOfPageInfoOfLabel : UserControl
    {
        public SettingOfPageInfoOfLabel(PageInfoOfLabel info)
        {
            InitializeComponent();
            DataContext = info;
        }
    }
}
