/*
 * Edits a page's properties: the given PageInfo becomes the DataContext that the XAML bindings
 * read and write.
 */
using System.Windows.Controls;
using Selvania.Model;

namespace MelveLor.View.Print.PrintTemplateSetting
{
    /// <summary>
    /// 页面属性；修改后失去焦点时模板页刷新预览
    /// </summary>
    public sealed partial class SettingOfPageInfo : UserControl
    {
        public SettingOfPageInfo(PageInfo info)
        {
            InitializeComponent();
            DataContext = info;
        }
    }
}
