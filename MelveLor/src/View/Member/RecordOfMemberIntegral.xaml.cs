/*
 * Loads a member's savings records into the controller's RecordsOfIntegral collection, for a list
 * that supports refresh and load more. The constructor hands BeginRefresh and BeginLoadMore to dr.
 * OnLoaded takes the MemberInfoController from DataContext before the first refresh, so the
 * loaders depend on Loaded having run. Each loader requests pages of PageSize rows until it gets a
 * short page or reaches PageSize times PerPageCount rows, then returns the row count with an end
 * flag. In finally it queues a callback through DispatcherHelper that shows the error or writes
 * the rows. PageIndexOfNext derives the next page from the rows already held.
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
using Selvania.DAL;
using Selvania.Model;
using MelveLor.ViewModel.Member;

namespace MelveLor.View.Member
{
    /// <summary>
    /// 会员信息界面 <see cref="RecordOfMemberIntegral"/>
    /// </summary>
    public partial class RecordOfMemberIntegral
    {
        /// <summary>
        /// 默认页大小
        /// </summary>
        public int PageSize { get; } = 5;
        /// <summary>
        /// 每一页需要加载的数量
        /// </summary>
        public int PerPageCount { get; set; } = 5;
        // 可 绑定界面UI属性
        MemberInfoController Controller = null;


        public RecordOfMemberIntegral()
        {
            InitializeComponent();
            // Only the delegates are stored here; they read Controller, which stays null until
            // OnLoaded runs.
            dr.Refresh = this.BeginRefresh;
            dr.LoadMore = this.BeginLoadMore;
            this.Loaded += OnLoaded;
        }

        #region 加载
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree; unsubscribing
            // keeps the automatic refresh to a single run.
            this.Loaded -= OnLoaded;
            // DataContext must already be a MemberInfoController at this point; otherwise the as
            // cast leaves Controller null.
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
            // fail shares resultInfo, so a Msg set later in the loop reaches both the caller and
            // the finally callback.
            var fail = new Tuple<bool, ResultInfo<Tuple<int, bool>>>(false, resultInfo);
            // This return comes before the try, so no callback is queued and no message is shown
            // when there is no member.
            if (Controller.Member == null)
                return fail;
            // Load Datas
            var list = new List<intellitop_up>();
            try
            {
                var hasMore = false;
                // Refresh always restarts at page 1 and stops at 25 rows (5 × 5), which is at most
                // five full pages.
                var pageIndex = 1;
                do
                {
                    var orderListResult =
                        MemberService.GetSavingsList(Global.Setting.Token, Controller.Member.OnlineId, Controller.Member.UserId, pageIndex);
                    // After a cancelled request the callback in finally sees the token and leaves
                    // the collection untouched.
                    if (token.IsCancellationRequested)
                        return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(true, null);
                    if (!orderListResult.IsSucc)
                    {
                        resultInfo.Msg = orderListResult.Msg;
                        return fail;
                    }
                    pageIndex++;
                    // Only a full page of 5 keeps the loop going: pages of 5, 5 and 3 end it with
                    // 13 rows and hasMore false.
                    hasMore = orderListResult.Data.Count == PageSize;
                    list.AddRange(orderListResult.Data);
                } while (hasMore&&list.Count < PageSize * PerPageCount);// 加载时只加载预定数量的数据

                // The second item is true when the last page was short, meaning no more rows are
                // expected.
                resultInfo.Data = new Tuple<int, bool>(
                    list.Count,
                    !hasMore
                    );
                resultInfo.IsSucc = true;
                // The first item repeats the token state, so a cancellation after the last request
                // is still reported.
                return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(token.IsCancellationRequested,
                    resultInfo);
            }
            finally
            {
                DispatcherHelper.BeginInvoke((a, b) =>
                {
                    if (token.IsCancellationRequested)
                        return;
                    // On failure the rows from earlier pages are dropped and only Msg is shown; on
                    // success the whole collection is replaced.
                    if (!a.IsSucc)
                    {
                        PromptHelper.Show(a.Msg);
                    }
                    else
                        this.Controller.RecordsOfIntegral = new ObservableCollection<intellitop_up>(b);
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
            var list = new List<intellitop_up>();
            try
            {
                var hasMore = false;
                // Continues from the page after the rows already held and collects up to 25 more
                // rows, the same way refresh does.
                var pageIndex = PageIndexOfNext;
                do
                {
                    var orderListResult =
                        MemberService.GetSavingsList(Global.Setting.Token, Controller.Member.OnlineId, Controller.Member.UserId, pageIndex);
                    if (token.IsCancellationRequested)
                        return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(true, null);
                    if (!orderListResult.IsSucc)
                    {
                        resultInfo.Msg = orderListResult.Msg;

                        return fail;
                    }
                    pageIndex++;
                    hasMore = orderListResult.Data.Count == PageSize;
                    list.AddRange(orderListResult.Data);
                } while (hasMore && list.Count < PageSize * PerPageCount);// 加载时只加载预定数量的数据

                resultInfo.Data = new Tuple<int, bool>(
                    list.Count,
                    !hasMore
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
                        foreach (var o in b)
                        {
                            this.Controller.RecordsOfIntegral.Add(o);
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
                // Adding 1 before the ceiling gives the page of the next row. With 25 rows held,
                // 26 / 5 = 5.2 rounds up to page 6; with none held, the result is page 1.
                return (int)Math.Ceiling((this.Controller.RecordsOfIntegral.Count + 1) / (double)this.PageSize);
            }
        }
        #endregion
        #endregion
    }
}
