/*
 * Loads regions and tables, offline or online, shows the count for each status, and builds one
 * button per table that passes the filter. Clicking a free table asks for the number of diners and
 * opens it through the catering service. A table without waiting orders gets a new empty order,
 * and any other table fetches its held order. Every path ends by loading the table into the
 * counter page.
 */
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
            // The controller calls Filter through this callback to rebuild the buttons.
            controller.FilterCallback = Filter;
            // Tables are fetched on every Loaded event rather than in the constructor.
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
            // 状态：0 空闲，1 已开台待清，2 使用中（有挂单）；待接单为有挂单的桌台
            var tables = result.Data.Item2;
            controller.Regions = result.Data.Item1;
            controller.CountOfAll = tables.Count;
            controller.CountOfFree = tables.Count(q => q.Status == 0);
            controller.CountOfUsing = tables.Count(q => q.Status == 2);
            // Waiting orders are counted apart from status, so one table can add to both a status
            // count and this count.
            controller.CountOfReceive = tables.Count(q => q.CountOfWaitingOrder > 0);
            controller.CountOfClearTable = tables.Count(q => q.Status == 1);
            // AllTables is what Filter reads, so it is set before Filter is called.
            controller.AllTables = tables;
            Filter();
        }

        private void Status_Checked(object sender, RoutedEventArgs e)
        {
            // 初始化时 XAML 里的选中项先触发，控制器尚未创建
            if (controller == null) return;
            // Each status option's Tag holds its status number as a string, such as "-2"; a Tag
            // that is not an integer string makes int.Parse throw.
            controller.Status = int.Parse((string)((FrameworkElement)sender).Tag);
        }

        /// <summary>
        /// 按区域、状态、搜索过滤桌台
        /// </summary>
        private void Filter()
        {
            panel_tables.Children.Clear();
            // RegionId 0 or below keeps every region; status -1 keeps all, -2 keeps tables with
            // waiting orders, and any other value must equal Status; the search is a
            // case-sensitive substring of the name. For example, status -2 with region 3 shows
            // only region 3 tables whose CountOfWaitingOrder is above 0.
            var tables = controller.AllTables.Where(q => (controller.RegionId <= 0 || q.RegionId == controller.RegionId)
                && (controller.Status == -1 || (controller.Status == -2 ? q.CountOfWaitingOrder > 0 : q.Status == controller.Status))
                && (string.IsNullOrEmpty(controller.Search) || (q.Name != null && q.Name.Contains(controller.Search))));
            foreach (var table in tables)
            {
                var item = new TableItem(table);
                // The handler takes the table from the clicked item, not from the loop variable.
                item.Click += (sender, e) => OpenTable(((TableItem)sender).Table);
                panel_tables.Children.Add(item);
            }
        }

        /// <summary>
        /// 打开桌台点餐：空台先输入就餐人数开台，已开台的桌台新建订单，使用中的桌台取回挂单
        /// </summary>
        private void OpenTable(CateringTable table)
        {
            if (table.Status == 0)
            {
                var keypad = Global.Ioc<INumberKeypad>();
                keypad.Number = 1;
                keypad.Title = "就餐人数";
                keypad.Tips = "请输入整数";
                // Accepts only positive whole numbers: 3 passes, while 0 and 2.5 fail with the
                // prompt.
                keypad.Verify = (val) => new ResultInfo<bool> { IsSucc = val > 0 && (int)val == val, Msg = "请输入正整数" };
                keypad.Confirmed = (val) => OpenTableConfirm(table, (int)val);
                keypad.Show();
                return;
            }
            // Only an opened table with no waiting orders starts a new local order; every other
            // case, including status 1 with waiting orders, fetches the held order.
            if (table.Status == 1 && table.CountOfWaitingOrder == 0)
            {
                table.Order = NewOrder(table);
            }
            else
            {
                var result = Global.IsOffline ? OrderService.GetGuandanmModelByTableIdOffline(table) : OrderService.GetGuandanmModelByTableId(Global.Setting.Token, table.OnlineId, table.WithoutListId);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg, 1000);
                    return;
                }
                //挂单上的菜品都已下单（读回的 new_add 不作为新菜，否则加菜时会重复下单）
                foreach (var product in result.Data.Products) product.IsNew = false;
                table.Order = result.Data;
                // The held order's ID is kept on the table and is passed again on the next online
                // fetch.
                table.WithoutListId = result.Data.WithoutListId;
            }
            LoadTable(table);
        }

        /// <summary>
        /// 桌台收银台载入桌台
        /// </summary>
        private static void LoadTable(CateringTable table)
        {
            // If ICounter does not resolve to a CounterPage, nothing is loaded.
            var counter = Global.Ioc<ICounter>() as CounterPage;
            if (counter != null) counter.LoadTable(table);
        }

        /// <summary>
        /// 开台
        /// </summary>
        private void OpenTableConfirm(CateringTable table, int numberOfPeople)
        {
            var argument = new OperateCateringTableModel
            {
                OperateTableId = table.OnlineId,
                OperateType = EnumOperateCateringTable.OpenTable,
                OpenTableNum = numberOfPeople,
            };
            var result = Global.IsOffline ? CateringService.OperateCateringTableByOperateTypeOffline(argument) : CateringService.OperateCateringTableByOperateType(Global.Setting.Token, argument);
            if (!result.IsSucc)
            {
                PromptHelper.Show(result.Msg, 1000);
                return;
            }
            // Local table state changes only after the service has accepted the opening.
            table.OpenTable(numberOfPeople);
            table.Order = NewOrder(table);
            // After opening, a table refresh message goes out over the app socket.
            Global.Ioc<IAppSocket>().SendSocket("common_by_shop_refresh_desk_server");
            LoadTable(table);
        }

        /// <summary>
        /// 桌台的新订单
        /// </summary>
        private static SettleOfOrder NewOrder(CateringTable table)
        {
            // The creator falls back to the user's code name when the salesclerk has no name.
            return new SettleOfOrder
            {
                UserId = Global.Setting.User.UserId,
                Creator = Global.Setting.Salesclerk.Name ?? Global.Setting.User.CodeName,
                ShopName = Global.Setting.User.Shop.Name,
                TableId = table.OnlineId,
                TableName = table.Name,
                NumberOfPeople = table.NumberOfPeople,
            };
        }
    }
}
