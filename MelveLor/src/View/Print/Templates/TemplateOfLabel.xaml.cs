/*
 * Previews a label page: the page is the DataContext, and the block list shows only the page's
 * non-null fields that are not hidden. A null page leaves the list unset.
 */
using System.Linq;
using System.Windows.Controls;
using Selvania.Model;

namespace MelveLor.View.Print.Templates
{
    /// <summary>
    /// 标签预览：每个字段一行，点中字段时其DataContext为该字段，点空白处为整页
    /// </summary>
    public sealed partial class TemplateOfLabel : UserControl
    {
        public TemplateOfLabel(PageInfoOfLabel pageInfo)
        {
            InitializeComponent();
            DataContext = pageInfo;
            if (pageInfo != null)
                blocks.ItemsSource = pageInfo.Blocks.Values.Where(q => q != null && !q.IsHide).ToList();
        }
    }
}
