/*
 * Backs the print-record page. It keeps every loaded record in AllRecords and shows a filtered
 * copy in PrintRecords, selected by status and print type. Changing the date range asks the view
 * to reload, and changing a filter rebuilds the shown list. Delete, delete-all and reprint of a
 * failed record all run on a worker thread. That thread raises Global.LockerOfPrintRecoard, waits
 * until INetPrinter no longer lists the record as printing, does its database work, and then
 * returns to the UI thread. On the UI thread it lowers the counter, closes the loading overlay and
 * updates both collections.
 */
using MelveLor.View.Print;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelveLor.ViewModel.Print
{
    sealed class PrintRecordPageController : ViewModelBase<PrintRecordPage>
    {
        public ICommand DeleteCommand { get; private set; }
        public ICommand PrintCommand { get; private set; }
        public ICommand SelectedCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        /// <summary>
        /// This is the full set from the last load. Filter always starts from it, so records
        /// removed from PrintRecords must also be removed here or a later filter would bring them
        /// back.
        /// </summary>
        public List<PrintRecord> AllRecords { get; set; } = new List<PrintRecord>();
        private ObservableCollection<PrintRecord> printRecords = new ObservableCollection<PrintRecord>();
        public ObservableCollection<PrintRecord> PrintRecords { get => printRecords; set => Set(ref printRecords, value, () => PrintRecords); }

        private Int32 selectedPrintStatus;
        /// <summary>
        /// 0 shows all records, 1 shows only records with no error that are enabled, and any other
        /// value shows records with an error or that are disabled.
        /// </summary>
        public Int32 SelectedPrintStatus { get => selectedPrintStatus; set { if (Set(ref selectedPrintStatus, value, () => SelectedPrintStatus)) Filter(); } }

        private Dictionary<String, Int32> printTypes;
        public Dictionary<String, Int32> PrintTypes { get => printTypes; set => Set(ref printTypes, value, () => PrintTypes); }

        /// <summary>
        /// -1 means any print mode. This matches the "全部" entry in PrintTypes.
        /// </summary>
        private Int32 printType = -1;
        public Int32 PrintType { get => printType; set { if (Set(ref printType, value, () => PrintType)) Filter(); } }

        private DateTime beginTime;
        public DateTime BeginTime { get => beginTime; set { if (Set(ref beginTime, value, () => BeginTime)) RefreshExecute(); } }
        private DateTime endTime;
        public DateTime EndTime { get => endTime; set { if (Set(ref endTime, value, () => EndTime)) RefreshExecute(); } }

        public PrintRecordPageController()
        {
            // Maps each display label to the PrintMode value that Filter compares against. The
            // kitchen entry, mode 1, is added only in catering mode.
            Dictionary<String, Int32> types = new Dictionary<String, Int32>
            {
                {"全部",-1},
                {"前台",2},
                {"标签",0}
            };
            if (Global.Setting.IsCatering)
                types.Add("后厨", 1);
            PrintTypes = types;
            // The default range runs from midnight three days ago to the last second of today. For
            // example, if it is now 14:00 on the 10th, the range is the 7th at 00:00 to the 10th
            // at 23:59:59.
            this.BeginTime = DateTime.Now.Date.AddDays(-3);
            this.EndTime = DateTime.Now.AddDays(1).Date.AddSeconds(-1);
        }
        protected override void InitCommand()
        {
            base.InitCommand();
            DeleteCommand = new DelegateCommand((obj) => DeleteExecute(obj));
            PrintCommand = new DelegateCommand((obj) => PrintExecute(obj));
            SelectedCommand = new DelegateCommand((obj) => SelectedExecute(obj));
            RefreshCommand = new DelegateCommand((obj) => RefreshExecute());
        }

        private void DeleteExecute(Object obj)
        {
            var record = obj as PrintRecord;
            if (record == null)
                DeleteAll();
            else
                Delete(record);
        }
        private void PrintExecute(Object obj)
        {
            var record = obj as PrintRecord;
            PrevPrint(record);
        }
        private void SelectedExecute(Object obj)
        {
            var record = obj as PrintRecord;
            Preview(record);
        }
        private void RefreshExecute()
        {
            // The null-conditional lets this run while no view is attached yet, as happens when
            // the constructor sets the dates.
            AssociatedObject?.Refresh();
        }

        private void Filter()
        {
            // Builds a new collection instead of editing the old one, so the PrintRecords setter
            // raises its change notification.
            PrintRecords = new ObservableCollection<PrintRecord>(AllRecords.Where(q =>
                (SelectedPrintStatus == 0 || (SelectedPrintStatus == 1 ? q.Error == 0 && q.IsEnabled : q.Error > 0 || !q.IsEnabled)) &&
                (PrintType == -1 || q.PrintMode == PrintType))
            );
        }

        private void DeleteAll()
        {
            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在清空记录...";
            loading.Show();
           
            ThreadHelper.CreateThread(() =>
            {
                var result = new ResultInfo<int>();
                try
                {
                    // The counter goes up before the wait and down in the finally block, so it is
                    // restored on every path, including a cancel.
                    Global.LockerOfPrintRecoard++;
                    // Waits until nothing is being printed, so that no row is deleted while the
                    // printer is still working on it.
                    while (Global.Ioc<INetPrinter>().RecordsInPrint.Count != 0)
                    {
                        Thread.Yield();
                    }
                    // Returning here still runs the finally block. result keeps its default,
                    // failed state, and the prompt is skipped because of the cancel.
                    if (loading.IsCanceled) return;
                    // Deletes only the current user's rows.
                    result = SQLiteHelper.ExecuteNonQuery("DELETE FROM PrintRecord WHERE UserId = @UserId;", CommandType.Text, new SQLiteParameter("@UserId", Global.Setting.User.UserId));
                }
                finally
                {
                    DispatcherHelper.Invoke(() =>
                    {
                        Global.LockerOfPrintRecoard--;
                        loading.Close();
                        if (!result.IsSucc)
                        {
                            if (!loading.IsCanceled)
                                PromptHelper.Show(result.Msg, 1000);
                        }
                        else
                        {
                            // Both lists are cleared only after the database delete has succeeded.
                            AllRecords.Clear();
                            PrintRecords.Clear();
                        }
                    }, DispatcherPriority.Normal);
                }

            }, ThreadPriority.Normal);
        }
        private void Delete(PrintRecord record)
        {
            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在删除记录...";
            loading.Show();
            // The record is handed to the thread as state, and the dispatcher callback receives
            // the result as a and the record as b.
            ThreadHelper.CreateThread<PrintRecord>((state) =>
            {
                var result = new ResultInfo<Boolean>();
                try
                {
                    Global.LockerOfPrintRecoard++;
                    // Waits only for this record's OfflineId to leave the printer's in-progress
                    // set, not for all printing to finish.
                    while (Global.Ioc<INetPrinter>().RecordsInPrint.Contains(state.OfflineId))
                    {
                        Thread.Yield();
                    }
                    if (loading.IsCanceled) return;
                    using (var model = new Selvania.Model.Map.Database())
                    {
                        model.Delete(state);
                    }
                    result.IsSucc = true;
                }
                catch (Exception ex)
                {
                    AppLogger.Error(ex.Message, ex, true);
                    // The exception detail is logged; the user sees only this short message.
                    result.Msg = "删除打印记录出错";
                }
                finally
                {
                    DispatcherHelper.Invoke((a, b) =>
                    {
                        Global.LockerOfPrintRecoard--;
                        loading.Close();
                        if (!a.IsSucc)
                        {
                            if (!loading.IsCanceled)
                                PromptHelper.Show(result.Msg, 1000);
                        }
                        else
                        {
                            AllRecords.Remove(b);
                            PrintRecords.Remove(b);
                        }
                    }, result, state, DispatcherPriority.Normal);
                }
            }, record, ThreadPriority.Normal);
        }

        private void PrevPrint(PrintRecord record)
        {
            // A record with no error is reprinted straight away on the UI thread, with no database
            // check.
            if (record.Error == 0)
            {//已完全打印,直接运行
                // Resetting Success to 0 makes the print start from the beginning.
                record.Success = 0; //可能未完全打印，重置为从头打印
                Global.Ioc<IPrintBuilder>().Print(record);
                PrintRecords.Remove(record);
                AllRecords.Remove(record);
            }
            else
            {//打印出错,先核对记录
                var loading = Global.Ioc<ILoading>();
                loading.Text = "正在重新检查数据...";
                loading.Show();
                // A failed record is read again from the database first, since its state may have
                // changed since the list was loaded.
                ThreadHelper.CreateThread<PrintRecord>((state) =>
                {
                    var result = new ResultInfo<bool>();
                    try
                    {
                        Global.LockerOfPrintRecoard++;
                        while (Global.Ioc<INetPrinter>().RecordsInPrint.Contains(record.OfflineId))
                        {
                            Thread.Yield();
                        }
                        if (loading.IsCanceled) return;
                        using (var model = new Selvania.Model.Map.Database())
                        {
                            // Looks the record up again by OfflineId.
                            var list = model.Set<PrintRecord>().Where(q => q.OfflineId == state.OfflineId).ToList();
                            if (list.Count == 0)
                            {
                                result.Msg = "记录已不存在！";
                                return;
                            }
                            // state is a captured parameter, so this newer copy is the one the
                            // dispatcher callback prints.
                            state = list[0];
                            // If the stored copy now shows no error, it is not printed again and
                            // the user is told so.
                            if (state.Error == 0)
                            {
                                result.Msg = "该记录已完全打印！";
                                return;
                            }
                        }
                        result.Data = result.IsSucc = true;
                    }
                    catch (Exception ex)
                    {
                        AppLogger.Error(ex.Message, ex, true);
                        result.Msg = "检查打印记录时，应用程序发生异常！";
                    }
                    finally
                    {
                        DispatcherHelper.Invoke(() =>
                        {
                            Global.LockerOfPrintRecoard--;
                            // After a cancel, nothing in this callback runs except lowering the
                            // counter.
                            if (loading.IsCanceled) return;
                            loading.Close();
                            if (!result.IsSucc)
                            {
                                PromptHelper.Show(result.Msg, 1000);
                            }
                            else
                            {
                                Global.Ioc<IPrintBuilder>().Print(state);
                                // The original list item, record, is removed, because the freshly
                                // loaded state is a different object.
                                PrintRecords.Remove(record);
                                AllRecords.Remove(record);
                            }
                        }, DispatcherPriority.Normal);
                    }
                }, record, ThreadPriority.Normal);
            }
        }
        private void Preview(PrintRecord record)
        {
            PrinterTemplateType type;
            // A Code that does not parse as a PrinterTemplateType shows no preview.
            if (!Enum.TryParse<PrinterTemplateType>(record.Code, out type)) return;

            PageInfo info = null;
            PageInfoOfLabel infoLabel = null;
            // Records from POS clients store their page layout directly. Records from the server
            // store template data that is converted here.
            switch (record.DataType)
            {
                case (int)ClientType.POS://收银机客户端
                    switch (type)
                    {
                        // The label types become a PageInfoOfLabel, and every other type becomes a
                        // PageInfo. The same split is used for server records below.
                        case PrinterTemplateType.Label://产品标签
                        case PrinterTemplateType.PackageLabel://套餐标签
                        case PrinterTemplateType.SetMealLabel://菜品标签
                        case PrinterTemplateType.WeighLabel://称重标签
                        case PrinterTemplateType.WeightPackageLabel://称量套餐标签
                        case PrinterTemplateType.WeigthSetMealLabel://称重菜品标签
                            infoLabel = Newtonsoft.Json.JsonConvert.DeserializeObject<PageInfoOfLabel>(record.PrintData);
                            break;
                        default:
                            info = Newtonsoft.Json.JsonConvert.DeserializeObject<PageInfo>(record.PrintData);
                            break;
                    }
                    break;
                case (int)ClientType.Server://服务器客户端
                    switch (type)
                    {
                        case PrinterTemplateType.ConnectMemberPrinter://会员关联
                            var connect = Newtonsoft.Json.JsonConvert.DeserializeObject<ConnectTemplateData>(record.PrintData);
                            // The second argument is the opposite of catering mode.
                            info = connect.ToConnectTemplete(false, !Global.Setting.IsCatering);
                            break;
                        case PrinterTemplateType.MemberPrinter://会员充值
                            var member = Newtonsoft.Json.JsonConvert.DeserializeObject<MemberTemplateData>(record.PrintData);
                            info = member.ToTopUpTemplete(false);
                            break;
                        case PrinterTemplateType.ChangeTablePrinter://转台
                            var change = Newtonsoft.Json.JsonConvert.DeserializeObject<ChangeTableTemplateData>(record.PrintData);
                            info = change.ToChangeChannelsTemplete(false);
                            break;
                        case PrinterTemplateType.Label://产品标签
                        case PrinterTemplateType.PackageLabel://套餐标签
                        case PrinterTemplateType.SetMealLabel://菜品标签
                        case PrinterTemplateType.WeighLabel://称重标签
                        case PrinterTemplateType.WeightPackageLabel://称量套餐标签
                        case PrinterTemplateType.WeigthSetMealLabel://称重菜品标签
                            var labelData = Newtonsoft.Json.JsonConvert.DeserializeObject<LabelTemplateData>(record.PrintData);
                            infoLabel = labelData.ToTemplate(type, false);
                            break;
                        default:
                            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<PrinterTemplateData>(record.PrintData);
                            info = data.ToTemplate(type, false);
                            break;
                    }
                    break;
            }
            FrameworkElement document = null;
            // A PageInfo is shown as a flow document at 150% zoom. Otherwise the label template
            // view is used.
            if (info != null)
            {
                document = new FlowDocumentScrollViewer
                {
                    Document = info.ToFlowDocument(),
                    Zoom = 150,
                    VerticalAlignment = VerticalAlignment.Top
                };
            }
            else
            {
                document = new View.Print.Templates.TemplateOfLabel(infoLabel)
                {
                    VerticalAlignment = VerticalAlignment.Top
                };
            }

            var border = new Border()
            {
                Child = document,
                Padding = new Thickness(0, 10, 5, 0)
            };
            // The preview opens in the main window's flyout.
            Global.Ioc<IAppMain>().Flyout.Show(border);
        }
    }
}
