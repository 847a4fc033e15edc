using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selvania.Catering.ViewModels.Counter;
using Selvania.Common;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Catering.Views.Counter
{
    /// <summary>
    /// TableManager.xaml 的交互逻辑
    /// 桌台管理（正餐）
    /// </summary>
    public sealed partial class TableManager : UserControl, ITableManager
    {
        private TableManagerController controller;

        public TableManager()
        {
            this.InitializeComponent();
            controller = new TableManagerController();
            controller.Attach(this);
            controller.FilterCallback = Filter;
            this.Loaded += (sender, e) => Reload();
        }

        /// <summary>
        /// 重新加载桌台
        /// </summary>
        public void Reload()
        {
            var result = Global.IsOffline ? CateringService.GetRegionAndTableOffline() : CateringService.GetRegionAndTable(Global.Setting.Token);
            if (!result.IsSucc)
            {
                PromptHelper.Show(result.Msg, 1000);
                return;
            }
            var tables = result.Data.Item2;
            controller.Regions = result.Data.Item1;
            controller.CountOfAll = tables.Count;
            controller.CountOfFree = tables.Count(q => q.Status == 0);
            controller.CountOfUsing = tables.Count(q => q.Status != 0);
            controller.CountOfReceive = tables.Count(q => q.CountOfWaitingOrder > 0);
            controller.CountOfClearTable = tables.Count(q => q.Status == 4);
            controller.AllTables = tables;
            Filter();
        }

        private void Status_Checked(object sender, RoutedEventArgs e)
        {
            controller.Status = int.Parse((string)((FrameworkElement)sender).Tag);
        }

        /// <summary>
        /// 按区域、状态、搜索过滤桌台
        /// </summary>
        private void Filter()
        {
            panel_tables.Children.Clear();
            var tables = controller.AllTables.Where(q => (controller.RegionId <= 0 || q.RegionId == controller.RegionId)
                && (controller.Status == -1 || (controller.Status == 2 ? q.Status != 0 : controller.Status == 3 ? q.CountOfWaitingOrder > 0 : q.Status == controller.Status))
                && (string.IsNullOrEmpty(controller.Search) || (q.Name != null && q.Name.Contains(controller.Search))));
            foreach (var table in tables)
            {
                var item = new TableItem(table);
                item.Click += (sender, e) => OpenTable(((TableItem)sender).Table);
                panel_tables.Children.Add(item);
            }
        }

        /// <summary>
        /// 打开桌台点餐：空台新建订单，使用中的桌台取回挂单
        /// </summary>
        private void OpenTable(CateringTable table)
        {
            if (table.Status == 0 || table.WithoutListId == 0)
            {
                table.Order = new SettleOfOrder
                {
                    UserId = Global.Setting.User.UserId,
                    Creator = Global.Setting.Salesclerk.Name ?? Global.Setting.User.CodeName,
                    ShopName = Global.Setting.User.Shop.Name,
                    TableId = table.OnlineId,
                    TableName = table.Name,
                };
            }
            else
            {
                var result = Global.IsOffline ? OrderService.GetGuandanmModelByTableIdOffline(table) : OrderService.GetGuandanmModelByTableId(Global.Setting.Token, table.OnlineId, table.WithoutListId);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg, 1000);
                    return;
                }
                table.Order = result.Data;
            }
            var counter = Global.Ioc<ICounter>() as CounterPage;
            if (counter != null) counter.LoadTable(table);
        }
    }
}
