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
            server.MapKey("/intelligent/GetIntelligentSalesList", (req, s) => ProductAnalysis(store, req));
            server.MapKey("/intelligent/GetProductCategoryAnalysis", (req, s) => CategoryAnalysis(store, req));
            // Handover logs the till out: its token stops working.
            server.MapKey("/System/SuccessionAndExit", (req, s) =>
            {
                store.Tokens.Remove(s.Token);
                return Reply.Ok(true);
            });
            foreach (var name in new[] { "Sales", "Metering", "Savings", "Chang", "ReturnSales", "User", "Product", "ProductCategory", "TableAnalysis" })
            {
                var report = name;
                server.Map("/api/intelligent/" + report + "ExportExecl", req => Export(store, req, report));
            }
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

        private static double Paid(IEnumerable<JObject> orders, string payment)
        {
            return orders.Sum(o => (Json.Str(o, "order_payment") == payment ? Json.Num(o, "order_money") : 0) +
                                   (Json.Str(o, "order_payment2") == payment ? Json.Num(o, "order_money2") : 0));
        }

        private static Reply DailyStatement(Store store, Request req)
        {
            // A whole returned order (order_state 1) is no turnover.
            var orders = Orders(store, req.Q("date"), req.Q("date2"), req.Q("operation")).Where(o => Json.Long(o, "order_state") != 1).ToList();
            var recharges = Shift(store.Recharges.Where(r => !Json.Bool(r, "sv_mrr_state")), "sv_mrr_date", "operator", req.Q("date"), req.Q("date2"), req.Q("operation"));
            var members = orders.Where(o => Json.Long(o, "user_cardno") > 0).ToList();
            var payments = orders.SelectMany(o => new[] { Json.Str(o, "order_payment"), Json.Str(o, "order_payment2") }).Where(p => p.Length > 0).Distinct();
            return Reply.Ok(new JObject
            {
                { "GeneralIncome", orders.Sum(o => Json.Num(o, "order_receivable")) },
                { "OrderNumber", orders.Count },
                { "individual", orders.Count - members.Count },
                { "userindividual", members.Count },
                { "hy_receivable", members.Sum(o => Json.Num(o, "order_receivable")) },
                { "cashPay1", Paid(orders, "现金") },
                { "memberPay1", Paid(orders, "储值卡") },
                { "wechatPay1", Paid(orders, "微信") },
                { "aliPay1", Paid(orders, "支付宝") },
                { "viptotal", recharges.Sum(r => Json.Num(r, "sv_mrr_money")) },
                { "FreeSalesCustormPayment", new JArray(payments.Select(p => new JObject { { "Payment", p }, { "Amount", Paid(orders, p) } })) }
            });
        }

        private static IEnumerable<JObject> Lines(IEnumerable<JObject> orders)
        {
            return orders.SelectMany(o => (o["prlist"] as JArray ?? new JArray()).OfType<JObject>());
        }

        private static Reply ProductAnalysis(Store store, Request req)
        {
            var orders = Orders(store, req.Q("beginDate"), req.Q("endDate"), req.Q("seller")).ToList();
            var groups = Lines(orders).GroupBy(l => Json.Long(l, "product_id")).Select(g => new JObject
            {
                { "user_id", store.ShopUserId },
                { "sv_mr_name", Json.Str(g.First(), "product_name").Length > 0 ? Json.Str(g.First(), "product_name") : Json.Str(g.First(), "sv_p_name") },
                { "count", g.Sum(l => Json.Num(l, "product_num")) },
                { "order_receivable", g.Sum(l => Json.Num(l, "product_total")) },
                { "sv_p_originalprice", g.Sum(l => Json.Num(l, "product_unitprice") * Json.Num(l, "product_num")) },
                { "productcategory_id", Json.Long(g.First(), "productcategory_id") },
                { "orderciunt", g.Select(l => Json.Long(l, "order_list_id")).Distinct().Count() }
            }).OrderByDescending(x => Json.Num(x, "count")).ToList();
            return Reply.Ok(new JObject
            {
                { "TotalPage", 1 }, { "Page", 1 }, { "PageSize", groups.Count }, { "ProList", new JArray(groups) },
                { "Orderciunt", orders.Count }, { "order_receivable", orders.Sum(o => Json.Num(o, "order_receivable")) },
                { "sv_p_originalprice", groups.Sum(g => Json.Num(g, "sv_p_originalprice")) },
                { "maolili", 0 },
                { "SalesTop3", new JArray(groups.Take(3).Select(g => Json.Str(g, "sv_mr_name"))) }
            });
        }

        private static Reply CategoryAnalysis(Store store, Request req)
        {
            var lines = Lines(Orders(store, req.Q("date_start"), req.Q("date_end"), req.Q("operateId"))).ToList();
            var wanted = req.Q("categoryids").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var total = lines.Sum(l => Json.Num(l, "product_total"));
            var rows = lines.GroupBy(l => Json.Long(l, "productcategory_id"))
                .Where(g => wanted.Count == 0 || wanted.Contains(g.Key.ToString()))
                .Select(g =>
                {
                    var c = store.Categories.FirstOrDefault(x => Json.Long(x, "sv_psc_parentid") == 0 && Json.Long(x, "productcategory_id") == g.Key);
                    var sum = g.Sum(l => Json.Num(l, "product_total"));
                    return new JObject
                    {
                        { "productcategory_id", g.Key }, { "sv_pc_name", c == null ? "" : Json.Str(c, "sv_pc_name") },
                        { "category_num", g.Sum(l => Json.Num(l, "product_num")) }, { "category_total", sum },
                        { "total_amount", total }, { "percent", total == 0 ? 0 : Math.Round(sum * 100 / total, 2) }
                    };
                });
            return Reply.Ok(new JArray(rows));
        }

        /// <summary>
        /// Report export: the rows become a CSV file kept with the uploads; the answer is the JSON
        /// string host/path, to which the client prefixes "http://".
        /// </summary>
        private static Reply Export(Store store, Request req, string report)
        {
            var rows = req.Json() as JArray;
            if (rows == null || rows.Count == 0) return Reply.Json(new JValue(""));
            var columns = rows.OfType<JObject>().SelectMany(r => r.Properties().Select(p => p.Name)).Distinct().ToList();
            var csv = new StringBuilder();
            csv.AppendLine(string.Join(",", columns));
            foreach (var r in rows.OfType<JObject>())
                csv.AppendLine(string.Join(",", columns.Select(c => "\"" + Json.Str(r, c).Replace("\"", "\"\"") + "\"")));
            var path = "images/exports/" + report + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + store.NextId("export") + ".csv";
            store.Images["/" + path] = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(csv.ToString())).ToArray();
            return Reply.Json(new JValue(req.Host + "/" + path));
        }
    }
}
