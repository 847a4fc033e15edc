/*
 * Lays out the user's take-out orders as equal-width OrderOfAppItem cards in the WrapPanel exposed
 * by dr.Display. They are fetched page by page from OrderService for the Status and Type
 * properties. Loading and resizing both go through CalculatePageSize, which derives the card width
 * from the panel width and then starts a first refresh or trims cards and reloads from pageIndex.
 * BeginRefresh and BeginLoadMore call the service and report to dr the page count and whether the
 * total is reached. They then post a UI step that updates allList, reuses or creates cards through
 * RenderItem, and recomputes pageIndex.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Model;
using MelveLor.ViewModel.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelveLor.View.Order
{
    ///<summary>
    ///OrderOfAppPanel.xaml 的交互逻辑
    ///</summary>
    public sealed partial class OrderOfAppPanel : UserControl
    {
        /// <summary>
        /// Holds one OrderOfAppItem per entry of allList at the same index; cards beyond allList
        /// stay in it but are collapsed by RenderItem.
        /// </summary>
        private WrapPanel panel;

        private int pageSize = 100;
        /// <summary>
        /// One-based page to request next; GetPageIndex resets it after every successful load.
        /// </summary>
        private int pageIndex = 1;

        /// <summary>
        /// All orders loaded so far, in display order; allList[i] is shown by panel.Children[i].
        /// </summary>
        private List<OrderListExtendModel> allList = new List<OrderListExtendModel>();

        private string guid;//唯一标识
        /// <summary>
        /// Set by CalculatePageSize, given to each new card and reapplied to existing cards by
        /// SetItemWidth.
        /// </summary>
        private double item_width;//子项宽度

        ///<summary>
        ///
        ///获取或设置查询的外卖订单状态类型
        ///
        ///</summary>
        public int Status { get; set; }

        ///<summary>
        ///
        ///获取或设置查询的外卖订单类型
        ///
        ///</summary>
        public int Type { get; set; }

        public OrderOfAppPanel()
        {
            InitializeComponent();

            guid = Guid.NewGuid().ToString();

            panel = dr.Display as WrapPanel;

            // Load and resize share one path; the first pass finds the panel empty and so starts
            // the initial refresh.
            this.Loaded += OnLoaded;
            this.SizeChanged += OnSizeChanged;

            // dr calls these with a CancellationToken and uses the returned count and end flag.
            dr.Refresh = BeginRefresh;
            dr.LoadMore = BeginLoadMore;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CalculatePageSize();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculatePageSize();
        }

        ///<summary>
        ///
        ///计算页数
        ///
        ///</summary>
        private void CalculatePageSize()
        {
            DispatcherHelper.RunInBackground(new DelegateInfo
            {
                Name = guid,
                Task = new Action(() =>
                {
                    double container_width = panel.ActualWidth;

                    int w = 268;

                    // Columns are how many 268-wide cards plus 4 spacing fit, at least 1. Width
                    // 1000 gives 1000/272 = 3.67, so 3 columns and item_width 1000/3 - 4 = 329.3.
                    // Width 200 gives 0, raised to 1, so item_width is 196.
                    int cwt = Math.Max((int)(container_width / (w + 4)), 1);

                    item_width = container_width / cwt - 4;

                    // Once dr reports the end, only widths are reapplied and nothing is fetched.
                    if (!dr.IsEnd)
                    {
                        // No cards means nothing has been rendered yet, so a full refresh from
                        // page 1 runs.
                        if (panel.Children.Count == 0)
                            dr.BeginRefresh();
                        else
                        {
                            SetItemWidth();

                            // Keeps the cards of pages before pageIndex, removes the rest and then
                            // reloads pageIndex. With pageIndex 3 and pageSize 100, cards from
                            // index 200 on are removed; with pageIndex 1, only the first card is
                            // kept.
                            int i = pageIndex == 1 ? 1 : (pageIndex - 1) * pageSize;

                            panel.Children.RemoveRange(i, panel.Children.Count - i);

                            dr.BeginLoadMore();
                        }
                    }
                    else SetItemWidth();
                })
            }, true);
        }

        ///<summary>
        ///
        ///重置item宽度
        ///
        ///</summary>
        private void SetItemWidth()
        {
            // The foreach casts every child to OrderOfAppItem, so the panel must hold only these
            // cards.
            foreach (OrderOfAppItem item in panel.Children)
            {
                item.Width = item_width;
            }
        }

        #region DragAndRefresh下拉上拉-加载数据

        ///<summary>
        ///
        ///获取外卖订单列表
        ///
        ///</summary>
        private Tuple<bool, ResultInfo<Tuple<int, bool>>> BeginRefresh(CancellationToken token)
        {
            ResultInfo<Tuple<int, bool>> result = new ResultInfo<Tuple<int, bool>>();

            // Always asks for page 1; Item1 of the data is the page's orders and Item2 the total
            // count.
            ResultInfo<Tuple<List<OrderListExtendModel>, int>> data = Selvania.DAL.OrderService.GetTakeOutFoodOrderPageListByUserId(
                Global.Setting.Token, Status, Type,
                1, pageSize);

            // A refresh is complete when one page covers the total, e.g. total 80 with pageSize
            // 100.
            if (!data.IsSucc)
                result.Msg = data.Msg;
            else
            {
                //data item1:当前加载数 item2:是否加载完成
                result.Data = new Tuple<int, bool>(data.Data.Item1.Count, (pageSize >= data.Data.Item2));
                result.IsSucc = true;
            }

            // The cards are changed only in this dispatcher step; if the token has been cancelled,
            // it does nothing.
            DispatcherHelper.BeginInvoke((ResultInfo<Tuple<List<OrderListExtendModel>, int>> resultinfo) =>
            {
                if (token.IsCancellationRequested)
                    return;

                if (!resultinfo.IsSucc)
                {
                    PromptHelper.Show(resultinfo.Msg);
                }
                else
                {
                    // Replaces the loaded set with page 1 and re-renders from index 0, so existing
                    // cards are updated instead of recreated.
                    allList = resultinfo.Data.Item1;

                    RenderItem(0);

                    GetPageIndex();
                }

            }, data, priority: DispatcherPriority.Normal);

            return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(token.IsCancellationRequested, result);
        }

        ///<summary>
        ///
        ///加载更多外卖订单
        ///
        ///</summary>
        private Tuple<bool, ResultInfo<Tuple<int, bool>>> BeginLoadMore(CancellationToken token)
        {
            ResultInfo<Tuple<int, bool>> result = new ResultInfo<Tuple<int, bool>>();

            // Requests the page GetPageIndex computed after the last load.
            ResultInfo<Tuple<List<OrderListExtendModel>, int>> data = Selvania.DAL.OrderService.GetTakeOutFoodOrderPageListByUserId(
                Global.Setting.Token, Status, Type,
                pageIndex, pageSize);

            // Complete once the pages so far cover the total: pageIndex 2 with total 180 gives 200
            // >= 180.
            if (!data.IsSucc)
                result.Msg = data.Msg;
            else
            {
                //data item1:当前加载数 item2:是否加载完成
                result.Data = new Tuple<int, bool>(data.Data.Item1.Count, (pageIndex * pageSize >= data.Data.Item2));
                result.IsSucc = true;
            }

            DispatcherHelper.BeginInvoke((ResultInfo<Tuple<List<OrderListExtendModel>, int>> resultinfo) =>
            {
                if (token.IsCancellationRequested)
                    return;

                if (!resultinfo.IsSucc)
                {
                    PromptHelper.Show(resultinfo.Msg);
                }
                else
                {
                    // Only the newly appended range, from the old count onward, is passed to
                    // RenderItem.
                    int start = this.allList.Count;

                    this.allList.AddRange(resultinfo.Data.Item1);

                    RenderItem(start);

                    GetPageIndex();
                }

            }, data, priority: DispatcherPriority.Normal);

            return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(token.IsCancellationRequested, result);
        }
        #endregion

        ///<summary>
        ///
        ///计算页码
        ///
        ///</summary>
        private void GetPageIndex()
        {
            // This is the page that holds the next unloaded order: 100 loaded gives ceil(101/100)
            // = 2, 99 gives 1, and 200 gives 3.
            pageIndex = (int)Math.Ceiling((double)(allList.Count + 1) / pageSize);
        }

        ///<summary>
        ///
        ///渲染OrderOfAppItem
        ///
        ///</summary>
        private void RenderItem(int i)
        {
            // Cards from i up to the smaller of the two counts are reused: each gets its order
            // through Update and is made visible again.
            for (int end = Math.Min(this.allList.Count, panel.Children.Count); i < end; i++)
            {
                OrderOfAppItem item = panel.Children[i] as OrderOfAppItem;

                item.Update(allList[i]);

                item.Visibility = Visibility.Visible;
            }

            // With 150 orders and 100 cards, cards 0-99 are updated and 100-149 created. With 30
            // orders and 100 cards, 0-29 are updated and 30-99 collapsed rather than removed, so
            // later loads can reuse them.
            if (this.allList.Count > panel.Children.Count)
            {
                for (; i < this.allList.Count; i++)
                {
                    panel.Children.Add(new OrderOfAppItem(allList[i]) { Width = item_width });
                }
            }
            else if (this.allList.Count < panel.Children.Count)
            {
                for (; i < panel.Children.Count; i++)
                {
                    panel.Children[i].Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
