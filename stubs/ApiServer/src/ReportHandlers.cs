// Cloud API stand-in: staff, report, export and shift-handover calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// Staff, reports and shift handover (EmployeeService, IntelligentService): computed from the
    /// settled orders and recharges kept in the store.
    /// </summary>
    public static class ReportHandlers
    {
        public static void Register(Server server)
        {
            var store = server.Store;
            server.MapKey("/System/GetEmployeePageList", (req, s) => Reply.Ok(new JArray(store.Employees.Select(Json.Copy))));
            server.MapKey("/intelligent/mrdzd", (req, s) => DailyStatement(store, req));
            // Handover logs the till out: its token stops working.
            server.MapKey("/System/SuccessionAndExit", (req, s) =>
            {
                store.Tokens.Remove(s.Token);
                return Reply.Ok(true);
            });
        }

        private static IEnumerable<JObject> Orders(Store store, string from, string to, string operatorId)
        {
            return Shift(store.Orders.Where(o => !Json.Bool(o, "anti_settled")), "order_datetime", "order_operator", from, to, operatorId);
        }

        /// <summary>The rows dated from .. to (to's whole day) and, when named, of that operator.</summary>
        private static IEnumerable<JObject> Shift(IEnumerable<JObject> rows, string dateKey, string operatorKey, string from, string to, string operatorId)
        {
            DateTime f, t;
            if (DateTime.TryParse(from, out f)) rows = rows.Where(o => Date(o, dateKey) >= f);
            if (DateTime.TryParse(to, out t)) rows = rows.Where(o => Date(o, dateKey) < t.Date.AddDays(1));
            if (!string.IsNullOrEmpty(operatorId)) rows = rows.Where(o => Json.Str(o, operatorKey) == operatorId);
            return rows;
        }

        private static DateTime Date(JObject jo, string key)
        {
            DateTime d;
            return DateTime.TryParse(Json.Str(jo, key), out d) ? d : DateTime.MinValue;
        }

        /// <summary>What an order's payments took, less the part of the order that was returned.</summary>
        private static double Paid(IEnumerable<JObject> orders, string payment)
        {
            return orders.Sum(o => (Json.Str(o, "order_payment") == payment ? Json.Num(o, "order_money") : 0) +
                                   (Json.Str(o, "order_payment2") == payment ? Json.Num(o, "order_money2") : 0)) - Refunded(orders, payment);
        }

        /// <summary>The part of an order that was returned: all of it once returned whole (order_state 1), else its returned lines' share.</summary>
        private static double Returned(JObject order)
        {
            if (Json.Long(order, "order_state") == 1) return Json.Num(order, "order_receivable");
            var lines = (order["prlist"] as JArray ?? new JArray()).OfType<JObject>().Where(l => Json.Num(l, "product_num") > 0);
            return Math.Min(lines.Sum(l => Json.Num(l, "product_total") * Math.Min(Json.Num(l, "return_num") / Json.Num(l, "product_num"), 1)), Json.Num(order, "order_receivable"));
        }

        /// <summary>The returned part of the orders that is refunded by that payment: off each order's first payment, the rest off its second.</summary>
        internal static double Refunded(IEnumerable<JObject> orders, string payment)
        {
            return orders.Sum(o =>
            {
                var returned = Returned(o);
                var first = Math.Min(returned, Json.Num(o, "order_money"));
                return (Json.Str(o, "order_payment") == payment ? first : 0) + (Json.Str(o, "order_payment2") == payment ? returned - first : 0);
            });
        }

        private static Reply DailyStatement(Store store, Request req)
        {
            // A whole returned order (order_state 1) is no sale; what was returned of any order is no turnover but a refund.
            var all = Orders(store, req.Q("date"), req.Q("date2"), req.Q("operation")).ToList();
            var orders = all.Where(o => Json.Long(o, "order_state") != 1).ToList();
            var recharges = Shift(store.Recharges.Where(r => !Json.Bool(r, "sv_mrr_state")), "sv_mrr_date", "operator", req.Q("date"), req.Q("date2"), req.Q("operation")).ToList();
            var members = orders.Where(o => Json.Long(o, "user_cardno") > 0).ToList();
            var payments = orders.SelectMany(o => new[] { Json.Str(o, "order_payment"), Json.Str(o, "order_payment2") }).Where(p => p.Length > 0).Distinct();
            var refunds = all.Where(o => Returned(o) > 0).SelectMany(o => new[] { Json.Str(o, "order_payment"), Json.Str(o, "order_payment2") }).Where(p => p.Length > 0).Distinct()
                .Select(p => new JObject { { "Payment", p }, { "Amount", Refunded(all, p) } }).Where(r => Json.Num(r, "Amount") > 0).ToList();
            return Reply.Ok(new JObject
            {
                { "GeneralIncome", orders.Sum(o => Json.Num(o, "order_receivable") - Returned(o)) },
                { "OrderNumber", orders.Count },
                { "individual", orders.Count - members.Count },
                { "userindividual", members.Count },
                { "hy_receivable", members.Sum(o => Json.Num(o, "order_receivable") - Returned(o)) },
                { "cashPay1", Paid(orders, "现金") },
                { "memberPay1", Paid(orders, "储值卡") },
                { "wechatPay1", Paid(orders, "微信") },
                { "aliPay1", Paid(orders, "支付宝") },
                { "viptotal", recharges.Sum(r => Json.Num(r, "sv_mrr_money")) },
                { "TopUpCustormPayment", new JArray(recharges.GroupBy(r => Json.Str(r, "sv_mrr_payment")).Select(g => new JObject { { "Payment", g.Key }, { "Amount", g.Sum(r => Json.Num(r, "sv_mrr_money")) } })) },
                { "FreeSalesCustormPayment", new JArray(payments.Select(p => new JObject { { "Payment", p }, { "Amount", Paid(orders, p) } }).Where(r => Json.Num(r, "Amount") != 0)) },
                { "BulkguestRefund_list", new JArray(refunds) },
                { "bulkguestrefund_Total", refunds.Sum(r => Json.Num(r, "Amount")) }
            });
        }

    }
}
