/*
 * Connects to a Socket.IO server, re-registers event handlers on each connect, and turns incoming
 * pushes into order fetches and print jobs. A connect runs OnConnected, which binds Register,
 * OnTakeawayOrderReceived, OnScanCode and, in dinner mode, ReloadTable. OnScanCode calls four
 * fetchers in a fixed order: new orders, added dishes, returned dishes, settled orders. They all
 * share one OrderNoticeRecord, which is saved to the database once they finish. Network calls run
 * on the socket callback thread. Printing and sounds are passed to the UI dispatcher with the
 * fetched list as the argument.
 */
using System;
using System.Collections.Generic;
using Selvania.Interfaces;
using Quobject.SocketIoClientDotNet.Client;
using Selvania.Common.Extension;
using Newtonsoft.Json.Linq;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Selvania.Common;
using Selvania.DAL;
using Selvania.Model;



namespace Selvania.Catering.Utils
{
    public sealed class AppSocket : IAppSocket
    {
        /// <summary>
        /// Stays null until InitSocket runs; SendSocket checks for null so it can be called before
        /// initialisation.
        /// </summary>
        public Socket socket;

        /// <summary>
        /// Must run before any message can be sent. Handlers for the other events are bound in
        /// OnConnected, not here, so they are bound again after each reconnect.
        /// </summary>
        public void InitSocket()
        {
            socket = IO.Socket(Global.SocketUrl);
            socket.On(Socket.EVENT_CONNECT, OnConnected);
        }

        /// <summary>
        /// Does nothing when the socket is missing, the message is empty or the app is offline.
        /// Otherwise it emits an event named by msg, with a payload holding only the current user
        /// id.
        /// </summary>
        public void SendSocket(string msg)
        {
            if (socket == null || string.IsNullOrEmpty(msg) || Global.IsOffline)
            {
                return;
            }
            var jObject = new JObject { { "user_id", Global.Setting.User.UserId } };
            socket.Emit(msg, jObject);
        }

        private void OnConnected()
        {
            // Handlers run on every connect event, so any left from an earlier connection are
            // removed before they are added again.
            socket.Off("common_alluser");
            socket.Off("common_by_android_refresh_Switch");
            socket.Off("lanralor_Catering_PcOrPhone_Switch");
            socket.Off("lanralor_refresh_desk_Switch");
            socket.On("common_alluser", Register);
            socket.On("common_by_android_refresh_Switch", OnTakeawayOrderReceived);
            socket.On("lanralor_Catering_PcOrPhone_Switch", OnScanCode);

            // The dinner-mode flag is read on each connect, so a change to it takes effect at the
            // next connection.
            if (Global.Setting.IsDinner)
            {
                socket.On("lanralor_refresh_desk_Switch", ReloadTable);
            }
        }

        /// <summary>
        /// Answers the server's user announcement by emitting an event whose name ends with the id
        /// from the payload. For example, an id of 12 emits "reg_shop_event12" with the current
        /// user id.
        /// </summary>
        private void Register(object obj)
        {
            // Payloads that are not a JObject are ignored, so no registration event is sent for
            // them.
            JObject jObject = obj as JObject;

            if (jObject == null)
            {
                return;
            }

            var jObject2 = new JObject { { "user_id", Global.Setting.User.UserId } };
            socket.Emit("reg_shop_event" + jObject.GetString("id"), jObject2);
        }

        /// <summary>
        /// Apart from the null check, the payload is not read. The handler fetches the pending
        /// takeaway print list from the server instead of using pushed data.
        /// </summary>
        private void OnTakeawayOrderReceived(object obj)
        {
            if (obj == null)
            {
                return;
            }

            // This switch defaults to on (third argument true), so auto-printing happens unless
            // the user turned it off.
            var enbale = Global.Ioc<IUserManager>().GetUserConfigIsEnable("CateringOnlineIsAutoOrderAndPrint", "CateringOnlineIsAutoOrderAndPrint", true);

            if (!enbale)
            {
                return;
            }

            // An empty list or a failed call ends the handler before any per-order request is
            // made.
            var result = OrderService.GetTakeOutFoodAPIPrintDataByUserId(Global.Setting.Token);

            if (!result.IsSucc || result.Data.Count == 0)
            {
                return;
            }

            var orderInfos = new List<TakeOutFoodOrderInfoAPIModel>();

            foreach (var item in result.Data)
            {
                // Each order needs its own detail request. A failed one is dropped, so the rest
                // still print.
                var order = OrderService.GetTakeOutFoodAPIInfoByOrderId(Global.Setting.Token, item.order_id, item.sv_order_source);

                if (order.IsSucc)
                {
                    orderInfos.Add(order.Data);
                }
            }

            if (orderInfos.Count == 0)
            {
                return;
            }

            // Printing and the sound run through the dispatcher. The list is passed as the
            // delegate argument rather than captured.
            DispatcherHelper.Invoke(new Action<List<TakeOutFoodOrderInfoAPIModel>>(orders =>
            {
                Mp3Player.Play("meituan.mp3");

                foreach (var item in orders)
                {
                    // Only source codes 2 and 3 get a platform name. Any other code leaves
                    // platform null, and concatenating null gives an empty string, so a title such
                    // as "外卖单()" is printed.
                    var platform = (string)null;

                    switch (item.sv_order_source)
                    {
                        case 2:
                            platform = "美团";
                            break;
                        case 3:
                            platform = "饿了么";
                            break;
                    }

                    // One template object serves the receipt, delivery and kitchen prints, and
                    // only its Title is changed before each Print.
                    var template = item.ToPrinterTemplateData();

                    template.Title = "外卖单(" + platform + ")";

                    var printBuilder = Global.Ioc<IPrintBuilder>();

                    printBuilder.PrinterTemplateData = template;
                    printBuilder.PrinterTemplateType = PrinterTemplateType.TakeOutSingleForReceipt;
                    printBuilder.Print();

                    template.Title = "配送单(" + platform + ")";

                    printBuilder = Global.Ioc<IPrintBuilder>();

                    printBuilder.PrinterTemplateData = template;
                    printBuilder.PrinterTemplateType = PrinterTemplateType.TakeOutSingleForDelivery;
                    printBuilder.Print();

                    // Each label entry pairs a label template (Key) with the number of copies to
                    // print (Value).
                    var labelDatas = item.ToLabelTemplateData();

                    foreach (var labelData in labelDatas)
                    {
                        printBuilder = Global.Ioc<IPrintBuilder>();

                        printBuilder.LabelTemplateData = labelData.Key;
                        printBuilder.PrinterTemplateType = PrinterTemplateType.TakeOutSingleForLabel;
                        printBuilder.Copies = labelData.Value;
                        printBuilder.Print();
                    }

                    // This switch defaults to off, and it is read again for each order inside the
                    // loop. When it is off, the order ends after its labels.
                    var enableTotalInKitchen = Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);

                    if (!enableTotalInKitchen)
                    {
                        continue;
                    }

                    template.Title = "外卖厨打总单(" + platform + ")";

                    printBuilder = Global.Ioc<IPrintBuilder>();
                    printBuilder.PrinterTemplateData = template;
                    printBuilder.PrinterTemplateType = PrinterTemplateType.TotalInKitchen;
                    printBuilder.Print();
                }
            }), orderInfos, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// The payload is only checked for null. The table manager's Reload is queued on the
        /// dispatcher without waiting for it to run.
        /// </summary>
        private void ReloadTable(object obj)
        {
            if (obj == null)
            {
                return;
            }

            DispatcherHelper.BeginInvoke(Global.Ioc<ITableManager>().Reload, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// In dinner mode it reloads tables, then runs the four fetchers in order and stores what
        /// they found. The fetchers share the record, and each successful non-empty fetch replaces
        /// cache.Orders. So the saved orders come from the last fetcher that returned data.
        /// Example: new orders found and settled orders found means only the settled list is saved.
        /// </summary>
        private void OnScanCode(object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (Global.Setting.IsDinner)
            {
                ReloadTable(obj);
            }

            // Orders and Remarks are filled in by the fetchers below. The later fetchers read
            // cache.Orders.Count, so Orders must be non-null even when GetOrder left it unset.
            var cache = new OrderNoticeRecord
            {
                UserId = Global.Setting.User.UserId,
                CreatedDate = DateTime.Now
            };

            GetOrder(cache);
            GetOrderAdded(cache);
            GetOrderReturn(cache);
            GetOrderSettled(cache);

            // Orders is serialised only after all four fetchers have run, so the saved JSON
            // matches the final list.
            cache.OrdersJson = JsonConvert.SerializeObject(cache.Orders);

            using (var db = new Database())
            {
                db.Add(cache);
            }
        }

        /// <summary>
        /// The auto-accept setting is passed to the server request as well as used for local
        /// printing. When it is off, the orders are only recorded with a remark, and a sound plays
        /// without printing.
        /// </summary>
        private static void GetOrder(OrderNoticeRecord cache)
        {
            var autoPrint = Global.Ioc<IUserManager>().GetUserConfigIsEnable("CateringOnlineIsAutoOrderAndPrint", "CateringOnlineIsAutoOrderAndPrint", true);
            var result = OrderService.GetMobileOrderListPrintByUserId(Global.Setting.Token, autoPrint);

            if (!result.IsSucc)
            {
                cache.Remarks = result.Msg;
                return;
            }

            if (result.Data.Count == 0)
            {
                return;
            }

            // The orders are stored before the auto-print check, so even unprinted orders end up
            // in the saved record.
            cache.Orders = result.Data;

            if (!autoPrint)
            {
                cache.Remarks = "未开启自动接单";
            }

            // Inside the dispatcher action, autoPrint is reused as a flag: it is cleared before
            // the loop and set again by any order with no member phone.
            DispatcherHelper.Invoke(new Action<List<SettleOfOrder>>(orders =>
            {
                if (!autoPrint)
                {
                    Mp3Player.Play("meituan.mp3");
                    return;
                }

                // After the loop, the flag picks the sound. Example: one order with a phone and
                // one without gives true, so the first sound plays. If every order has a phone, it
                // stays false and the second sound plays.
                autoPrint = false;

                var enableTotalInKitchen = Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);

                foreach (var item in orders)
                {
                    var template = item.ToPrinterTemplateDataFromOrderList(Global.Setting.User.Shop);

                    // An order with no member phone gets one guest receipt. An order with a phone
                    // gets a receipt and a delivery slip from the same retitled template.
                    if (string.IsNullOrEmpty(item.MemberPhone))
                    {
                        template.Title = "宾客单";

                        var printBuilder = Global.Ioc<IPrintBuilder>();

                        printBuilder.PrinterTemplateData = template;
                        printBuilder.PrinterTemplateType = PrinterTemplateType.OrderForOrderList;
                        printBuilder.Print();

                        autoPrint = true;
                    }
                    else
                    {
                        template.Title = "外卖单";

                        var printBuilder = Global.Ioc<IPrintBuilder>();

                        printBuilder.PrinterTemplateData = template;
                        printBuilder.PrinterTemplateType = PrinterTemplateType.TakeOutSingleForReceipt;
                        printBuilder.Print();

                        template.Title = "配送单";

                        printBuilder = Global.Ioc<IPrintBuilder>();

                        printBuilder.PrinterTemplateData = template;
                        printBuilder.PrinterTemplateType = PrinterTemplateType.TakeOutSingleForDelivery;
                        printBuilder.Print();
                    }

                    // Labels are built for every order, whichever receipt branch ran. ByIp is set
                    // on these builders and on the kitchen branch builders.
                    var labelDatas = item.ToLabelTemplateData(Global.Setting.User.Shop);

                    foreach (var labelData in labelDatas)
                    {
                        var printBuilder = Global.Ioc<IPrintBuilder>();

                        printBuilder.LabelTemplateData = labelData.Key;
                        printBuilder.PrinterTemplateType = PrinterTemplateType.Label;
                        printBuilder.Copies = labelData.Value;
                        printBuilder.ByIp = true;
                        printBuilder.Print();
                    }

                    if (!enableTotalInKitchen)
                    {
                        continue;
                    }

                    // The kitchen total uses a separate kitchen template, so the template variable
                    // is replaced here instead of being retitled.
                    template = item.ToPrinterTemplateDataOfKitchen();

                    template.Title = "厨打总单";

                    var printBuliderKitchen = Global.Ioc<IPrintBuilder>();

                    printBuliderKitchen.PrinterTemplateData = template;
                    printBuliderKitchen.PrinterTemplateType = PrinterTemplateType.TotalInKitchen;
                    printBuliderKitchen.Print();

                    // One template per print id goes to the branch printers. The grouped list is
                    // then grouped again by the same extension to make the branch-total slips.
                    var templates = item.ToPrinterTemplateDataGroupByPrintId();

                    foreach (var at in templates)
                    {
                        at.Title = "厨打分单";

                        printBuliderKitchen = Global.Ioc<IPrintBuilder>();
                        printBuliderKitchen.PrinterTemplateData = at;
                        printBuliderKitchen.PrinterTemplateType = PrinterTemplateType.InTheKitchenBranch;
                        printBuliderKitchen.ByIp = true;
                        printBuliderKitchen.Print();
                    }

                    templates = templates.ToPrinterTemplateDataGroupByPrintId();

                    foreach (var element in templates)
                    {
                        element.Title = "分单总单";
                        printBuliderKitchen = Global.Ioc<IPrintBuilder>();
                        printBuliderKitchen.PrinterTemplateData = element;
                        printBuliderKitchen.PrinterTemplateType = PrinterTemplateType.BranchTotalSingle;
                        printBuliderKitchen.ByIp = true;
                        printBuliderKitchen.Print();
                    }
                }

                if (autoPrint)
                {
                    Mp3Player.Play("meituan.mp3");
                    return;
                }

                Mp3Player.Play("jiedan_old.mp3");
            }), result.Data, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Handles dishes added to existing orders: guest receipt and labels, then kitchen slips
        /// when the master switch is on.
        /// </summary>
        private void GetOrderAdded(OrderNoticeRecord cache)
        {
            var result = OrderService.GetTakeOutFoodOrderAddListPrintByUserId(Global.Setting.Token, true);

            if (!result.IsSucc)
            {
                // A failure message is recorded only if no earlier fetcher produced orders or a
                // remark, so the first reason found is the one kept.
                if (cache.Orders.Count == 0 && string.IsNullOrEmpty(cache.Remarks))
                {
                    cache.Remarks = result.Msg;
                }

                return;
            }

            if (result.Data.Count == 0)
            {
                return;
            }

            // Replaces any orders stored by GetOrder, so the saved record lists only the
            // added-dish orders.
            cache.Orders = result.Data;

            DispatcherHelper.Invoke(new Action<List<SettleOfOrder>>(orders =>
            {
                // The kitchen switch is read once for the whole batch. Guest receipts and labels
                // print regardless of its value.
                var enable = Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);

                foreach (var item in orders)
                {
                    // 打顾客单
                    var template = item.ToPrinterTemplateDataFromOrderList(Global.Setting.User.Shop);
                    template.Title = "宾客单(加菜)";

                    var printBuilder = Global.Ioc<IPrintBuilder>();

                    printBuilder.PrinterTemplateData = template;
                    printBuilder.PrinterTemplateType = PrinterTemplateType.OrderForOrderList;
                    printBuilder.Print();

                    // 标签打印
                    var labelDatas = item.ToLabelTemplateData(Global.Setting.User.Shop);

                    foreach (var item2 in labelDatas)
                    {
                        printBuilder = Global.Ioc<IPrintBuilder>();
                        printBuilder.LabelTemplateData = item2.Key;
                        printBuilder.PrinterTemplateType = PrinterTemplateType.Label;
                        printBuilder.Copies = item2.Value;
                        printBuilder.ByIp = true;
                        printBuilder.Print();
                    }

                    if (!enable)
                    {
                        continue;
                    }

                    //厨打总单打印
                    template = item.ToPrinterTemplateDataOfKitchen();
                    template.Title = "厨打总单(加菜)";
                    printBuilder = Global.Ioc<IPrintBuilder>();
                    printBuilder.PrinterTemplateData = template;
                    printBuilder.PrinterTemplateType = PrinterTemplateType.TotalInKitchen;
                    printBuilder.Print();

                    //厨打分单打印
                    var templates = item.ToPrinterTemplateDataGroupByPrintId();
                    foreach (var item3 in templates)
                    {
                        item3.Title = "厨打分单(加菜)";
                        printBuilder = Global.Ioc<IPrintBuilder>();
                        printBuilder.PrinterTemplateData = item3;
                        printBuilder.PrinterTemplateType = PrinterTemplateType.InTheKitchenBranch;
                        printBuilder.ByIp = true;
                        printBuilder.Print();
                    }

                    //分单总单打印
                    templates = templates.ToPrinterTemplateDataGroupByPrintId();
                    foreach (var item4 in templates)
                    {
                        item4.Title = "分单总单(加菜)";
                        printBuilder = Global.Ioc<IPrintBuilder>();
                        printBuilder.PrinterTemplateData = item4;
                        printBuilder.PrinterTemplateType = PrinterTemplateType.BranchTotalSingle;
                        printBuilder.ByIp = true;
                        printBuilder.Print();
                    }
                }
            }), result.Data, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Handles returned dishes, which only produce kitchen slips.
        /// </summary>
        private void GetOrderReturn(OrderNoticeRecord cache)
        {
            var result = OrderService.GetWithOrderReturnListPrint(Global.Setting.Token, true);

            if (!result.IsSucc)
            {
                if (cache.Orders.Count == 0 && string.IsNullOrEmpty(cache.Remarks))
                {
                    cache.Remarks = result.Msg;
                }

                return;
            }

            if (result.Data.Count == 0)
            {
                return;
            }

            cache.Orders = result.Data;

            // The switch is checked before dispatching. When it is off, the returned orders stay
            // in the record, only a remark is set, and nothing prints.
            var enable = Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);

            if (!enable)
            {
                cache.Remarks = "未开启后厨打印";
                return;
            }

            // Each order prints one return total, then one return slip per print-id group. ByIp is
            // set on the per-group slips.
            DispatcherHelper.Invoke(new Action<List<SettleOfOrder>>(orders =>
            {
                foreach (var item in orders)
                {
                    // 厨打总单打印
                    var printerTemplateData = item.ToPrinterTemplateDataOfKitchen();
                    printerTemplateData.Title = "退菜总单";
                    var printBuilder = Global.Ioc<IPrintBuilder>();
                    printBuilder.PrinterTemplateData = printerTemplateData;
                    printBuilder.PrinterTemplateType = PrinterTemplateType.ReturnTotalInKitchen;
                    printBuilder.Print();

                    // 退菜单打印
                    var templates = item.ToPrinterTemplateDataGroupByPrintId();
                    foreach (var template in templates)
                    {
                        template.Title = "退菜单";
                        printBuilder = Global.Ioc<IPrintBuilder>();
                        printBuilder.PrinterTemplateData = template;
                        printBuilder.PrinterTemplateType = PrinterTemplateType.ReturnForInTheKitchen;
                        printBuilder.ByIp = true;
                        printBuilder.Print();
                    }
                }
            }), result.Data, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Handles orders awaiting settlement printing. Each order prints a single settle receipt.
        /// </summary>
        private void GetOrderSettled(OrderNoticeRecord cache)
        {
            var result = OrderService.GetWithOrderPaidWaitingListPrint(Global.Setting.Token);

            if (!result.IsSucc)
            {
                if (cache.Orders.Count == 0 && string.IsNullOrEmpty(cache.Remarks))
                {
                    cache.Remarks = result.Msg;
                }

                return;
            }

            if (result.Data.Count == 0)
            {
                return;
            }

            // Being the last fetcher, a non-empty result here decides which orders are saved by
            // OnScanCode.
            cache.Orders = result.Data;

            DispatcherHelper.Invoke(new Action<List<SettleOfOrder>>(orders =>
            {
                foreach (var item in orders)
                {
                    var printerTemplateData = item.ToPrinterTemplateDataFromOrderList(Global.Setting.User.Shop);

                    // 结账单
                    printerTemplateData.Title = item.IsAntiSettlement ? "反结账单" : "结账单";

                    var printBuilder = Global.Ioc<IPrintBuilder>();

                    printBuilder.PrinterTemplateData = printerTemplateData;
                    printBuilder.PrinterTemplateType = PrinterTemplateType.Settle;
                    printBuilder.Print();
                }
            }), result.Data, System.Windows.Threading.DispatcherPriority.Normal);
        }
    }
}
