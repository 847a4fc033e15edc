// Cloud API stand-in: member, top-up, coupon and SMS-log calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// Members and top-ups (MemberService): list, find, add (with its first top-up), edit,
    /// delete, new card, recharge (cash at once; WeChat/Alipay pending until marked paid),
    /// recharge list, member codes, coupons, SMS log.
    /// </summary>
    public static class MemberHandlers
    {
        private static readonly string[] WalletKeys =
            { "sv_mw_credit", "sv_mw_sumpoint", "sv_mw_availablepoint", "sv_mw_sumamount", "sv_mw_availableamount", "sv_mw_lastcostdate", "shoppingCount", "shoppingGoodCount" };

        public static void Register(Server server)
        {
            var store = server.Store;
            server.MapKey("/api/user/GetMemberList", (req, s) => List(store, req));
            server.Map("/api/user/Updatememberregister", req => WithKey(server, req, s => UpdateField(store, req)));
            server.MapKey("/api/user/DeleteMember", (req, s) =>
            {
                var m = store.Member(req.QLong("memberId"));
                if (m == null) return Reply.Fail("会员不存在");
                m["sv_isdelete"] = true;
                m["sv_mr_modifier"] = req.Q("sv_mr_modifier");
                return Reply.Ok(true);
            });
            server.MapKey("/api/user/Replacecardno", (req, s) => NewCard(store, req));
            server.MapKey("/api/User/GetAutomaticallyGenerateMemberCode", (req, s) =>
            {
                var code = store.MemberCode.ToString();
                if (req.QBool("plusone")) store.MemberCode++;
                return Reply.Ok(code);
            });
            server.MapKey("/rechargeable", (req, s) => Recharge(store, req, s, false));
            server.MapKey("/rechargeable/AppRecharge", (req, s) => Recharge(store, req, s, true));
            server.MapKey("/rechargeable/QueryMemberRechargeOrder", (req, s) => QueryRecharge(store, req.Q("orderNumber")));
            server.MapKey("/intelligent/GetSavingsList", (req, s) =>
            {
                var id = req.QLong("member_id");
                var rows = store.Recharges.Where(r => Json.Long(r, "member_id") == id).OrderByDescending(r => Json.Long(r, "recharge_id"));
                return Reply.Ok(new JArray(Json.Page(rows, req.QInt("page", 1), 5).Select(r => RechargeRow(store, r))));
            });
            server.MapKey("/Order/GetCouponListByMemberIdOrCouponCode", (req, s) =>
            {
                var memberId = req.Q("memberId");
                var code = req.Q("couponCode");
                var list = store.Coupons.Where(c => !Json.Bool(c, "sv_coupon_used") && ((code.Length > 0 && Json.Str(c, "sv_coupon_code") == code) ||
                                                    (code.Length == 0 && Json.Str(c, "member_id") == memberId)));
                return Reply.Ok(new JArray(list.Select(Json.Copy)));
            });
            server.MapKey("/api/user/GetGetSmsSmsTotal", (req, s) =>
            {
                var id = req.Q("memberId");
                var rows = store.Sms.Where(m => id.Length == 0 || Json.Str(m, "member_id") == id);
                return Reply.Ok(new JArray(Json.Page(rows, req.QInt("pageIndex", 1), req.QInt("pageSize", 100)).Select(Json.Copy)));
            });
        }

        /// <summary>
        /// The paths /api/User/{token} (add with POST, edit with PUT) and /api/user/{memberId}?key=
        /// (get one) share a shape, so Server.Handle sends them here.
        /// </summary>
        public static Reply ByPath(Server server, Request req, string segment)
        {
            var store = server.Store;
            if (req.Method == "GET")
            {
                var session = store.CheckToken(req.Q("key"));
                if (session == null) return Reply.Fail("10003", "令牌失效");
                long id;
                var m = long.TryParse(segment, out id) ? store.Member(id) : null;
                return m == null ? Reply.Fail("会员不存在") : Reply.Ok(MemberRow(store, m));
            }
            // The token is the last path segment here.
            var writer = store.CheckToken(segment);
            if (writer == null) return Reply.Fail("10003", "令牌失效");
            var body = req.JsonObject();
            return req.Method == "PUT" ? Update(store, body) : Add(store, body, writer);
        }

        private static Reply WithKey(Server server, Request req, Func<Session, Reply> f)
        {
            var session = server.Store.CheckToken(req.Q("key"));
            return session == null ? Reply.Fail("10003", "令牌失效") : f(session);
        }

        private static IEnumerable<JObject> ActiveMembers(Store store)
        {
            return store.Members.Where(m => !Json.Bool(m, "sv_isdelete"));
        }

        private static Reply Add(Store store, JObject body, Session session)
        {
            var card = Json.Str(body, "sv_mr_cardno");
            if (card.Length == 0) return Reply.Fail("会员卡号不能为空");
            if (ActiveMembers(store).Any(m => Json.Str(m, "sv_mr_cardno") == card)) return Reply.Fail("会员卡号已存在");
            var phone = Json.Str(body, "sv_mr_mobile");
            if (phone.Length > 0 && ActiveMembers(store).Any(m => Json.Str(m, "sv_mr_mobile") == phone)) return Reply.Fail("手机号已存在");

            var member = Json.Copy(body);
            var id = store.NextId("member");
            member["member_id"] = id;
            member["user_id"] = store.ShopUserId;
            member["sv_mr_adddate"] = Json.Now();
            member["sv_isdelete"] = false;
            foreach (var k in WalletKeys) member[k] = 0;
            member["sv_mw_lastcostdate"] = JValue.CreateNull();
            store.Members.Add(member);

            // The first top-up travels with the new member.
            var money = Json.Num(body, "sv_mrr_money");
            var present = Json.Num(body, "sv_mrr_present");
            if (money > 0 || present > 0)
                Credit(store, member, new JObject
                {
                    { "member_id", id }, { "sv_mrr_money", money }, { "sv_mrr_present", present },
                    { "sv_mrr_payment", Json.Str(body, "sv_mrr_payment") }, { "sv_mrr_type", 0 },
                    { "sv_user_givingtype", body["sv_user_givingtype"] ?? 0 }, { "sv_detail_value", body["sv_detail_value"] ?? 0 },
                    { "sv_mrr_desc", "开卡充值" }, { "operator", Operator(store, session) }
                });
            // AddMember reads the new id as a JSON string.
            return Reply.Ok(id.ToString());
        }

        private static Reply Update(Store store, JObject body)
        {
            var member = store.Member(Json.Long(body, "member_id"));
            if (member == null) return Reply.Fail("会员不存在");
            var card = Json.Str(body, "sv_mr_cardno");
            if (card.Length > 0 && ActiveMembers(store).Any(m => m != member && Json.Str(m, "sv_mr_cardno") == card)) return Reply.Fail("会员卡号已存在");
            var phone = Json.Str(body, "sv_mr_mobile");
            if (phone.Length > 0 && ActiveMembers(store).Any(m => m != member && Json.Str(m, "sv_mr_mobile") == phone)) return Reply.Fail("手机号已存在");
            foreach (var p in body.Properties())
            {
                // Balance, points and top-up fields are the server's: only recharges and
                // settlements move them.
                if (WalletKeys.Contains(p.Name) || p.Name.StartsWith("sv_mrr_") || p.Name == "member_id" || p.Name == "sv_mr_adddate") continue;
                member[p.Name] = p.Value.DeepClone();
            }
            return Reply.Ok(true);
        }

        private static Reply UpdateField(Store store, Request req)
        {
            var member = store.Member(req.QLong("memberId"));
            if (member == null) return Reply.Fail("会员不存在");
            var body = req.JsonObject();
            var name = Json.Str(body, "name");
            if (name.Length == 0 || WalletKeys.Contains(name) || name == "member_id") return Reply.Fail("不能修改该字段");
            member[name] = body["value"]?.DeepClone();
            return Reply.Ok(true);
        }

        /// <summary>Replacecardno: failure codes in values (3 card taken, 2 same card again).</summary>
        private static Reply NewCard(Store store, Request req)
        {
            var body = req.JsonObject();
            var member = store.Member(Json.Long(body, "member_id"));
            if (member == null) return Reply.Fail("会员不存在");
            var card = Json.Str(body, "sv_mr_cardno");
            if (card.Length == 0) return Reply.Fail("卡号不能为空");
            if (Json.Str(member, "sv_mr_cardno") == card) return Reply.Fail(null, 2);
            if (ActiveMembers(store).Any(m => m != member && Json.Str(m, "sv_mr_cardno") == card)) return Reply.Fail(null, 3);
            member["sv_mr_cardno"] = card;
            return Reply.Ok(true);
        }

        private static Reply List(Store store, Request req)
        {
            var search = req.Q("sectkey");
            var card = req.Q("cardno");
            IEnumerable<JObject> rows = ActiveMembers(store);
            if (card.Length > 0) rows = rows.Where(m => Json.Str(m, "sv_mr_cardno") == card);
            if (search.Length > 0)
                rows = rows.Where(m => Json.Str(m, "sv_mr_cardno").Contains(search) || Json.Str(m, "sv_mr_mobile").Contains(search) || Json.Str(m, "sv_mr_name").Contains(search));
            var birthday = req.QInt("birthday");
            if (birthday != 0)
                rows = rows.Where(m =>
                {
                    DateTime b;
                    if (!DateTime.TryParse(Json.Str(m, "sv_mr_birthday"), out b)) return false;
                    return birthday == 1 ? b.Month == DateTime.Today.Month && b.Day == DateTime.Today.Day : b.Month == DateTime.Today.Month;
                });
            var all = rows.ToList();
            var page = Json.Page(all, req.QInt("page", 1), req.QInt("top", 20));
            return Reply.Ok(new JObject { { "rowCount", all.Count }, { "list", new JArray(page.Select(m => MemberRow(store, m))) } });
        }

        private static JObject MemberRow(Store store, JObject m)
        {
            var row = Json.Copy(m);
            row["userName"] = Json.Str(store.UserInfo, "sv_us_name");
            var level = (store.UserConfig["memberlevel"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(l => Json.Long(l, "memberlevel_id") == Json.Long(m, "memberlevel_id"));
            row["sv_ml_name"] = level == null ? "" : Json.Str(level, "sv_ml_name");
            return row;
        }

        /// <summary>
        /// A top-up. The record (sv_memberrechargerecord) names its member by member_id. A wallet
        /// top-up answers the pending message with the order number (a GUID) and waits for
        /// Server.MarkPaid.
        /// </summary>
        private static Reply Recharge(Store store, Request req, Session session, bool wallet)
        {
            var record = req.JsonObject();
            var member = store.Member(Json.Long(record, "member_id"));
            if (member == null) return Reply.Fail("会员不存在");
            record["operator"] = Operator(store, session);
            if (Json.Num(record, "sv_mrr_money") <= 0 && Json.Num(record, "sv_mrr_present") <= 0) return Reply.Fail("充值金额不正确");
            if (!wallet)
            {
                Credit(store, member, record);
                return Reply.Ok(true);
            }
            var orderNumber = Guid.NewGuid().ToString();
            store.Payments.Add(new JObject
            {
                { "orderNumber", orderNumber }, { "kind", "recharge" }, { "paid", false }, { "done", false },
                { "request", Json.Copy(record) }, { "date", Json.Now() }
            });
            return Reply.Fail("等待支付", orderNumber);
        }

        /// <summary>
        /// Who takes a top-up, named as the counters name an order's operator (order_operator) and the
        /// handover report asks for it: the login's employee name, else the shop's short name.
        /// </summary>
        private static string Operator(Store store, Session session)
        {
            var name = session.Account["sv_employee_name"];
            return name != null && name.Type != JTokenType.Null ? (string)name : Json.Str(store.UserInfo, "sv_us_shortname");
        }

        private static Reply QueryRecharge(Store store, string orderNumber)
        {
            var payment = store.Payments.FirstOrDefault(p => Json.Str(p, "orderNumber") == orderNumber && Json.Str(p, "kind") == "recharge");
            if (payment == null) return Reply.Fail("订单不存在");
            if (!Json.Bool(payment, "paid")) return Reply.Fail("等待支付", orderNumber);
            return Reply.Ok(true);
        }

        /// <summary>Server.MarkPaid for a wallet top-up: credits the member once.</summary>
        internal static bool CompletePayment(Store store, string orderNumber)
        {
            var payment = store.Payments.FirstOrDefault(p => Json.Str(p, "orderNumber") == orderNumber && Json.Str(p, "kind") == "recharge");
            if (payment == null || Json.Bool(payment, "paid")) return false;
            payment["paid"] = true;
            var record = (JObject)payment["request"];
            var member = store.Member(Json.Long(record, "member_id"));
            if (member != null) Credit(store, member, record);
            return true;
        }

        private static void Credit(Store store, JObject member, JObject record)
        {
            var before = Json.Num(member, "sv_mw_availableamount");
            var amount = Json.Num(record, "sv_mrr_money") + Json.Num(record, "sv_mrr_present");
            var row = Json.Copy(record);
            row["recharge_id"] = store.NextId("recharge");
            row["member_id"] = Json.Long(member, "member_id");
            row["user_id"] = store.ShopUserId;
            row["sv_mrr_amountbefore"] = before;
            row["sv_mrr_amountafter"] = before + amount;
            row["sv_mrr_state"] = false;
            if (Json.Str(row, "sv_mrr_date").Length == 0 || row["sv_mrr_date"].Type == JTokenType.Null) row["sv_mrr_date"] = Json.Now();
            store.Recharges.Add(row);
            member["sv_mw_availableamount"] = before + amount;
        }

        private static DateTime Date(JObject jo, string key)
        {
            DateTime d;
            return DateTime.TryParse(Json.Str(jo, key), out d) ? d : DateTime.MinValue;
        }

        /// <summary>A recharge row as the lists show it: the record plus the member's card, phone and name, and its operator.</summary>
        private static JObject RechargeRow(Store store, JObject r)
        {
            var row = Json.Copy(r);
            var m = store.Members.FirstOrDefault(x => Json.Long(x, "member_id") == Json.Long(r, "member_id"));
            if (m != null)
            {
                row["sv_mr_cardno"] = Json.Str(m, "sv_mr_cardno");
                row["sv_mr_mobile"] = Json.Str(m, "sv_mr_mobile");
                row["sv_mr_name"] = Json.Str(m, "sv_mr_name");
                row["sv_mw_availableamount"] = Json.Num(m, "sv_mw_availableamount");
            }
            row["sv_employee_name"] = Json.Str(r, "operator");
            return row;
        }

        internal static double StoredValuePaid(JObject order)
        {
            double sum = 0;
            if (Json.Str(order, "order_payment") == "储值卡") sum += Json.Num(order, "order_money");
            if (Json.Str(order, "order_payment2") == "储值卡") sum += Json.Num(order, "order_money2");
            return sum;
        }
    }
}
