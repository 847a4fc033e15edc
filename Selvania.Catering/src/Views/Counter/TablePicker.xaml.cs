/*
 * Overlay for picking a target table. Callers set UsingState, ExcludeIds and Picked, then call
 * Show, which loads regions and tables, filters them and adds itself as a main-window layer.
 * Filtering keeps tables of the wanted usage state, not excluded, in the chosen region and
 * matching the search. Clicking a table closes the overlay and passes that table to Picked.
 */
using System;
using System.Collections.Generic;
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
    /// TablePicker.xaml 的交互逻辑
    /// 桌台选择（复制菜单、并台、换台）
    /// </summary>
    public sealed partial class TablePicker : UserControl
    {
        private TablePickerController controller;

        public TablePicker()
        {
            this.InitializeComponent();
            controller = new TablePickerController();
            controller.Attach(this);
            // The controller closes the overlay and reruns the filter through these callbacks.
            controller.CloseCallback = Close;
            controller.FilterCallback = Filter;
        }

        /// <summary>
        /// 可选桌台的使用状态：0 空闲，2 使用中
        /// </summary>
        public int UsingState { get; set; }

        /// <summary>
        /// 不可选的桌台
        /// </summary>
        public List<long> ExcludeIds { get; set; } = new List<long>();

        /// <summary>
        /// 选中桌台
        /// </summary>
        public Action<CateringTable> Picked { get; set; }

        public void Show()
        {
            var result = Global.IsOffline ? CateringService.GetRegionAndTableOffline() : CateringService.GetRegionAndTable(Global.Setting.Token);
            // When loading fails, only the prompt shows and the overlay is not added.
            if (!result.IsSucc)
            {
                PromptHelper.Show(result.Msg, 1000);
                return;
            }
            controller.Regions = result.Data.Item1;
            controller.AllTables = result.Data.Item2;
            Filter();
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }

        /// <summary>
        /// 按区域、状态、搜索过滤桌台
        /// </summary>
        private void Filter()
        {
            panel_tables.Children.Clear();
            // UsingState 0 keeps only free tables, while any other value keeps every table that is
            // not free, so status 1 and 2 both pass; a null ExcludeIds excludes nothing.
            var tables = controller.AllTables.Where(q => (UsingState == 0 ? q.Status == 0 : q.Status != 0)
                && (ExcludeIds == null || !ExcludeIds.Contains(q.OnlineId))
                && (controller.RegionId <= 0 || q.RegionId == controller.RegionId)
                && (string.IsNullOrEmpty(controller.Search) || (q.Name != null && q.Name.Contains(controller.Search))));
            foreach (var table in tables)
            {
                var item = new TableItem(table);
                item.Click += (sender, e) =>
                {
                    // The overlay closes before Picked runs, so it is already gone when the
                    // callback gets the table.
                    Close();
                    Picked?.Invoke(((TableItem)sender).Table);
                };
                panel_tables.Children.Add(item);
            }
        }
    }
}
