/*
 * Polls the server every 30 seconds for online orders waiting to be accepted and reports them on
 * the UI thread. Start creates the timer once and reads at once. Each read runs on a worker
 * thread, then Received is dispatched back to the UI thread. Received updates Count and calls
 * ReceivedCallback for every order whose WithoutListId has not been seen before. The known set
 * only grows, so each order is reported at most once per process.
 */
using Selvania.Common;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace MelveLor.Utils
{
    /// <summary>
    /// 线上订单读取：定时查询待接单的线上订单，发现新订单时回调
    /// </summary>
    public sealed class OrderReader : IOrderReader
    {
        /// <summary>
        /// 查询间隔
        /// </summary>
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(30);

        /// <summary>
        /// 待接单状态
        /// </summary>
        private const int StatusOfWaiting = 0;

        /// <summary>
        /// Read and written only in Received, which runs on the dispatcher thread.
        /// </summary>
        private readonly HashSet<long> known = new HashSet<long>();
        private DispatcherTimer timer;
        /// <summary>
        /// Volatile because it is set on the UI thread and cleared on the worker thread.
        /// </summary>
        private volatile bool isReading;

        /// <summary>
        /// 待接单数
        /// </summary>
        public int Count { get; private set; }

        public Action<IOrderReader, SettleOfOrder> ReceivedCallback { get; set; }

        public void Start()
        {
            // Later calls do nothing, so only one timer ever runs.
            if (timer != null) return;
            timer = TimerHelper.SetInterval(BeginRead, Interval);
            BeginRead();
        }

        private void BeginRead()
        {
            // Offline there is nothing to ask; a read still running is not started twice.
            if (Global.IsOffline || string.IsNullOrEmpty(Global.Setting.Token) || isReading) return;
            isReading = true;
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    var result = Read();
                    // A failed query is dropped silently; Count keeps its last value until a read
                    // succeeds.
                    if (result.IsSucc) DispatcherHelper.BeginInvoke(Received, result.Data);
                }
                finally
                {
                    isReading = false;
                }
            });
        }

        /// <summary>
        /// 查询待接单订单（不涉及界面）
        /// </summary>
        public ResultInfo<List<SettleOfOrder>> Read()
        {
            var result = new ResultInfo<List<SettleOfOrder>>();
            // Asks for page 1 with a page size of 100 orders in the waiting status.
            var r = OrderService.GetCateringOnlineOrderPageListByUserId(Global.Setting.Token, StatusOfWaiting, 1, 100);
            if (!r.IsSucc)
            {
                result.Msg = r.Msg;
                return result;
            }
            result.Data = r.Data.Item1;
            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 更新待接单数，每个新订单回调一次；没有新订单而待接单数变化时，以空订单回调一次
        /// </summary>
        public void Received(List<SettleOfOrder> orders)
        {
            // Example: Count was 2, and the new list holds one already-known order. Then changed
            // is true and news is empty, so the callback runs once with null and the UI can
            // refresh the count.
            var changed = Count != orders.Count;
            Count = orders.Count;
            // 待接单的 OrderId 均为 0，以挂单自身的ID区分
            var news = orders.Where(q => !known.Contains(q.WithoutListId)).ToList();
            foreach (var order in news)
            {
                known.Add(order.WithoutListId);
                ReceivedCallback?.Invoke(this, order);
            }
            if (changed && news.Count == 0) ReceivedCallback?.Invoke(this, null);
        }
    }
}
