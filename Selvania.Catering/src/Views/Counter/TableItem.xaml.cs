/*
 * A button for one dining table, backed by its own TableItemController; the table is set on the
 * controller after attaching and read back through Table.
 */
using System.Windows.Controls;
using Selvania.Catering.ViewModels.Counter;
using Selvania.Model;

namespace Selvania.Catering.Views.Counter
{
    /// <summary>
    /// TableItem.xaml 的交互逻辑
    /// 桌台块
    /// </summary>
    public sealed partial class TableItem : Button
    {
        private TableItemController controller;

        public TableItem(CateringTable table)
        {
            this.InitializeComponent();
            controller = new TableItemController();
            controller.Attach(this);
            controller.Table = table;
        }

        /// <summary>
        /// 桌台
        /// </summary>
        public CateringTable Table { get { return controller.Table; } }
    }
}
