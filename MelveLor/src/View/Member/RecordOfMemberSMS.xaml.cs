/*
 * Loads a member's SMS records into the controller's RecordsOfSMS collection, one page of PageSize
 * rows per call. The constructor hands both loaders to dr. OnLoaded takes the MemberInfoController
 * from DataContext before the first refresh. Refresh fetches page 1 and replaces the collection,
 * while load more fetches PageIndexOfNext and appends. Both report the row count and an end flag,
 * and apply results through a callback queued in finally.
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
    /// 会员信息界面 <see cref="RecordOfMemberSMS"/>
    /// </summary>
    public partial class RecordOfMemberSMS
    {
        /// <summary>
        /// 默认页大小
        /// </summary>
        public int PageSize { get; } = 100;

        // 可 绑定界面UI属性
        MemberInfoController Controller = null;
        public RecordOfMemberSMS()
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
            // Unsubscribing limits the automatic refresh to the first Loaded event.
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
            // This return is outside the try, so no callback is queued when there is no member.
            if (Controller.Member == null)
                return fail;
            // Load Datas
            var list = new List<sms_smslist>();
            try
            {
                // Refresh always asks for page 1 with PageSize 100.
                var orderListResult =
                    SmsService.GetSmsSmsListByMemberId(Global.Setting.Token, Controller.Member.OnlineId, 1, this.PageSize);
                if (!orderListResult.IsSucc)
                {
                    resultInfo.Msg = orderListResult.Msg;
                    return fail;
                }
                // Null Data counts as an empty page, which gives 0 rows and sets the end flag.
                if (orderListResult.Data != null)
                    list.AddRange(orderListResult.Data);
                // Only exactly 100 rows leave more to load: 100 rows gives false, while 37 rows
                // gives true.
                resultInfo.Data = new Tuple<int, bool>(
                    list.Count,
                    !(list.Count == PageSize)
                    );
                resultInfo.IsSucc = true;
                return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(token.IsCancellationRequested,
                    resultInfo);
            }
            finally
            {
                // Runs on every exit from the try, failures included; a cancelled token suppresses
                // both the message and the update.
                DispatcherHelper.BeginInvoke((a, b) =>
                {
                    if (token.IsCancellationRequested)
                        return;
                    if (!a.IsSucc)
                    {
                        PromptHelper.Show(a.Msg);
                    }
                    else
                        this.Controller.RecordsOfSMS = new ObservableCollection<sms_smslist>(b);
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
            var list = new List<sms_smslist>();
            try
            {
                var orderListResult =
                    SmsService.GetSmsSmsListByMemberId(Global.Setting.Token, Controller.Member.OnlineId,this.PageIndexOfNext, this.PageSize);
                if (!orderListResult.IsSucc)
                {
                    resultInfo.Msg = orderListResult.Msg;

                    return fail;
                }
                if (orderListResult.Data != null)
                    list.AddRange(orderListResult.Data);
                resultInfo.Data = new Tuple<int, bool>(
                    list.Count,
                    !(list.Count == PageSize)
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
                            // Appending grows RecordsOfSMS, which moves PageIndexOfNext on to the
                            // following page.
                            this.Controller.RecordsOfSMS.Add(o);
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
                // With 100 rows held, (100 + 1) / 100 = 1.01 rounds up to page 2; with 200 rows
                // held, the result is page 3.
                return (int)Math.Ceiling((this.Controller.RecordsOfSMS.Count + 1) / (double)this.PageSize);
            }
        }
        #endregion
        #endregion
    }
}
