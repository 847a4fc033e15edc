/*
 * Shows the current user's order notice records within the controller's date range. They are read
 * from the local Database newest first, in batches of up to pageCount. The constructor wires the
 * drag-refresh control dr to BeginRefresh and BeginLoadMore and ties Refresh to the load hook and
 * to controller changes. Refresh queues dr.BeginRefresh in the background. Both loaders query,
 * parse each record's OrdersJson into Orders, and return to dr a cancellation flag plus the batch
 * count and whether the batch was short. Their finally blocks then post the UI step that replaces
 * or extends controller.Records.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Model.Map;
using MelveLor.ViewModel.Order;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelveLor.View.Order
{
    ///<summary>
    ///OrderNoticeRecardPage.xaml 的交互逻辑
    ///</summary>
    public sealed partial class OrderNoticeRecardPage : UserControl, IOrderNoticeRecardModule, IDisposable
    {
        /// <summary>
        /// Holds BeginTime, EndTime and Records; both loaders read the date range from it and write
        /// their results into Records on the dispatcher.
        /// </summary>
        private OrderNoticeRecardPageController controller;
        /// <summary>
        /// A batch that comes back full means older records may remain, so dr is told loading is
        /// not complete: 100 rows gives not finished, 37 rows gives finished.
        /// </summary>
        private int pageCount = 100;//每页加载数量
        /// <summary>
        /// Used as the Name of the DelegateInfo that Refresh hands to
        /// DispatcherHelper.RunInBackground, so background work is tagged per instance.
        /// </summary>
        private string guid = Guid.NewGuid().ToString();//唯一编码

        public OrderNoticeRecardPage()
        {
            InitializeComponent();

            controller = new OrderNoticeRecardPageController();
            controller.Attach(this);

            // dr calls these with a CancellationToken; the first item of the returned tuple is
            // whether that token was cancelled by the time the query ended.
            dr.Refresh = BeginRefresh;
            dr.LoadMore = BeginLoadMore;
            // 日期改变后重新加载
            controller.PropertyChanged += (s, e) => Refresh();

            // The PropertyChanged handler above ignores which property changed, so any controller
            // property change reloads the list; ExecuteWhenLoaded drives the first load.
            this.ExecuteWhenLoaded(Refresh);
        }

        ///<summary>
        ///
        ///接单播报记录列表刷新
        ///
        ///</summary>
        public void Refresh()
        {
            // dr.BeginRefresh is what calls BeginRefresh below, through the delegate set in the
            // constructor.
            DispatcherHelper.RunInBackground(new DelegateInfo { Name = guid, Task = new Action(dr.BeginRefresh) }, true);
        }

        public void Dispose()
        {
            TreeHelper.Remove(this);
        }

        ///<summary>
        ///
        ///获取接单播报记录列表
        ///
        ///</summary>
        private Tuple<bool, ResultInfo<Tuple<int, bool>>> BeginRefresh(CancellationToken token)
        {
            ResultInfo<Tuple<int, bool>> result = new ResultInfo<Tuple<int, bool>>();

            // Starts empty so the finally block can still post it if the query throws; in that
            // case IsSucc stays false and only the message is shown.
            List<OrderNoticeRecord> list = new List<OrderNoticeRecord>();
            try
            {
                using (var database = new Database())
                {
                    // Both bounds are exclusive, so a record created exactly at BeginTime or
                    // EndTime is not listed.
                    DateTime min = controller.BeginTime;
                    DateTime max = controller.EndTime;

                    list = database.Set<OrderNoticeRecord>()
                        .Where(q => q.UserId == Global.Setting.User.UserId
                            && q.CreatedDate > min && q.CreatedDate < max)
                        .OrderByDescending(q => q.CreatedDate).Take(pageCount).ToList();

                    foreach (var item in list)
                    {
                        // Each record's Orders list is filled by parsing its OrdersJson while the
                        // database is still open.
                        item.Orders = JsonConvert.DeserializeObject<List<SettleOfOrder>>(item.OrdersJson);
                    }
                }

                result.IsSucc = true;
                //data item1:当前加载数 item2:是否加载完成
                result.Data = new Tuple<int, bool>(list.Count, list.Count < pageCount);

                // The finally block still runs after this value is built, so the UI update is
                // posted after the result is computed.
                return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(token.IsCancellationRequested, result);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                // This message reaches the user through PromptHelper in the finally block, not
                // here.
                result.Msg = "查询接单记录期间，应用程序发生异常！";
                return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(token.IsCancellationRequested, result);
            }
            finally
            {
                // Posted on every path, success or exception, at Normal priority with result and
                // list passed as arguments.
                DispatcherHelper.BeginInvoke((ResultInfo<Tuple<int, bool>> resultInfo, List<OrderNoticeRecord> data) =>
                {
                    // A cancelled load neither touches Records nor shows a message.
                    if (token.IsCancellationRequested)
                        return;

                    if (!resultInfo.IsSucc)
                    {
                        PromptHelper.Show(resultInfo.Msg);
                    }
                    else
                    {
                        // A refresh replaces the whole list, so Records is cleared before the new
                        // batch is added.
                        controller.Records.Clear();

                        foreach (var item in data)
                        {
                            controller.Records.Add(item);
                        }
                    }
                }, result, list, priority: DispatcherPriority.Normal);
            }
        }

        ///<summary>
        ///
        ///加载更多接单播报记录
        ///
        ///</summary>
        private Tuple<bool, ResultInfo<Tuple<int, bool>>> BeginLoadMore(CancellationToken token)
        {
            ResultInfo<Tuple<int, bool>> result = new ResultInfo<Tuple<int, bool>>();

            List<OrderNoticeRecord> list = new List<OrderNoticeRecord>();
            try
            {
                using (var database = new Database())
                {
                    DateTime min = controller.BeginTime;
                    DateTime max = controller.EndTime;

                    // The upper bound moves to the oldest CreatedDate already shown, so this batch
                    // is strictly older than it. If the oldest shown is 10:00, the next batch
                    // holds records before 10:00 and after BeginTime. With Records empty, this
                    // matches BeginRefresh's query.
                    if (controller.Records.Count > 0)
                        max = controller.Records.Min(q => q.CreatedDate);

                    list = database.Set<OrderNoticeRecord>()
                         .Where(q => q.UserId == Global.Setting.User.UserId
                             && q.CreatedDate > min && q.CreatedDate < max)
                         .OrderByDescending(q => q.CreatedDate).Take(pageCount).ToList();

                    foreach (var item in list)
                    {
                        item.Orders = JsonConvert.DeserializeObject<List<SettleOfOrder>>(item.OrdersJson);
                    }
                }

                result.IsSucc = true;
                //data item1:当前加载数 item2:是否加载完成
                result.Data = new Tuple<int, bool>(list.Count, list.Count < pageCount);

                return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(token.IsCancellationRequested, result);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "查询接单记录期间，应用程序发生异常！";
                return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(token.IsCancellationRequested, result);
            }
            finally
            {
                DispatcherHelper.BeginInvoke((ResultInfo<Tuple<int, bool>> resultInfo, List<OrderNoticeRecord> data) =>
                {
                    if (token.IsCancellationRequested)
                        return;

                    if (!resultInfo.IsSucc)
                    {
                        PromptHelper.Show(resultInfo.Msg);
                    }
                    else
                    {
                        // No clearing here: the batch is older than everything shown, so appending
                        // keeps Records newest first.
                        foreach (var item in data)
                        {
                            controller.Records.Add(item);
                        }
                    }
                }, result, list, priority: DispatcherPriority.Normal);
            }
        }
    }
}
