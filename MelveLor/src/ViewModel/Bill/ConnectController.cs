/*
 * Builds the cashier's shift summary for the period from BeginTime to the moment of loading, then
 * prints it and handles the shift handover. Load fetches totals from the server on a worker thread
 * and maps them into a ConnectTemplateData, and BeginLoad stores that in Data on the dispatcher.
 * Print only uses that stored Data. The handover command asks for confirmation, ends the shift on
 * the server, then prints the last loaded Data and exits the application. BeginTime is the login
 * time when the controller is created.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Common.Command;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelveLor.ViewModel.Bill
{
    /// <summary>
    /// 交接班控制器：本班次的收银小结（IntelligentService.GetToolDian），打印与交班退出
    /// </summary>
    public sealed class ConnectController : ViewModelBase<object>
    {
        public ICommand RefreshCommand { get; private set; }

        public ICommand PrintCommand { get; private set; }

        public ICommand HandoverCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            RefreshCommand = new DelegateCommand(obj => BeginLoad());
            PrintCommand = new DelegateCommand(obj => Print());
            HandoverCommand = new DelegateCommand(obj => HandoverExecute());
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            BeginLoad();
        }

        /// <summary>
        /// 操作员：与收银台写入订单的 Creator 相同（收银员名称，否则为店铺简称）
        /// </summary>
        private string OperatorId
        {
            // Falls back to the account's CodeName only when the clerk's Name is null. An empty
            // Name is still sent as the operator, unlike Cashier below, which also falls back on
            // an empty name.
            get { return Global.Setting.Salesclerk.Name ?? Global.Setting.User.CodeName; }
        }

        /// <summary>
        /// 读取本班次（BeginTime 至现在）的小结
        /// </summary>
        public ResultInfo<ConnectTemplateData> Load()
        {
            var result = new ResultInfo<ConnectTemplateData>();
            // EndTime moves to now on every load, so each refresh widens the summary window up to
            // the current moment.
            EndTime = DateTime.Now;
            // Both ends are formatted as local time with 24-hour hours and seconds. The same
            // OperatorId is used later by Handover.
            var r = IntelligentService.GetToolDian(Global.Setting.Token, OperatorId, BeginTime.ToString("yyyy-MM-dd HH:mm:ss"), EndTime.ToString("yyyy-MM-dd HH:mm:ss"), 0);
            if (!r.IsSucc)
            {
                result.Msg = r.Msg;
                return result;
            }
            var data = new ConnectTemplateData
            {
                Title = "交接班小结",
                ShopName = Global.Setting.User.Shop.Name,
                Cashier = Global.Setting.Salesclerk != null && !string.IsNullOrEmpty(Global.Setting.Salesclerk.Name) ? Global.Setting.Salesclerk.Name : Global.Setting.User.CodeName,
                BeginTime = BeginTime,
                EndTime = EndTime,
                Turnover = r.Data.GeneralIncome,
                CountOfPay = (int)r.Data.OrderNumber,
                TotalOfAmountByRecharge = r.Data.viptotal,
                TotalOfAmountByRefund = r.Data.bulkguestrefund_Total
            };
            // Entries with an empty payment name are skipped, and only the first entry for each
            // name is kept; duplicates are dropped, not added. For example, two "Cash" rows of 30
            // and 20 keep only 30.
            foreach (var p in r.Data.FreeSalesCustormPayment ?? new List<CustormPaymentData>())
                if (!string.IsNullOrEmpty(p.Payment) && !data.AmountByPaymentMethod.ContainsKey(p.Payment))
                    data.AmountByPaymentMethod.Add(p.Payment, p.Amount);
            // Recharge entries are stored as a tuple whose first item is always 0 here and whose
            // second item holds the amount. The same first-entry-wins rule applies.
            foreach (var p in r.Data.TopUpCustormPayment ?? new List<CustormPaymentData>())
                if (!string.IsNullOrEmpty(p.Payment) && !data.AmountByRecharge.ContainsKey(p.Payment))
                    data.AmountByRecharge.Add(p.Payment, new Tuple<int, double>(0, p.Amount));
            foreach (var p in r.Data.BulkguestRefund_list ?? new List<CustormPaymentData>())
                if (!string.IsNullOrEmpty(p.Payment) && !data.AmountByRefund.ContainsKey(p.Payment))
                    data.AmountByRefund.Add(p.Payment, p.Amount);
            // This total is summed here from the kept payment rows, for example Cash 30 plus Card
            // 50 gives 80. It is not taken from the server's Turnover.
            data.TotalOfAmountByPaymentMethod = data.AmountByPaymentMethod.Values.Sum();
            result.Data = data;
            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 交班：服务器结束本班次并注销令牌
        /// </summary>
        public ResultInfo<bool> Handover()
        {
            return IntelligentService.SuccessionAndExit(Global.Setting.Token, OperatorId, BeginTime.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        private void BeginLoad()
        {
            ThreadHelper.CreateThread(() =>
            {
                var result = Load();
                DispatcherHelper.BeginInvoke(r =>
                {
                    if (!r.IsSucc)
                    {
                        PromptHelper.Show(r.Msg);
                        return;
                    }
                    Data = r.Data;
                }, result, DispatcherPriority.Normal);
            });
        }

        private void Print()
        {
            // Nothing is printed until a load has succeeded and set Data.
            if (Data == null)
                return;
            var builder = Global.Ioc<IPrintBuilder>();
            // The second template argument is true when the shop is not in catering mode.
            builder.PageInfo = Data.ToConnectTemplete(false, !Global.Setting.IsCatering);
            builder.PrinterTemplateType = PrinterTemplateType.DaySellDetailReport;
            builder.Print();
        }

        private void HandoverExecute()
        {
            var confirm = Global.Ioc<IConfirm>();
            confirm.Text = "是否交班并退出？";
            confirm.Confirmed = () =>
            {
                var loading = Global.Ioc<ILoading>();
                loading.Show();
                ThreadHelper.CreateThread(() =>
                {
                    // The handover period ends at the current time, independently of EndTime from
                    // the last load.
                    var result = Handover();
                    DispatcherHelper.BeginInvoke(r =>
                    {
                        loading.Close();
                        if (!r.IsSucc)
                        {
                            PromptHelper.Show(r.Msg);
                            return;
                        }
                        // Printing happens only after the server accepts the handover, and it uses
                        // the Data from the last refresh. Orders made after that refresh are not
                        // in the printout.
                        Print();
                        Global.Ioc<IMenuItemMini>().AppExit();
                    }, result, DispatcherPriority.Normal);
                });
            };
            confirm.Show();
        }

        /// <summary>
        /// Field initializers run when the controller is constructed, so the shift starts at the
        /// login time recorded by then.
        /// </summary>
        private DateTime beginTime = Global.Setting.User.LastLoginTime;
        /// <summary>
        /// 班次开始时间（默认为本次登录时间）
        /// </summary>
        public DateTime BeginTime
        {
            get { return beginTime; }
            set { Set(ref beginTime, value, () => BeginTime); }
        }

        /// <summary>
        /// Holds the construction time until the first Load overwrites it.
        /// </summary>
        private DateTime endTime = DateTime.Now;
        public DateTime EndTime
        {
            get { return endTime; }
            set { Set(ref endTime, value, () => EndTime); }
        }

        private ConnectTemplateData data;
        /// <summary>
        /// 小结数据（打印用交接班模板）
        /// </summary>
        public ConnectTemplateData Data
        {
            get { return data; }
            set { Set(ref data, value, () => Data); }
        }
    }
}
