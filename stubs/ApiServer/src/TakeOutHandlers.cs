// Cloud API stand-in: online orders, take-out platform orders and print queues.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// Online (mobile) orders, take-out platform orders and the print queues (OrderService).
    /// Platform calls only change the state kept on the take-out order ("takeout_state").
    /// </summary>
    public static class TakeOutHandlers
    {
        public static void Register(Server server)
        {
            var store = server.Store;

            // Online in-shop orders: bills that did not come from the till (sv_order_source != 0).
            server.MapKey("/api/OnlineOrder/GetCateringOnlineOrderPageListByUserId", (req, s) =>
            {
                var body = req.JsonObject();
                var status = Json.Long(body, "DistributionStatus");
                var rows = store.Bills.Where(b => !Json.Bool(b, "deleted") && Json.Long(b, "sv_order_source") != 0 &&
                                                  (status < 0 || body["DistributionStatus"] == null || Json.Long(b, "sv_delivery_status") == status))
                                      .OrderByDescending(b => Json.Long(b, "sv_without_list_id")).ToList();
                var page = Json.Page(rows, (int)Json.Long(body, "pageIndex"), (int)Json.Long(body, "pageSize"));
                // The total count travels in errmsg.
                return Reply.Ok(new JArray(page.Select(Json.Copy)), rows.Count);
            });
            server.MapKey("/api/OnlineOrder/HandleCateringOrderDeliverGoodsByOrderId", (req, s) =>
            {
                var bill = store.Bill(req.QLong("orderId"));
                if (bill == null) return Reply.Fail("订单不存在");
                bill["sv_delivery_status"] = req.QLong("operateType") + 1;
                return Reply.Ok(true);
            });
            server.MapKey("/Catering/OperateCateringMobileOrder", (req, s) =>
            {
                var bill = store.OpenBills.FirstOrDefault(b => Json.Long(b, "sv_without_list_id") == req.QLong("withOutOrderId"));
                if (bill == null) return Reply.Fail("订单不存在");
                if (Json.Long(bill, "sv_mobile_order_is_accept") != 0) return Reply.Fail("订单已处理");
                var accept = req.QLong("operateType") == 0;
                bill["sv_mobile_order_is_accept"] = accept ? 1 : 2;
                if (accept) store.PrintQueue.Add(new JObject { { "queue", "mobile" }, { "printed", false }, { "order", Json.Copy(bill) } });
                else { bill["closed"] = true; bill["deleted"] = true; }
                return Reply.Ok(true);
            });

            // Print queues: each answers the entries not yet printed; needprint/sign mark them printed.
            server.MapKey("/api/TakeOutFood/GetMobileOrderListPrintByUserId", (req, s) => Queue(store, "mobile", req.QBool("sign")));
            server.MapKey("/api/TakeOutFood/GetWithOrderAddListPrint", (req, s) => Queue(store, "add", req.QBool("needprint")));
            server.MapKey("/api/TakeOutFood/GetWithOrderReturnListPrint", (req, s) => Queue(store, "return", req.QBool("needprint")));
            server.MapKey("/api/TakeOutFood/GetWithOrderPaidWaitingListPrint", (req, s) => Queue(store, "paidwaiting", true));

            // Take-out platform orders (seeded in takeOutOrders).
            server.MapKey("/api/TakeOutFood/GetTakeOutPageList", (req, s) =>
            {
                var type = req.QInt("takeOutFoodType", -1);
                var search = req.Q("seachStr");
                var status = req.QInt("meiTuanStatus", -1);
                var rows = store.TakeOutOrders.Where(o => (type < 0 || Json.Long(o, "sv_order_source") == type) && (status < 0 || Json.Long(o, "meituan_status") == status) &&
                                                          (search.Length == 0 || Json.Str(o, "order_id").Contains(search) || Json.Str(o, "recipient_name").Contains(search) || Json.Str(o, "recipient_phone").Contains(search)))
                                              .ToList();
                var page = Json.Page(rows, req.QInt("pageIndex", 1), req.QInt("pageSize", 20));
                return Reply.Ok(new JArray(page.Select(Json.Copy)), rows.Count);
            });
            server.MapKey("/api/TakeOutFood/GetTakeOutFoodOrderListPrint", (req, s) =>
            {
                var rows = store.TakeOutOrders.Where(o => !Json.Bool(o, "printed")).ToList();
                foreach (var o in rows) o["printed"] = true;
                return Reply.Ok(new JArray(rows.Select(Json.Copy)));
            });
            server.MapKey("/api/TakeOutFood/GetQueryOrderInfoById", (req, s) =>
            {
                var o = TakeOut(store, req.Q("orderId"));
                return o == null ? Reply.Fail("订单不存在") : Reply.Ok(Json.Copy(o));
            });
            Platform(server, "ConfirmOrderByOrderId", "confirmed", null);
            Platform(server, "CancelOrderByOrderId", "cancelled", "reasonCode", "remark");
            Platform(server, "UpdateZbDispatchTipByOrderId", null, "tipAmount");
            Platform(server, "EleMeCallDelivery", "delivery_called", "fee");
            Platform(server, "PrepareZbDispatchByOrderId", "dispatch_prepared", "tipAmount", "shippingFee");
            Platform(server, "DispatchShipByOrderId", "dispatched", null);
            Platform(server, "DeliveringOrderByOrderId", "delivering", "courierName", "courierPhone");
            Platform(server, "CancelDispatchByOrderId", "dispatch_cancelled", null);
        }

        /// <summary>takeout_state to EnumMeiTuanStatus: 4 confirmed, 6 out for delivery, 8 completed, 9 cancelled, 10 refunded.</summary>
        private static readonly System.Collections.Generic.Dictionary<string, int> MeiTuanStatus = new System.Collections.Generic.Dictionary<string, int>
        {
            { "confirmed", 4 }, { "refund_rejected", 4 }, { "dispatch_cancelled", 4 }, { "dispatched", 6 }, { "delivering", 6 }, { "delivery_called", 6 },
            { "dispatch_prepared", 6 }, { "completed", 8 }, { "cancelled", 9 }, { "refunded", 10 }
        };

        /// <summary>Server.CompleteTakeOut: the platform reports an order out for delivery as delivered.</summary>
        internal static bool Complete(Store store, string orderId)
        {
            var o = TakeOut(store, orderId);
            if (o == null || Json.Long(o, "meituan_status") != MeiTuanStatus["delivering"]) return false;
            o["takeout_state"] = "completed";
            o["meituan_status"] = MeiTuanStatus["completed"];
            return true;
        }

        private static JObject TakeOut(Store store, string orderId)
        {
            return store.TakeOutOrders.FirstOrDefault(o => Json.Str(o, "order_id") == orderId);
        }

        /// <summary>One platform action: sets takeout_state (when given) and keeps the named query values.</summary>
        private static void Platform(Server server, string action, string state, params string[] keep)
        {
            var store = server.Store;
            server.MapKey("/api/TakeOutFood/" + action, (req, s) =>
            {
                var o = TakeOut(store, req.Q("orderId"));
                if (o == null) return Reply.Fail("订单不存在");
                if (Json.Str(o, "takeout_state") == "cancelled" && state != "cancelled") return Reply.Fail("订单已取消");
                if (state != null) o["takeout_state"] = state;
                // The client reads the platform state as meituan_status (EnumMeiTuanStatus).
                int status;
                if (state != null && MeiTuanStatus.TryGetValue(state, out status)) o["meituan_status"] = status;
                foreach (var k in (keep ?? new string[0]).Where(k => k != null && req.Query.ContainsKey(k))) o[k] = req.Q(k);
                return Reply.Ok(true);
            });
        }

        private static Reply Queue(Store store, string name, bool mark)
        {
            var entries = store.PrintQueue.Where(q => Json.Str(q, "queue") == name && !Json.Bool(q, "printed")).ToList();
            if (mark) foreach (var e in entries) e["printed"] = true;
            return Reply.Ok(new JArray(entries.Select(e => e["order"].DeepClone())));
        }
    }
}
