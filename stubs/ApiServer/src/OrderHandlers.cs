// Cloud API stand-in: bill, table, settlement, return and order calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// Bills, tables and settlement (ProductService ordering, CateringService, OrderService):
    /// Post_guadan, AntiSettlement, Post_settle (plain and with a scanned pay code), returns,
    /// the table board and table operations, bill look-ups and edits, order look-ups.
    /// Table states: 0 free, 1 opened, 2 in use (has a bill), 3 settled but not cleared.
    /// </summary>
    public static class OrderHandlers
    {
        public static void Register(Server server)
        {
            var store = server.Store;
            server.MapKey("/Order/Post_guadan", (req, s) => PlaceOrder(store, req.JsonObject()));
            server.MapKey("/Order/AntiSettlement", (req, s) => AntiSettlement(store, req.JsonObject()));
            server.MapKey("/Order/Post_settle", (req, s) => Settle(store, req.JsonObject()));
            server.MapKey("/api/PayMent/Post_settle", (req, s) => SettleByPayCode(store, req.JsonObject()));
            server.MapKey("/intelligent/returensales_new", (req, s) => Return(store, req.JsonObject()));

            server.MapKey("/Catering/GetCashierRegionTableInfo", (req, s) => TableBoard(store));
            server.MapKey("/Catering/OperateCateringTableByOperateType", (req, s) => OperateTable(store, req.JsonObject()));
            server.MapKey("/Catering/AndCateringTable", (req, s) => MoveBill(store, req.QLong("mergeOutWithoutListId"), req.QLong("mergeIotoTableId")));
            server.MapKey("/Order/GetGuandanmModelByTableId", (req, s) =>
            {
                var w = req.QLong("withoutListId");
                var t = req.QLong("tableId");
                var bill = w != 0 ? store.OpenBills.FirstOrDefault(b => Json.Long(b, "sv_without_list_id") == w)
                                  : store.OpenBills.FirstOrDefault(b => Json.Long(b, "sv_table_id") == t && t != 0);
                return bill == null ? Reply.Fail("不存在挂单") : Reply.Ok(BillRow(bill));
            });
            server.MapKey("/Order/GetguandanTwo", (req, s) =>
            {
                var anti = req.QBool("isAntiSettlement");
                var tableId = req.QLong("tableId");
                var type = req.QInt("selectType", -1);
                // The pending list holds the open bills; settled ones are listed only for anti-settlement.
                var rows = store.Bills.Where(b => !Json.Bool(b, "deleted") && (Json.Long(b, "wt_state") == 3) == anti && (anti || !Json.Bool(b, "closed")));
                if (!anti && tableId > 0) rows = rows.Where(b => Json.Long(b, "sv_table_id") == tableId);
                if (type == 0) rows = rows.Where(b => !Json.Bool(b, "closed"));
                if (type == 1) rows = rows.Where(b => Json.Bool(b, "closed"));
                var all = rows.OrderByDescending(b => Json.Long(b, "sv_without_list_id")).ToList();
                return Reply.Ok(new JObject { { "Total", all.Count }, { "DataList", new JArray(Json.Page(all, req.QInt("page", 1), req.QInt("pageSize", 20)).Select(BillRow)) } });
            });
            server.MapKey("/Order/DeleteWithOrderList", (req, s) =>
            {
                var bill = store.OpenBills.FirstOrDefault(b => Json.Long(b, "sv_without_list_id") == req.QLong("withListId"));
                if (bill == null) return Reply.Fail("挂单不存在");
                bill["closed"] = true;
                bill["deleted"] = true;
                RefreshTable(store, Json.Long(bill, "sv_table_id"), true);
                return Reply.Ok(true);
            });
            server.MapKey("/Order/UpdateTableRowByRowName", (req, s) => UpdateRows(store, req.Q("tableName"), req.Q("setRow"), req.Q("where")));
            server.MapKey("/Catering/SubtractWithOrderFoodNumberWithCatering", (req, s) => Subtract(store, req.QLong("orderProductId"), Num(req.Q("num"))));
            server.MapKey("/Catering/CancelSubtractWithOrderFoodNumberWithCatering", (req, s) => Subtract(store, req.QLong("orderProductId"), -Num(req.Q("num"))));
            server.MapKey("/Catering/CancelWithOrderWithTable", (req, s) => CancelBill(store, req.QLong("sv_without_list_id")));
            server.MapKey("/Catering/CancelWithOrderWithTableWithCatering", (req, s) => CancelBill(store, req.QLong("sv_without_list_id")));

            server.MapKey("/Intelligent/GetIntelligentSalesLists", (req, s) => SalesList(store, req));
        }

        internal static double Num(string s)
        {
            double v;
            if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out v)) return v;
            return double.TryParse(s, out v) ? v : 0;
        }

        private static JObject BillRow(JObject bill)
        {
            var row = Json.Copy(bill);
            row.Remove("closed");
            row.Remove("deleted");
            return row;
        }

        private static double LinesTotal(JObject bill)
        {
            return (bill["prlist"] as JArray ?? new JArray()).OfType<JObject>().Sum(l => Json.Num(l, "product_total"));
        }

        /// <summary>Uses the current serial number when the order has none; advances it when the order used it.</summary>
        private static string TakeSerial(Store store, string serial)
        {
            if (string.IsNullOrEmpty(serial)) serial = store.SerialNumber.ToString();
            long n;
            if (long.TryParse(serial, out n) && n == store.SerialNumber) store.SerialNumber++;
            return serial;
        }

        private static void AddLines(Store store, JObject bill, JArray lines)
        {
            var prlist = bill["prlist"] as JArray;
            if (prlist == null) bill["prlist"] = prlist = new JArray();
            var id = Json.Long(bill, "sv_without_list_id");
            foreach (var line in lines.OfType<JObject>())
            {
                var lineId = Json.Long(line, "sv_without_product_id");
                var existing = lineId == 0 ? null : prlist.OfType<JObject>().FirstOrDefault(l => Json.Long(l, "sv_without_product_id") == lineId);
                var copy = Json.Copy(line);
                // A line on a bill has been placed: it reads back as not new.
                copy["new_add"] = false;
                copy["sv_without_list_id"] = id;
                copy["wt_nober"] = Json.Str(bill, "wt_nober");
                if (existing != null) existing.Replace(copy);
                else
                {
                    copy["sv_without_product_id"] = store.NextId("billline");
                    prlist.Add(copy);
                }
            }
            bill["sv_order_receivable"] = LinesTotal(bill);
        }

        private static Reply PlaceOrder(Store store, JObject body)
        {
            var lines = body["prlist"] as JArray;
            if (lines == null || lines.Count == 0) return Reply.Fail("请选择商品！");
            var tableId = Json.Long(body, "sv_table_id");
            if (tableId != 0 && store.Table(tableId) == null) return Reply.Fail("桌台不存在");

            // An add-on names its bill; a table holds one normal bill, so an order placed on a
            // table that has one is added to it.
            var billId = Json.Long(body, "sv_without_list_id");
            JObject bill = null;
            if (billId != 0)
            {
                bill = store.OpenBills.FirstOrDefault(b => Json.Long(b, "sv_without_list_id") == billId);
                if (bill == null) return Reply.Fail("挂单不存在或已结账");
            }
            else if (tableId != 0)
                bill = store.OpenBills.FirstOrDefault(b => Json.Long(b, "sv_table_id") == tableId && Json.Long(b, "wt_state") != 3);

            if (bill == null)
            {
                bill = Json.Copy(body);
                bill["prlist"] = new JArray();
                bill["sv_without_list_id"] = store.NextId("bill");
                bill["wt_nober"] = TakeSerial(store, Json.Str(body, "wt_nober"));
                bill["user_id"] = store.ShopUserId;
                if (Json.Str(bill, "wt_datetime").Length == 0) bill["wt_datetime"] = Json.Now();
                bill["closed"] = false;
                store.Bills.Add(bill);
            }
            else if (Json.Long(body, "sv_person_num") > 0)
                bill["sv_person_num"] = body["sv_person_num"];
            AddLines(store, bill, lines);

            // Orders from elsewhere than this till (mobile, online) wait in the kitchen print
            // queue; the till prints its own orders itself.
            if (Json.Long(body, "sv_order_source") != 0)
                store.PrintQueue.Add(new JObject { { "queue", "add" }, { "printed", false }, { "order", PrintOrder(bill, lines) } });
            var table = store.Table(Json.Long(bill, "sv_table_id"));
            if (table != null)
            {
                table["sv_table_using_state"] = 2;
                if (Json.Str(table, "sv_table_begindate").Length == 0) table["sv_table_begindate"] = Json.Now();
                if (Json.Str(table, "sv_table_opendate").Length == 0) table["sv_table_opendate"] = Json.Now();
                if (Json.Long(bill, "sv_person_num") > 0) table["sv_table_use_number"] = Json.Long(bill, "sv_person_num");
            }
            return Reply.Ok(new JObject { { "wt_nober", Json.Str(bill, "wt_nober") }, { "sv_without_list_id", Json.Long(bill, "sv_without_list_id") } });
        }

        /// <summary>A print-queue entry in the order_list shape: the bill with only the given lines.</summary>
        private static JObject PrintOrder(JObject bill, JArray lines)
        {
            var order = BillRow(bill);
            order["order_running_id"] = Json.Str(bill, "wt_nober");
            // The bill's empty text fields (sv_created_by) are numbers in order_list: left out.
            foreach (var empty in order.Properties().Where(p => p.Value.Type == JTokenType.Null).ToList()) empty.Remove();
            order["prlist"] = lines.DeepClone();
            return order;
        }

        /// <summary>Reopens a settled order as a bill (wt_state 3) on its table; answers its serial number.</summary>
        private static Reply AntiSettlement(Store store, JObject body)
        {
            var orderId = Json.Long(body, "sv_order_list_id");
            var order = store.Orders.FirstOrDefault(o => Json.Long(o, "sv_order_list_id") == orderId);
            if (order == null) return Reply.Fail("订单不存在");
            if (Json.Bool(order, "anti_settled")) return Reply.Fail("该订单已反结账");
            var lines = body["prlist"] as JArray;
            if (lines == null || lines.Count == 0) lines = (JArray)(order["prlist"] ?? new JArray()).DeepClone();

            var bill = Json.Copy(body);
            bill["prlist"] = new JArray();
            bill["sv_without_list_id"] = store.NextId("bill");
            var serial = Json.Str(body, "wt_nober");
            if (serial.Length == 0) serial = Json.Str(order, "order_running_id");
            bill["wt_nober"] = serial;
            bill["wt_state"] = 3;
            bill["user_id"] = store.ShopUserId;
            bill["closed"] = false;
            if (Json.Long(bill, "sv_table_id") == 0) bill["sv_table_id"] = Json.Long(order, "sv_table_id");
            store.Bills.Add(bill);
            AddLines(store, bill, lines);
            order["anti_settled"] = true;
            // What the order's settle still holds goes back: stock of the unreturned counts, and the member's figures.
            foreach (var line in (order["prlist"] as JArray ?? new JArray()).OfType<JObject>().Where(l => !IsReturned(l)))
                foreach (var part in Stock(store, line, Math.Max(Json.Num(line, "product_num") - Json.Num(line, "return_num"), 0)))
                    Move(part.Item1, part.Item2);
            var member = store.Member(Json.Long(order, "user_cardno"));
            if (member != null)
            {
                var earned = Json.Long(order, "order_integral");
                member["sv_mw_availableamount"] = Json.Num(member, "sv_mw_availableamount") + MemberHandlers.StoredValuePaid(order) - ReportHandlers.Refunded(new[] { order }, "储值卡");
                member["sv_mw_availablepoint"] = Json.Long(member, "sv_mw_availablepoint") - earned + Json.Long(order, "integral");
                member["sv_mw_sumpoint"] = Json.Long(member, "sv_mw_sumpoint") - earned;
                member["sv_mw_sumamount"] = Json.Num(member, "sv_mw_sumamount") - Json.Num(order, "order_receivable");
            }

            var table = store.Table(Json.Long(bill, "sv_table_id"));
            if (table != null) table["sv_table_using_state"] = 2;
            long n;
            return Reply.Ok(long.TryParse(serial, out n) ? n : 0);
        }

        private static Reply Settle(Store store, JObject body)
        {
            string error;
            var order = ApplySettle(store, body, out error);
            if (order == null) return Reply.Fail(error);
            return Reply.OkResult(Json.Str(order, "order_running_id"), new JObject { { "sv_order_list_id", Json.Long(order, "sv_order_list_id") } });
        }

        /// <summary>
        /// A settlement paid by a scanned WeChat/Alipay code: it stays "等待支付" (values = the
        /// order number) until Server.MarkPaid(orderNumber or authcode) settles it; sending it
        /// again afterwards answers the settled serial number.
        /// </summary>
        private static Reply SettleByPayCode(Store store, JObject body)
        {
            var authcode = Json.Str(body, "authcode");
            if (authcode.Length == 0) return Reply.Fail("付款码不能为空");
            var payment = store.Payments.FirstOrDefault(p => Json.Str(p, "kind") == "settle" && Json.Str(p, "authcode") == authcode);
            if (payment == null)
            {
                string error;
                if (!CheckSettle(store, body, out error)) return Reply.Fail(error);
                payment = new JObject
                {
                    { "orderNumber", Guid.NewGuid().ToString() }, { "authcode", authcode }, { "kind", "settle" },
                    { "paid", false }, { "request", Json.Copy(body) }, { "date", Json.Now() }
                };
                store.Payments.Add(payment);
            }
            if (!Json.Bool(payment, "paid")) return Reply.Fail("等待支付", Json.Str(payment, "orderNumber"));
            if (Json.Str(payment, "error").Length > 0) return Reply.Fail(Json.Str(payment, "error"));
            return Reply.OkResult(Json.Str(payment, "order_running_id"), new JObject { { "sv_order_list_id", Json.Long(payment, "sv_order_list_id") } });
        }

        /// <summary>Server.MarkPaid for a pay-code settlement: settles the stored request once.</summary>
        internal static bool CompletePayment(Store store, string orderNumberOrAuthcode)
        {
            var payment = store.Payments.FirstOrDefault(p => Json.Str(p, "kind") == "settle" && !Json.Bool(p, "paid") &&
                (Json.Str(p, "orderNumber") == orderNumberOrAuthcode || Json.Str(p, "authcode") == orderNumberOrAuthcode));
            if (payment == null) return false;
            payment["paid"] = true;
            string error;
            var order = ApplySettle(store, (JObject)payment["request"], out error);
            if (order == null) payment["error"] = error;
            else
            {
                payment["order_running_id"] = Json.Str(order, "order_running_id");
                payment["sv_order_list_id"] = Json.Long(order, "sv_order_list_id");
            }
            return true;
        }

        private static bool CheckSettle(Store store, JObject body, out string error)
        {
            error = null;
            var lines = body["prlist"] as JArray;
            if (lines == null || lines.Count == 0) { error = "请选择商品！"; return false; }
            var billId = Json.Long(body, "sv_without_list_id");
            if (billId != 0 && !store.OpenBills.Any(b => Json.Long(b, "sv_without_list_id") == billId)) { error = "挂单不存在或已结账"; return false; }
            var memberId = Json.Long(body, "user_cardno");
            var storedValue = MemberHandlers.StoredValuePaid(body);
            var points = Json.Long(body, "integral");
            if (memberId > 0)
            {
                var member = store.Member(memberId);
                if (member == null) { error = "会员不存在"; return false; }
                if (storedValue > Json.Num(member, "sv_mw_availableamount") + 0.0001) { error = "储值卡余额不足"; return false; }
                if (points > Json.Long(member, "sv_mw_availablepoint")) { error = "会员积分不足"; return false; }
            }
            else if (storedValue > 0) { error = "储值卡支付需要选择会员"; return false; }
            return true;
        }

        /// <summary>
        /// Settles: creates the order, closes its bill and frees its table unless NotClearTable,
        /// moves the member's balance and points and the products' stock, advances the serial.
        /// </summary>
        internal static JObject ApplySettle(Store store, JObject body, out string error)
        {
            if (!CheckSettle(store, body, out error)) return null;

            var order = Json.Copy(body);
            var id = store.NextId("order");
            order["sv_order_list_id"] = id;
            order["order_id"] = id.ToString();
            order["order_running_id"] = TakeSerial(store, Json.Str(body, "order_running_id"));
            if (Json.Str(order, "order_datetime").Length == 0) order["order_datetime"] = Json.Now();
            if (Json.Str(order, "sv_creation_date").Length == 0) order["sv_creation_date"] = Json.Now();
            order["user_id"] = store.ShopUserId;
            order["order_state"] = 0;
            order["anti_settled"] = false;
            foreach (var line in (order["prlist"] as JArray).OfType<JObject>())
            {
                var lineId = store.NextId("orderline");
                line["id"] = lineId;
                line["order_list_id"] = lineId;
                line["order_id"] = id.ToString();
                if (!IsReturned(line))
                    foreach (var part in Stock(store, line, Math.Max(Json.Num(line, "product_num"), 0)))
                    {
                        Unbox(store, part.Item1, part.Item2);
                        Move(part.Item1, -part.Item2);
                    }
            }
            var coupon = store.Coupons.FirstOrDefault(c => Json.Long(c, "sv_record_id") == Json.Long(body, "sv_record_id") && Json.Long(c, "sv_record_id") != 0);
            if (coupon != null) coupon["sv_coupon_used"] = true;

            var bill = store.Bill(Json.Long(body, "sv_without_list_id"));
            long tableId = Json.Long(body, "sv_table_id");
            if (bill != null)
            {
                bill["closed"] = true;
                bill["sv_order_list_id"] = id;
                if (tableId == 0) tableId = Json.Long(bill, "sv_table_id");
                // Settling an anti-settled bill replaces the order it came from.
                if (Json.Long(bill, "wt_state") == 3)
                {
                    var old = store.Orders.FirstOrDefault(o => Json.Long(o, "sv_order_list_id") == Json.Long(bill, "sv_order_list_id") && o != order);
                    if (old != null) old["anti_settled"] = true;
                }
            }
            order["sv_table_id"] = tableId;

            var memberId = Json.Long(body, "user_cardno");
            var member = memberId > 0 ? store.Member(memberId) : null;
            if (member != null)
            {
                var earned = Json.Long(body, "order_integral");
                var used = Json.Long(body, "integral");
                member["sv_mw_availableamount"] = Json.Num(member, "sv_mw_availableamount") - MemberHandlers.StoredValuePaid(body);
                member["sv_mw_availablepoint"] = Json.Long(member, "sv_mw_availablepoint") + earned - used;
                member["sv_mw_sumpoint"] = Json.Long(member, "sv_mw_sumpoint") + earned;
                member["sv_mw_sumamount"] = Json.Num(member, "sv_mw_sumamount") + Json.Num(body, "order_receivable");
                member["sv_mw_lastcostdate"] = Json.Now();
                member["shoppingCount"] = Json.Long(member, "shoppingCount") + 1;
                member["shoppingGoodCount"] = Json.Num(member, "shoppingGoodCount") + (order["prlist"] as JArray).OfType<JObject>().Sum(l => Json.Num(l, "product_num"));
                order["sv_mr_name"] = Json.Str(member, "sv_mr_name");
                order["sv_mr_mobile"] = Json.Str(member, "sv_mr_mobile");
                order["sv_mr_cardno"] = Json.Str(member, "sv_mr_cardno");
            }
            store.Orders.Add(order);

            var table = store.Table(tableId);
            if (table != null && !store.OpenBills.Any(b => Json.Long(b, "sv_table_id") == tableId))
            {
                if (Json.Bool(body, "NotClearTable")) table["sv_table_using_state"] = 3;
                else ClearTable(table);
            }
            return order;
        }

        /// <summary>
        /// With the shop's SplitOpenACase on, a packed product (type 1) short of stock opens cases of its packing
        /// (the first entry of combination_new: the case product and the units per case), as many as
        /// needed and the cases in stock allow.
        /// </summary>
        private static void Unbox(Store store, JObject product, double num)
        {
            var stock = Json.Num(product, "sv_p_storage");
            if (stock >= num || Json.Long(product, "sv_product_type") != 1) return;
            var config = store.ModuleConfigs.FirstOrDefault(c => Json.Str(c, "sv_user_config_code") == "SplitOpenACase");
            if (config == null || !Json.Bool(config, "sv_detail_is_enable")) return;
            var part = Combination(product).FirstOrDefault();
            if (part == null) return;
            var box = store.Product(Json.Long(part, "product_list_id"));
            var perCase = Json.Num(part, "product_number");
            if (box == null || box == product || perCase <= 0) return;
            var cases = Math.Min(Math.Ceiling((num - stock) / perCase), Math.Floor(Json.Num(box, "sv_p_storage")));
            if (cases <= 0) return;
            box["sv_p_storage"] = Json.Num(box, "sv_p_storage") - cases;
            product["sv_p_storage"] = stock + cases * perCase;
        }

        /// <summary>The entries of a row's combination_new, sent as a JSON string or as an array.</summary>
        private static IEnumerable<JObject> Combination(JObject row)
        {
            var json = row["combination_new"];
            if (json != null && json.Type == JTokenType.String) json = ((string)json).Length > 0 ? JArray.Parse((string)json) : null;
            return (json as JArray ?? new JArray()).OfType<JObject>();
        }

        /// <summary>
        /// The products whose stock num of a line moves, with how many: a package line (type 2) moves the parts sold
        /// in it (its combination_new: product_list_id, product_number a package), num times over, and not itself;
        /// any other line its own product.
        /// </summary>
        private static IEnumerable<Tuple<JObject, double>> Stock(Store store, JObject line, double num)
        {
            var own = store.Product(Json.Long(line, "product_id"));
            // A package line sent without its parts sells those of the package's own product row.
            var combination = Combination(line).Any() || own == null ? Combination(line) : Combination(own);
            var parts = Json.Long(line, "sv_product_type") == 2
                ? combination.Select(p => Tuple.Create(store.Product(Json.Long(p, "product_list_id")), Json.Num(p, "product_number") * num))
                : new[] { Tuple.Create(own, num) };
            return parts.Where(p => p.Item1 != null).ToList();
        }

        /// <summary>Moves a product's stock by delta, and its sold-out count (sv_select_remaining) with it when sv_is_select is set.</summary>
        private static void Move(JObject product, double delta)
        {
            product["sv_p_storage"] = Json.Num(product, "sv_p_storage") + delta;
            if (Json.Bool(product, "sv_is_select")) product["sv_select_remaining"] = Json.Num(product, "sv_select_remaining") + delta;
        }

        private static bool IsReturned(JObject line)
        {
            return Json.Long(line, "sv_return_status") == 1 || Json.Long(line, "return_type") == 1;
        }

        private static void ClearTable(JObject table)
        {
            table["sv_table_using_state"] = 0;
            table["sv_table_use_number"] = 0;
            // A free table has no times: the keys go (CateringTableModel holds them as DateTime, so a null fails it).
            table.Remove("sv_table_begindate");
            table.Remove("sv_table_opendate");
        }

        /// <summary>After a bill leaves a table: the table is cleared when no bill is left on it.</summary>
        private static void RefreshTable(Store store, long tableId, bool clearWhenEmpty)
        {
            var table = store.Table(tableId);
            if (table == null) return;
            if (store.OpenBills.Any(b => Json.Long(b, "sv_table_id") == tableId)) table["sv_table_using_state"] = 2;
            else if (clearWhenEmpty) ClearTable(table);
        }

        private static Reply TableBoard(Store store)
        {
            var tables = store.Tables.OrderBy(t => Json.Long(t, "sv_table_sort")).Select(t =>
            {
                var row = Json.Copy(t);
                var id = Json.Long(t, "sv_table_id");
                var bills = store.OpenBills.Where(b => Json.Long(b, "sv_table_id") == id).ToList();
                row["without_list_count"] = bills.Count;
                row["total_money"] = bills.Sum(b => LinesTotal(b));
                row["sv_table_user_id"] = store.ShopUserId;
                return row;
            }).ToList();
            Func<int, int> count = state => tables.Count(t => Json.Long(t, "sv_table_using_state") == state);
            return Reply.Ok(new JObject
            {
                { "cateringRegionList", new JArray(store.Regions.Select(Json.Copy)) },
                { "cateringTablePageList", new JArray(tables) },
                { "cateringTableCount", new JObject
                    {
                        { "FreeStateCount", count(0) }, { "WaitForStateCount", count(1) }, { "InUseStateCount", count(2) },
                        { "CateringTableAllCount", tables.Count }, { "IsBeforeHandCount", count(3) },
                        { "WaitingOrderCount", tables.Count(t => Json.Long(t, "without_list_count") > 0) }
                    } },
                { "cateringTableTotal", tables.Count }
            });
        }

        /// <summary>OperateType: 0 open, 1 clear, 2 order, 3 change to another table, 4 merge into another, 5 open together.</summary>
        private static Reply OperateTable(Store store, JObject body)
        {
            var table = store.Table(Json.Long(body, "OperateTableId"));
            if (table == null) return Reply.Fail("桌台不存在");
            var tableId = Json.Long(table, "sv_table_id");
            var type = Json.Long(body, "OperateType");
            switch (type)
            {
                case 0:
                case 5:
                    var ids = new List<long> { tableId };
                    var more = body["AndCateringTableIds"] as JArray;
                    if (more != null) ids.AddRange(more.OfType<JObject>().Select(x => Json.Long(x, "OperateTableId")));
                    foreach (var t in ids.Select(store.Table).Where(t => t != null))
                    {
                        if (Json.Long(t, "sv_table_using_state") != 0) return Reply.Fail("桌台" + Json.Str(t, "sv_table_name") + "已被占用");
                        t["sv_table_using_state"] = 1;
                        t["sv_table_use_number"] = Json.Long(body, "OpenTableNum");
                        t["sv_table_opendate"] = Json.Now();
                        t["sv_table_begindate"] = Json.Now();
                        if (Json.Str(body, "sv_service_fee_json").Length > 0) t["sv_service_fee_json"] = Json.Str(body, "sv_service_fee_json");
                    }
                    return Reply.Ok(true);
                case 1:
                    if (store.OpenBills.Any(b => Json.Long(b, "sv_table_id") == tableId)) return Reply.Fail("该桌台还有未结账单，不能清台");
                    ClearTable(table);
                    return Reply.Ok(true);
                case 2:
                    table["sv_table_using_state"] = 2;
                    return Reply.Ok(true);
                case 3:
                case 4:
                    var target = store.Table(Json.Long(body, "ChangeOrFightCateringTableId"));
                    if (target == null || target == table) return Reply.Fail("目标桌台不存在");
                    if (type == 3 && Json.Long(target, "sv_table_using_state") != 0) return Reply.Fail("目标桌台已被占用");
                    // Moving the bills clears the source table and marks the target used: read both first.
                    var source = Json.Copy(table);
                    var free = Json.Long(target, "sv_table_using_state") == 0;
                    foreach (var bill in store.OpenBills.Where(b => Json.Long(b, "sv_table_id") == tableId).ToList())
                        MoveBill(store, Json.Long(bill, "sv_without_list_id"), Json.Long(target, "sv_table_id"));
                    if (free)
                    {
                        target["sv_table_using_state"] = Math.Max(Json.Long(source, "sv_table_using_state"), 1);
                        target["sv_table_use_number"] = Json.Long(source, "sv_table_use_number");
                        foreach (var key in new[] { "sv_table_opendate", "sv_table_begindate" })
                            if (source[key] != null && source[key].Type != JTokenType.Null) target[key] = source[key].DeepClone();
                    }
                    ClearTable(table);
                    return Reply.Ok(true);
                default:
                    return Reply.Fail("不支持的桌台操作");
            }
        }

        /// <summary>Moves a bill to a table; if that table already has a bill, the lines join it.</summary>
        private static Reply MoveBill(Store store, long billId, long tableId)
        {
            var bill = store.OpenBills.FirstOrDefault(b => Json.Long(b, "sv_without_list_id") == billId);
            if (bill == null) return Reply.Fail("挂单不存在");
            var table = store.Table(tableId);
            if (table == null) return Reply.Fail("桌台不存在");
            var from = Json.Long(bill, "sv_table_id");
            if (from == tableId) return Reply.Ok(true);
            var into = store.OpenBills.FirstOrDefault(b => b != bill && Json.Long(b, "sv_table_id") == tableId && Json.Long(b, "wt_state") == Json.Long(bill, "wt_state"));
            if (into != null)
            {
                var lines = new JArray((bill["prlist"] as JArray ?? new JArray()).OfType<JObject>().Select(l => { var c = Json.Copy(l); c["sv_without_product_id"] = 0; return c; }));
                AddLines(store, into, lines);
                bill["closed"] = true;
                bill["deleted"] = true;
            }
            else
            {
                bill["sv_table_id"] = tableId;
                bill["sv_catering_grade"] = Json.Str(table, "sv_table_name");
            }
            table["sv_table_using_state"] = 2;
            if (Json.Str(table, "sv_table_begindate").Length == 0) table["sv_table_begindate"] = Json.Now();
            RefreshTable(store, from, true);
            return Reply.Ok(true);
        }

        /// <summary>
        /// The generic row update the client sends as SQL fragments: tableName sv_catering_table,
        /// without_list or without_product; setRow "a=b,c=d"; where "col='v'" or "col in (1,2)".
        /// Only those tables and the listed columns of the matching rows change.
        /// </summary>
        private static Reply UpdateRows(Store store, string tableName, string setRow, string where)
        {
            var m = Regex.Match(where ?? "", @"^\s*(\w+)\s*(=\s*'?([^']*)'?|in\s*\(([^)]*)\))\s*$", RegexOptions.IgnoreCase);
            if (!m.Success) return Reply.Fail("条件格式不正确");
            var column = m.Groups[1].Value;
            var keys = m.Groups[3].Success && m.Groups[3].Value.Length > 0
                ? new List<string> { m.Groups[3].Value.Trim() }
                : m.Groups[4].Value.Split(',').Select(x => x.Trim().Trim('\'')).Where(x => x.Length > 0).ToList();

            List<JObject> rows;
            switch ((tableName ?? "").ToLowerInvariant())
            {
                case "sv_catering_table": rows = store.Tables; break;
                case "without_list": rows = store.OpenBills.ToList(); break;
                case "without_product": rows = store.OpenBills.SelectMany(b => (b["prlist"] as JArray ?? new JArray()).OfType<JObject>()).ToList(); break;
                default: return Reply.Fail("不支持的表: " + tableName);
            }
            var targets = rows.Where(r => keys.Contains(Json.Str(r, column))).ToList();
            if (targets.Count == 0) return Reply.Fail("没有找到要修改的数据");

            var sets = new List<KeyValuePair<string, JToken>>();
            foreach (var part in (setRow ?? "").Split(','))
            {
                var eq = part.IndexOf('=');
                if (eq <= 0) continue;
                var raw = part.Substring(eq + 1).Trim().Trim('\'');
                JToken value;
                bool b; long l; double d;
                if (bool.TryParse(raw, out b)) value = b;
                else if (long.TryParse(raw, out l)) value = l;
                else if (double.TryParse(raw, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) value = d;
                else value = raw;
                sets.Add(new KeyValuePair<string, JToken>(part.Substring(0, eq).Trim(), value));
            }
            if (sets.Count == 0) return Reply.Fail("没有要修改的列");
            foreach (var row in targets)
                foreach (var kv in sets) row[kv.Key] = kv.Value.DeepClone();

            foreach (var bill in store.OpenBills) bill["sv_order_receivable"] = LinesTotal(bill);
            return Reply.Ok(targets.Count);
        }

        /// <summary>Returns num of a bill line (a negative num undoes a return); the line keeps its returned count.</summary>
        private static Reply Subtract(Store store, long lineId, double num)
        {
            if (num == 0) return Reply.Fail("数量不正确");
            foreach (var bill in store.OpenBills)
            {
                var line = (bill["prlist"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(l => Json.Long(l, "sv_without_product_id") == lineId);
                if (line == null) continue;
                var count = Json.Num(line, "product_num");
                var returned = Json.Num(line, "return_num");
                if (num > 0 && num > count + 0.0001) return Reply.Fail("退菜数量大于点菜数量");
                if (num < 0 && -num > returned + 0.0001) return Reply.Fail("取消退菜数量大于已退数量");
                var unit = count == 0 ? Json.Num(line, "product_unitprice") : Json.Num(line, "product_total") / count;
                line["product_num"] = count - num;
                line["return_num"] = returned + num;
                line["product_total"] = Math.Round(unit * (count - num), 4);
                line["sv_return_status"] = count - num <= 0 ? 1 : 0;
                bill["sv_order_receivable"] = LinesTotal(bill);
                if (num > 0)
                {
                    var returnedLine = Json.Copy(line);
                    returnedLine["product_num"] = num;
                    store.PrintQueue.Add(new JObject { { "queue", "return" }, { "printed", false }, { "order", PrintOrder(bill, new JArray(returnedLine)) } });
                }
                return Reply.Ok(true);
            }
            return Reply.Fail("菜品不存在");
        }

        /// <summary>Returns a whole bill: it is closed and its table cleared.</summary>
        private static Reply CancelBill(Store store, long billId)
        {
            var bill = store.OpenBills.FirstOrDefault(b => Json.Long(b, "sv_without_list_id") == billId);
            if (bill == null) return Reply.Fail("挂单不存在");
            bill["closed"] = true;
            bill["deleted"] = true;
            store.PrintQueue.Add(new JObject { { "queue", "return" }, { "printed", false }, { "order", PrintOrder(bill, (JArray)bill["prlist"]) } });
            RefreshTable(store, Json.Long(bill, "sv_table_id"), true);
            return Reply.Ok(true);
        }

        /// <summary>returensales_new: return a line (return_type 0) or the whole order (1); stock and the refunded stored value go back.</summary>
        private static Reply Return(Store store, JObject body)
        {
            var order = store.Orders.FirstOrDefault(o => Json.Long(o, "sv_order_list_id") == Json.Long(body, "order_id"));
            if (order == null) return Reply.Fail("订单不存在");
            var lines = (order["prlist"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            var whole = Json.Long(body, "return_type") == 1;
            var targets = whole ? lines.Where(l => !IsReturned(l)).ToList() : lines.Where(l => Json.Long(l, "id") == Json.Long(body, "order_product_id")).ToList();
            if (targets.Count == 0) return Reply.Fail(whole ? "订单已退货" : "商品不存在");
            var storedValueRefunded = ReportHandlers.Refunded(new[] { order }, "储值卡");
            foreach (var line in targets)
            {
                var count = Json.Num(line, "product_num") - Json.Num(line, "return_num");
                var num = whole ? count : Json.Num(body, "return_num");
                if (num <= 0 || num > count + 0.0001) return Reply.Fail("退货数量不正确");
                line["return_num"] = Json.Num(line, "return_num") + num;
                line["return_cause"] = Json.Str(body, "return_cause");
                line["return_remark"] = Json.Str(body, "return_remark");
                if (Json.Num(line, "return_num") >= Json.Num(line, "product_num") - 0.0001) line["return_type"] = 1;
                foreach (var part in Stock(store, line, num))
                    Move(part.Item1, part.Item2);
            }
            // Returned whole, or once no line is left unreturned, the order is no sale; the stored value of what this return refunds goes back.
            if (whole || lines.All(IsReturned)) order["order_state"] = 1;
            var member = store.Member(Json.Long(order, "user_cardno"));
            if (member != null)
                member["sv_mw_availableamount"] = Json.Num(member, "sv_mw_availableamount") + ReportHandlers.Refunded(new[] { order }, "储值卡") - storedValueRefunded;
            return Reply.Ok(true);
        }

        private static readonly string[] OrderKeys =
        {
            "sv_without_list_id", "wt_state", "order_running_id", "user_id", "order_datetime", "order_receivable", "order_payment",
            "order_payment2", "order_money", "order_money2", "order_change", "order_integral", "user_cardno", "order_operator",
            "order_id", "sv_order_list_id", "sv_mr_name", "sv_mr_mobile", "order_state", "sv_mr_cardno", "sv_remarks",
            "sv_member_discount", "sv_order_total_money", "sv_give_change", "sv_catering_grade", "sv_coupon_amount",
            "sv_coupon_discount", "sv_person_num", "consumeusername"
        };

        private static readonly string[] LineKeys =
        {
            "id", "order_list_id", "product_id", "product_name", "product_num", "product_unitprice", "product_discount", "product_total",
            "sv_p_barcode", "sv_p_name", "sv_p_weight", "sv_remark", "return_type", "return_cause", "return_remark",
            "sv_product_is_give", "product_price", "sv_p_unit"
        };

        /// <summary>GetIntelligentSalesLists: settled orders as IntelligentSalesModel, filtered by serial, member, payment, date.</summary>
        private static Reply SalesList(Store store, Request req)
        {
            IEnumerable<JObject> rows = store.Orders.Where(o => Json.Bool(o, "anti_settled") == req.QBool("isAntiSettlement"));
            var serial = req.Q("liushui");
            if (serial.Length > 0) rows = rows.Where(o => Json.Str(o, "order_running_id") == serial);
            var memberId = req.QLong("memberId");
            if (memberId > 0) rows = rows.Where(o => Json.Long(o, "user_cardno") == memberId);
            var pay = req.Q("payname");
            if (pay.Length > 0) rows = rows.Where(o => Json.Str(o, "order_payment") == pay || Json.Str(o, "order_payment2") == pay);
            var search = req.Q("seachMemberStr");
            if (search.Length > 0)
                rows = rows.Where(o => Json.Str(o, "sv_mr_name").Contains(search) || Json.Str(o, "sv_mr_mobile").Contains(search) || Json.Str(o, "sv_mr_cardno").Contains(search));
            DateTime from, to;
            if (DateTime.TryParse(req.Q("date"), out from)) rows = rows.Where(o => OrderDate(o) >= from);
            if (DateTime.TryParse(req.Q("date2"), out to)) rows = rows.Where(o => OrderDate(o) < to.Date.AddDays(1));
            var all = rows.OrderByDescending(o => Json.Long(o, "sv_order_list_id")).ToList();
            var size = req.QInt("pagesize", 20);
            var page = Json.Page(all, req.QInt("page", 1), size);
            var list = new JArray(page.Select(o =>
            {
                var row = Pick(o, OrderKeys);
                row["prlist"] = new JArray((o["prlist"] as JArray ?? new JArray()).OfType<JObject>().Select(l => Pick(l, LineKeys)));
                return row;
            }));
            return Reply.Ok(new JObject
            {
                { "PageCount", size <= 0 ? 1 : (all.Count + size - 1) / size },
                { "PageIndex", Math.Max(req.QInt("page", 1), 1) },
                { "RowCount", all.Count },
                { "ProductCount", all.Sum(o => (o["prlist"] as JArray ?? new JArray()).OfType<JObject>().Sum(l => Json.Num(l, "product_num"))) },
                { "TotalAmount", all.Sum(o => Json.Num(o, "order_receivable")) },
                { "OrderList", list }
            });
        }

        internal static DateTime OrderDate(JObject o)
        {
            DateTime d;
            return DateTime.TryParse(Json.Str(o, "order_datetime"), out d) ? d : DateTime.MinValue;
        }

        private static JObject Pick(JObject from, string[] keys)
        {
            var row = new JObject();
            foreach (var k in keys)
                if (from[k] != null && from[k].Type != JTokenType.Null) row[k] = from[k].DeepClone();
            return row;
        }
    }
}
