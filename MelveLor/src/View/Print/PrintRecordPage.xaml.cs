/*
 * Lists the current user's print records, newest first, reading them from the database in filtered
 * pages of about 100. BeginRefresh and BeginLoadMore are set as dr's Refresh and LoadMore
 * callbacks. Each walks back in time from controller.EndTime, or from the oldest row already read,
 * towards controller.BeginTime, keeps the rows that pass the status and print-type filters, and
 * posts them to the dispatcher. A refresh clears AllRecords and replaces PrintRecords, while a
 * load-more keeps AllRecords as its cursor and appends, so it goes on from where the last load
 * stopped.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Selvania.Interfaces;
using Selvania.Common;
using Selvania.Model;
using Selvania.Model.Map;
using Message = System.Windows.Forms.MessageBox;
using MelveLor.ViewModel.Print;

namespace MelveLor.View.Print
{
    public sealed partial class PrintRecordPage : UserControl, IPrintRecordModule
    {
        /// <summary>
        /// Shared by both loaders: it holds the filter values, the raw rows read so far
        /// (AllRecords) and the bound list (PrintRecords).
        /// </summary>
        PrintRecordPageController controller;
        /// <summary>
        /// Used twice: as the row limit of each database query, and as the number of filtered rows
        /// a load tries to reach before it stops looping.
        /// </summary>
        int pageCount = 100;
        /// <summary>
        /// Per-instance name given to the background job that Refresh starts.
        /// </summary>
        string guid = Guid.NewGuid().ToString();

        public PrintRecordPage()
        {
            InitializeComponent();

            controller = new PrintRecordPageController();
            controller.Attach<PrintRecordPage>(this);
            dr.Refresh = BeginRefresh;
            dr.LoadMore = BeginLoadMore;
            // The list is reloaded from scratch every time the page becomes visible, not only the
            // first time.
            IsVisibleChanged += OnIsVisibleChanged;
        }

        void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue) Refresh();
        }

        public void Refresh()
        {
            DispatcherHelper.RunInBackground(new DelegateInfo
            {
                Name = this.guid,
                Task = new Action(() =>
                {
                    dr.BeginRefresh();
                }),
            }, true);
        }

        Tuple<bool, ResultInfo<Tuple<int, bool>>> BeginRefresh(CancellationToken token)
        {
            // invalid wraps the same result object, so the message set in the catch still reaches
            // the finally block.
            var result = new ResultInfo<Tuple<int, bool>>();
            var invalid = new Tuple<bool, ResultInfo<Tuple<int, bool>>>(false, result);

            var printRecords = new List<PrintRecord>();
            // Resets the read cursor, so a refresh starts again at EndTime instead of below the
            // oldest row of the previous load.
            controller.AllRecords = new List<PrintRecord>();

            try
            {
                var hasMore = false;

                using (var db = new Database())
                {
                    // Example: batch 1 returns 100 rows and 30 pass the filters, so the loop goes
                    // on below the oldest of them; batch 2 returns 60 rows and 20 pass, hasMore
                    // turns false, and the load ends with 50 rows. A whole batch is added at once,
                    // so the total can pass 100, up to 199.
                    do
                    {
                        var min = controller.BeginTime;
                        var max = controller.EndTime;
                        // After the first batch the upper bound drops to the oldest CreatedDate
                        // read so far, so each round fetches the next older slice. Both bounds are
                        // exclusive.
                        if (controller.AllRecords.Count > 0) max = controller.AllRecords.Min(q => q.CreatedDate);

                        var list = db.Set<PrintRecord>()
                            .Where(q => q.UserId == Global.Setting.User.UserId && q.CreatedDate > min && q.CreatedDate < max)
                            .OrderByDescending(q => q.CreatedDate)
                            .Take(pageCount).ToList();

                        //绑定名称
                        foreach (var item in list)
                        {
                            // Rows with PrintId 0 keep their PrintName as it is. Any other id with
                            // no matching OnlineId in PrinterConfigs gets a null name.
                            if (item.PrintId == 0) continue;

                            item.PrintName = Global.Setting.PrinterConfigs.FirstOrDefault(q => q.OnlineId == item.PrintId)?.Name;
                        }

                        // A short batch means the time range is used up. Exactly 100 rows is taken
                        // to mean more may remain.
                        hasMore = list.Count == pageCount;//是否有更多数据基于总共读取的数量

                        // SelectedPrintStatus 0 keeps every row, 1 keeps enabled rows with Error
                        // 0, and any other value keeps rows with an error or disabled rows.
                        // PrintType -1 keeps every print mode.
                        printRecords.AddRange(list.Where(q =>
                        (controller.SelectedPrintStatus == 0 ||
                          (controller.SelectedPrintStatus == 1 ? q.Error == 0 && q.IsEnabled : q.Error > 0 || !q.IsEnabled)
                         ) && (controller.PrintType == -1 || q.PrintMode == controller.PrintType)));

                        // Unfiltered rows go here so the cursor moves on even when most of a batch
                        // is filtered out.
                        controller.AllRecords.AddRange(list);//只决定读取的次数
                    }
                    while (hasMore && printRecords.Count < pageCount);
                }

                // Data pairs the filtered row count with true when the last batch came back short
                // of pageCount.
                result.Data = new Tuple<int, bool>(printRecords.Count, !hasMore);
                result.IsSucc = true;

                // The first item is the token's cancellation state at this point; the failure path
                // returns false instead.
                return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(token.IsCancellationRequested, result);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);

                result.Msg = "读取打印记录期间，应用程序发生错误！";

                return invalid;
            }
            finally
            {
                // Runs after either return and queues the outcome onto the dispatcher. A load
                // whose token is cancelled by then changes nothing, and a failed one only shows
                // its message for 1000.
                DispatcherHelper.BeginInvoke<ResultInfo<Tuple<int, bool>>, List<PrintRecord>>((a, b) =>
                {
                    if (token.IsCancellationRequested) return;
                    if (!a.IsSucc)
                    {
                        PromptHelper.Show(a.Msg, 1000);
                        return;
                    }

                    // A refresh swaps in a new collection rather than clearing the old one.
                    controller.PrintRecords = new ObservableCollection<PrintRecord>(b);
                }, result, printRecords);
            }
        }

        /// <summary>
        /// Runs the same query loop as BeginRefresh, except that AllRecords is not reset, so the
        /// first batch starts below the oldest row any earlier load has read.
        /// </summary>
        Tuple<bool, ResultInfo<Tuple<int, bool>>> BeginLoadMore(CancellationToken token)
        {
            var result = new ResultInfo<Tuple<int, bool>>();
            var invalid = new Tuple<bool, ResultInfo<Tuple<int, bool>>>(false, result);

            var printRecords = new List<PrintRecord>();

            try
            {
                var hasMore = false;

                using (var db = new Database())
                {
                    do
                    {
                        var min = controller.BeginTime;
                        var max = controller.EndTime;
                        if (controller.AllRecords.Count > 0) max = controller.AllRecords.Min(q => q.CreatedDate);

                        var list = db.Set<PrintRecord>()
                            .Where(q => q.UserId == Global.Setting.User.UserId && q.CreatedDate > min && q.CreatedDate < max)
                            .OrderByDescending(q => q.CreatedDate)
                            .Take(pageCount).ToList();

                        //绑定名称
                        foreach (var item in list)
                        {
                            if (item.PrintId == 0) continue;

                            item.PrintName = Global.Setting.PrinterConfigs.FirstOrDefault(q => q.OnlineId == item.PrintId)?.Name;
                        }

                        hasMore = list.Count == pageCount;//是否有更多数据基于总共读取的数量

                        printRecords.AddRange(list.Where(q =>
                         (controller.SelectedPrintStatus == 0 ||
                           (controller.SelectedPrintStatus == 1 ? q.Error == 0 && q.IsEnabled : q.Error > 0 || !q.IsEnabled)
                          ) && (controller.PrintType == -1 || q.PrintMode == controller.PrintType)));

                        controller.AllRecords.AddRange(list);//只决定读取的次数
                    }
                    while (hasMore && printRecords.Count < pageCount);
                }

                result.Data = new Tuple<int, bool>(printRecords.Count, !hasMore);
                result.IsSucc = true;

                return new Tuple<bool, ResultInfo<Tuple<int, bool>>>(token.IsCancellationRequested, result);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);

                result.Msg = "读取打印记录期间，应用程序发生错误！";
                return invalid;
            }
            finally
            {
                DispatcherHelper.BeginInvoke<ResultInfo<Tuple<int, bool>>, List<PrintRecord>>((a, b) =>
                {
                    if (token.IsCancellationRequested) return;
                    if (!a.IsSucc)
                    {
                        PromptHelper.Show(a.Msg, 1000);
                        return;
                    }

                    // Adds the rows to the existing collection one at a time, so items already
                    // shown stay in place.
                    foreach (var item in b)
                    {
                        controller.PrintRecords.Add(item);
                    }
                }, result, printRecords);
            }
        }
    }
}
