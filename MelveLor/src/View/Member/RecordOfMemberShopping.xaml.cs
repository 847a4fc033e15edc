/*
 * Loads a member's sales orders into the controller's RecordsOfShopping collection as OrderDisplay
 * items. Each item pairs a converted SettleOfOrder with print data built by GetPrintData. OnLoaded
 * takes the MemberInfoController from DataContext and starts the first refresh through dr, which
 * the constructor gave both loaders. Refresh requests page 1 and replaces the collection; load
 * more requests the page in nextPageIndex and appends. Orders with a null or empty prlist are
 * skipped, so the end flag comes from the server's RowCount rather than from rows received.
 * nextPageIndex advances only inside the queued success callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Model;
using MelveLor.ViewModel.Member;

namespace MelveLor.View.Member
{
    /// <summary>
    /// 会员信息界面 <see cref="RecordOfMemberShopping"/>
    /// </summary>
    public partial class RecordOfMemberShopping
    {
        /// <summary>
        /// 默认页大小
        /// </summary>
        public int PageSize { get; } = 100;

        // 可 绑定界面UI属性
        MemberInfoController Controller = null;
        public RecordOfMemberShopping()
        {
            InitializeComponent();
            dr.Refresh = this.BeginRefresh;
            dr.LoadMore = this.BeginLoadMore;
            this.Loaded += OnLoaded;
        }

        #region 加载
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoaded;
            Controller = this.DataContext as MemberInfoController;

            dr.BeginRefresh();
        }

        #region 逻辑
        /// <summary>
        /// 刷新
        /// </summary>
        private Tuple<bool, ResultInfo<Tuple<int, bool>>> BeginRefresh(CancellationToken token)
        {
            var resultInfo = new ResultInfo<Tuple<int, bool>>();
            var fail = new Tuple<bool, ResultInfo<Tuple<int, bool>>>(false, resultInfo);
            // This return is outside the try, so no callback is queued and no message is shown
            // without a member.
            if (Controller.Member == null)
                return fail;
            // Load Datas
            var list = new List<OrderDisplay>();
            try
            {
                // OnlineId is sent as a string; refresh always asks for page 1 with PageSize 100.
                var orderListResult =
                    IntelligentService.GetIntelligentSalesList(Global.Setting.Token, memberId: Controller.Member.OnlineId.ToString(), page: 1, pagesize: PageSize);
                if (!orderListResult.IsSucc)
                {
                    resultInfo.Msg = orderListResult.Msg;
                    return fail;
                }
                foreach (var f in orderListResult.Data.OrderList)
                {
                    // Null orders and orders with a null or empty prlist are skipped, so
                    // list.Count can fall below the number of orders the server returned.
                    if (f == null || f.prlist == null || f.prlist.Count == 0) continue;
                    // The order is converted first because GetPrintData builds its print data from
                    // the SettleOfOrder.
                    var o = f.ToSettleOfOrder();
                    var tmp = GetPrintData(o);
                    list.Add(new OrderDisplay { Order = o, PrinterTemplateData = tmp });
                }
                // The end flag is true when the first page already covers Data.RowCount.
                resultInfo.Data = new Tuple<int, bool>(
                    list.Count,
                    PageSize >= orderListResult.Data.RowCount
                    );
                resultInfo.IsSucc = true;
                return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(token.IsCancellationRequested,
                    resultInfo);
            }
            finally
            {
                DispatcherHelper.BeginInvoke((a, b) =>
                {
                    if (token.IsCancellationRequested)
                        return;
                    if (!a.IsSucc)
                    {
                        PromptHelper.Show(a.Msg);
                    }
                    else
                    {
                        // Refresh replaces the collection and sets nextPageIndex to 2, since page
                        // 1 has just been applied; neither happens on failure or cancellation.
                        this.Controller.RecordsOfShopping = new ObservableCollection<OrderDisplay>(b);
                        this.nextPageIndex = 2;
                    }
                }, resultInfo, list);
            }
        }

        /// <summary>
        /// 加载更多
        /// </summary>
        private Tuple<bool, ResultInfo<Tuple<int, bool>>> BeginLoadMore(CancellationToken token)
        {
            var resultInfo = new ResultInfo<Tuple<int, bool>>();
            var fail = new Tuple<bool, ResultInfo<Tuple<int, bool>>>(false, resultInfo);
            if (Controller.Member == null)
                return fail;
            // Load Datas
            var list = new List<OrderDisplay>();
            try
            {
                // Requests the page held in nextPageIndex, which only the success callbacks
                // change.
                var orderListResult =
                    IntelligentService.GetIntelligentSalesList(Global.Setting.Token, memberId: Controller.Member.OnlineId.ToString(), page: this.PageIndexOfNext, pagesize: PageSize);
                if (!orderListResult.IsSucc)
                {
                    resultInfo.Msg = orderListResult.Msg;
                    return fail;
                }
                foreach (var f in orderListResult.Data.OrderList)
                {
                    if (f == null || f.prlist == null || f.prlist.Count == 0) continue;
                    var o = f.ToSettleOfOrder(); var tmp = GetPrintData(o);
                    list.Add(new OrderDisplay { Order = o, PrinterTemplateData = tmp });
                }
                // The end flag compares the rows covered through this page with RowCount. With
                // RowCount 250, page 2 gives 200 >= 250, which is false, and page 3 gives 300 >=
                // 250, which is true.
                resultInfo.Data = new Tuple<int, bool>(
                    list.Count,
                    this.PageIndexOfNext * PageSize >= orderListResult.Data.RowCount
                    );
                resultInfo.IsSucc = true;
                return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(token.IsCancellationRequested,
                    resultInfo);
            }
            finally
            {
                DispatcherHelper.BeginInvoke((a, b) =>
                {
                    if (token.IsCancellationRequested)
                        return;
                    if (!a.IsSucc)
                    {
                        PromptHelper.Show(a.Msg);
                    }
                    else
                    {
                        foreach (var o in b)
                        {
                            this.Controller.RecordsOfShopping.Add(o);
                        }
                        // The index advances only after the rows are appended, so a failed or
                        // cancelled request leaves it unchanged and the next load more asks for
                        // the same page.
                        this.nextPageIndex++;
                    }
                }, resultInfo, list);
            }
        }
        /// <summary>
        /// 下一页索引
        /// </summary>
        public int PageIndexOfNext
        {
            get
            {
                // Counts fetched pages, so skipped orders do not affect the next index.
                return this.nextPageIndex;
            }
        }

        /// <summary>
        /// Starts at 1 before any refresh; a successful refresh sets it to 2.
        /// </summary>
        private int nextPageIndex = 1;
        #endregion
        #endregion

        /// <summary>
        /// 根据 <see cref="SettleOfOrder"/> 获取数据
        /// </summary>
        PrinterTemplateData GetPrintData(SettleOfOrder order)
        {
            // Builds print data for the shop in Global.Setting.User, passing null as the second
            // argument.
            var p = order.ToPrinterTemplateDataFromOrderList(Global.Setting.User.Shop, null);
            // The title is overwritten with the same fixed text for every record.
            p.Title = "结账单（补）";
            return p;
        }
    }
}
