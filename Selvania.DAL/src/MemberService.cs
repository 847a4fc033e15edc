/*
 * Wraps the remote member, recharge and coupon endpoints behind static calls that each return a
 * ResultInfo. Every method builds a URL carrying the session token, sends it through a new
 * HttpHelper, and checks two levels of failure. The first is the transport result's IsSucc, whose
 * Msg is copied straight through. The second is the server's own succeed flag, whose error text is
 * prefixed with a fixed message. Only on success is the decoded JSON payload placed in Data and
 * IsSucc set to true. The methods share no state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selvania.Common.Extension;
using Selvania.Common;
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Threading;

namespace Selvania.DAL
{
    /// <summary>
    /// Stateless helper: each call creates its own HttpHelper, so no connection or cache is kept
    /// between requests.
    /// </summary>
    public static class MemberService
    {
        #region 会员管理

        /// <summary>
        /// Pages through members; the tuple's Item1 is the server's total row count and Item2 holds
        /// only the current page.
        /// </summary>
        public static ResultInfo<Tuple<int, List<Member>>> GetMemberList(string token, int pageIndex, int pageSize,
            string search = null, int birthday = 0, string cardNo = null)
        {
            var result = new ResultInfo<Tuple<int, List<Member>>>();

            try
            {
                // The filter keys left empty here are still sent, so the server gets every
                // parameter. A null search or cardNo is interpolated as an empty string.
                var url = $"/api/user/GetMemberList?key={token}&page={pageIndex}&top={pageSize}&dengji=&fenzhu=&liusi=&sectkey={search}&biaoqian=&birthday={birthday}&hasmoney=&range=false&range=0&cardno={cardNo}";
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }

                var res = httpResult.Data;
                // Unlike some methods below, a success with a null payload is still treated as a
                // failure here.
                if (!res.succeed || res.values == null)
                {
                    result.Msg = "查询会员失败" + res.ToErrorMsg();
                    return result;
                }

                // A direct cast, so a payload that is not a JSON object throws
                // InvalidCastException, which the catch below turns into the generic error
                // message.
                var val = (JObject)res.values;
                var totalCount = val.GetValue<int>("rowCount");
                var jArray = val.GetValue<JArray>("list");

                // A missing "list" still counts as success: the caller gets the reported total
                // with an empty list.
                if (jArray == null)
                    result.Data = new Tuple<int, List<Member>>(totalCount, new List<Member>());
                else
                {
                    var members = ModelConvertHelper.ParseJson<Member>(jArray);
                    result.Data = new Tuple<int, List<Member>>(totalCount, members);
                }
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed; callers see only IsSucc unset and the
                // fixed message.
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "查询会员期间，应用程序发生异常";

                return result;
            }

        }

        /// <summary>
        /// Fetches aggregate member counts for the token's account.
        /// </summary>
        public static ResultInfo<MemberStatistics> GetUser_Coutnt(string token)
        {
            var result = new ResultInfo<MemberStatistics>();

            try
            {
                var url = "/api/user/GetUser_Coutnt?key=" + token;
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }

                var res = httpResult.Data;
                if (!res.succeed)
                {
                    result.Msg = "查询会员失败" + res.ToErrorMsg();
                    return result;
                }

                // The payload need not be an object: any other shape, or null, yields a default
                // MemberStatistics and the call still succeeds.
                JObject val = res.values as JObject;
                if (val != null)
                    result.Data = ModelConvertHelper.ParseJson<MemberStatistics>(val);
                else
                    result.Data = new MemberStatistics();

                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "查询会员期间，应用程序发生异常";

                return result;
            }

        }

        /// <summary>
        /// Creates a member. There is no try/catch, so network or conversion exceptions reach the
        /// caller instead of becoming a Msg.
        /// </summary>
        public static ResultInfo<bool> AddMember(string token, Member member)
        {
            var result = new ResultInfo<bool>();

            // The token is appended as a path segment here, not as a key= query parameter.
            var url = "api/User/" + token;
            var content = ModelConvertHelper.SerializeObject(member);
            var httpResult = new HttpHelper().HttpPost<CheckResult>(url, content);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }

            var res = httpResult.Data;
            if (!res.succeed || res.values == null)
            {
                result.Msg = "添加会员失败" + res.ToErrorMsg();
                return result;
            }

            // The server returns the new member's id as the payload; it is converted to int and
            // written back into the passed-in member.
            string member_id = res.values;
            // This mutates the caller's object, so after success member.OnlineId holds the server
            // id.
            member.OnlineId = member_id.ToObject<int>();

            result.IsSucc= result.Data = true;
            return result;
        }

        /// <summary>
        /// Same path and body shape as AddMember, but sent as PUT through HttpPost's third
        /// argument; the payload is not inspected.
        /// </summary>
        public static ResultInfo<bool> UpdateMember(string token, Member member)
        {
            var result = new ResultInfo<bool>();

            var url = "api/User/" + token;
            var content = ModelConvertHelper.SerializeObject(member);
            var httpResult = new HttpHelper().HttpPost<CheckResult>(url, content, "PUT");
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }

            var res = httpResult.Data;
            if (!res.succeed)
            {                        
                result.Msg = "更新会员信息失败" + res.ToErrorMsg();
                return result;
            }               

            result.IsSucc = result.Data= true;
            return result;
        }

        //更新会员的某一属性
        public static ResultInfo<bool> UpdateMember<T>(string token, long member_id, string name, T value)
        {
            // Updates a single field: UpdateMember(token, 5, "x", 10) posts to memberId=5 with the
            // body {"name":"x","value":10}.
            var result = new ResultInfo<bool>();

            var url = $"api/User/Updatememberregister?key={token}&memberId={member_id.ToString()}";
            // The anonymous type's property names become the JSON keys "name" and "value". This
            // uses JsonConvert directly rather than ModelConvertHelper.SerializeObject.
            var content = Newtonsoft.Json.JsonConvert.SerializeObject(new { name, value});
            var httpResult = new HttpHelper().HttpPost<CheckResult>(url, content);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }

            var res = httpResult.Data;
            if (!res.succeed)
            {
                result.Msg = "更新会员信息失败" + res.ToErrorMsg();
                return result;
            }

            result.IsSucc = result.Data = true;
            return result;
        }

        /// <summary>
        /// Deletion is a POST with an empty body; every argument travels in the query string, and a
        /// null modifier is sent as an empty value.
        /// </summary>
        public static ResultInfo<bool> Delete(string token, long member_id, string user_id, string modifier = null)
        {
            var result = new ResultInfo<bool>();

            var url = $"/api/user/DeleteMember?key={token}&memberId={member_id.ToString()}&userId={user_id}&sv_mr_modifier={modifier}";
            var httpResult = new HttpHelper().HttpPost<CheckResult>(url, string.Empty);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }

            var res = httpResult.Data;
            if (!res.succeed)
            {
                result.Msg = "删除会员失败" + res.ToErrorMsg();
                return result;
            }

            result.IsSucc = result.Data = true;
            return result;
        }

        /// <summary>
        /// Posts the whole member to replace its card number.
        /// </summary>
        public static ResultInfo<bool> Reissue(string token, Member member)
        {
            var result = new ResultInfo<bool>();

            var url = "api/User/Replacecardno?key=" + token;
            var content = ModelConvertHelper.SerializeObject(member);
            var httpResult = new HttpHelper().HttpPost<CheckResult>(url, content);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }

            var res = httpResult.Data;
            if (!res.succeed)
            {                  
                // The callback reads errmsg as an integer code. Codes 3, 2, -2 and -3 map to
                // specific messages, and any other code yields null.
                result.Msg = "补卡失败" + res.ToErrorMsg(null, errmsg =>
                {
                    switch (errmsg.ToObject<int>())
                    {
                        case 3: return "此卡号已存在,请查询卡号信息重新操作补卡";
                        case 2: return "此卡无效,当前会员已补过此卡号，请重新补卡";
                        case -2: return "你没有该操作权限";
                        case -3: return "当前会员不支持跨店操作";
                        default: return null;
                    }
                });
                return result;
            }

            result.IsSucc = result.Data = true;
            return result;
        }
            
        #endregion

        #region 会员充值

        /// <summary>
        /// Posts a recharge. QR-style payments may finish asynchronously, so they can block this
        /// thread for about 30 seconds while the order status is polled.
        /// </summary>
        public static ResultInfo<bool> Recharge(string token, sv_memberrechargerecord recharge)
        {
            var result = new ResultInfo<bool>();
            // Only these two exact payment strings take the app-payment route and may be polled;
            // any other value, including null, goes to the plain endpoint.
            var wxzfb = (recharge.sv_mrr_payment == "微信" || recharge.sv_mrr_payment == "支付宝");

            var url = $"{(wxzfb ? "/rechargeable/AppRecharge" : "/rechargeable")}?key={token}";
            var content = JsonConvert.SerializeObject(recharge);
            var httpResult = new HttpHelper().HttpPost<CheckResult>(url, content);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }

            var res = httpResult.Data;
            // Polling starts only when every test passes. The payment was an app payment and the
            // server reported failure. Its errmsg is one of the four "waiting for buyer" texts,
            // and the payload is a string that parses as a Guid. That string is used as the order
            // number.
            if (wxzfb && !res.succeed && res.errmsg is string message && res.values is string guidStr &&
                Guid.TryParse(guidStr, out Guid guid) && new[] { "待买家支付","等待支付","正在等待用户确认","需要用户输入支付密码" }.Contains(message))
                SpinWait.SpinUntil(()=> 
                {
                    // The lambda captures res, url and httpResult and reassigns them. On return,
                    // res holds the last status seen, whether polling ended by success, transport
                    // failure or timeout.
                    if (res.succeed)
                        return true;
                    // On the first pass res.succeed is still false, so the order is queried at
                    // once. barCodePay is always True here because polling requires the
                    // app-payment route.
                    url = $"/rechargeable/QueryMemberRechargeOrder?key={token}&orderNumber={guidStr}&barCodePay={wxzfb}";
                    httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                    if (!httpResult.IsSucc)
                    {
                        // A transport failure ends polling. The HTTP message is stored as the
                        // server error while succeed stays false, so it falls into the failure
                        // branch below.
                        res.errmsg = httpResult.Msg;
                        return true;
                    }
                    res = httpResult.Data;
                    // SpinUntil calls this again with no fixed delay between queries until it
                    // returns true or 30000 ms pass. On timeout, res is the last pending response,
                    // which is reported as a payment failure.
                    return false;
                }, 30000);

            // This check covers both the direct response and the final polled response.
            if (!res.succeed)
            {
                result.Msg = "支付失败" + res.ToErrorMsg();
                return result;
            }


            result.IsSucc = result.Data = true;
            return result;
        }
        #endregion

        #region 消费管理

        /// <summary>
        /// Lists one member's recharge history for the given page.
        /// </summary>
        public static ResultInfo<List<intellitop_up>> GetSavingsList(string token, long member_id, string user_id, int page)
        {
            var result = new ResultInfo<List<intellitop_up>>();

            try
            {
                var url = $"/intelligent/GetSavingsList?key={token}&member_id={member_id.ToString()}&user_id={user_id}&page={page.ToString()}";
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }

                var res = httpResult.Data;
                if (!res.succeed)
                {
                    result.Msg = "获取会员充值失败" + res.ToErrorMsg();
                    return result;
                }

                // Any payload that is not a JSON array, including null, becomes an empty list and
                // still counts as success.
                var jArray = res.values as JArray;
                if (jArray != null)
                    result.Data = jArray.ToObject<List<intellitop_up>>();
                else
                    result.Data = new List<intellitop_up>();

                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "获取会员充值记录期间，应用程序发生异常";

                return result;
            }
        }

        #endregion

        #region 通用接口

        /// <summary>
        /// 根据会员编号获取会员信息
        /// </summary>
        /// <param name="token"></param>
        /// <param name="memberId"></param>
        /// <returns></returns>
        public static ResultInfo<Member> GetMemberById(string token, long memberId)
        {
            // The member id goes in the URL path and the token in the query.
            var result = new ResultInfo<Member>();

            try
            {
                var url = $"/api/user/{memberId}?key={token}";
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }

                var res = httpResult.Data;
                if (!res.succeed || res.values == null)
                {
                    result.Msg = "查询会员失败" + res.ToErrorMsg();
                    return result;
                }

                // The payload is passed on even if it is not a JSON object, in which case
                // ParseJson receives null.
                JObject val = res.values as JObject;
                result.Data = ModelConvertHelper.ParseJson<Member>(val);

                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "查询会员期间，应用程序发生异常";

                return result;
            }

        }

        /// <summary>
        /// 获取会员优惠券信息
        /// </summary>
        /// <param name="token"></param>
        /// <param name="member_id"></param>
        /// <returns></returns>
        public static ResultInfo<List<CouponModel>> GetCouponListByMemberIdOrCouponCode(string token, long member_id, string couponCode = null, int queryType = 0)
        {

            // Looks up coupons by member id or coupon code, with queryType passed through
            // unchanged.
            var result = new ResultInfo<List<CouponModel>>();

            try
            {
                var url = $"/Order/GetCouponListByMemberIdOrCouponCode?key={token}&memberId={member_id}&couponCode={couponCode}&queryType={queryType}";
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }

                var res = httpResult.Data;
                if (!res.succeed)
                {
                    result.Msg = "查询优惠券失败" + res.ToErrorMsg();
                    return result;
                }


                // The payload is assigned straight to a JArray, so the conversion happens here at
                // run time. A non-array payload throws and is caught below.
                JArray jArray = res.values;
                // Unlike the other list methods, an empty result is reported as a failure with a
                // "no coupons found" message, so callers cannot tell it from an error by IsSucc
                // alone.
                if (jArray == null || !jArray.HasValues)
                {
                    result.Msg = "没有查询到优惠券";
                    return result;
                }

                result.Data = jArray.ToObject<List<CouponModel>>();
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "查询优惠券期间，应用程序发生异常";

                return result;
            }
        }

        #endregion

        #region 自动生成会员编号

        /// <summary>
        /// Asks the server for the next member code. isAdded is interpolated as "True" or "False"
        /// in the plusone parameter.
        /// </summary>
        public static ResultInfo<string> GetAutomaticallyGenerateMemberCode(string token, bool isAdded)
        {
            var result = new ResultInfo<string>();

            var url = $"/api/User/GetAutomaticallyGenerateMemberCode?key={token}&plusone={isAdded}";
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }

            var res = httpResult.Data;
            if (!res.succeed || res.values == null)
            {
                result.Msg = "获取会员卡号失败" + res.ToErrorMsg();
                return result;
            }

            // The payload is returned as its string form whatever its JSON type; there is no
            // try/catch, so exceptions propagate.
            result.Data = res.values.ToString();
            result.IsSucc = true;
            return result;
        }
        #endregion

        #region 充值记录

        /// <summary>
        /// Fetches recharge totals. The day value and the optional filters go into the query
        /// together, and each null filter is sent as an empty value.
        /// </summary>
        public static ResultInfo<RechargeStatistics> GetRechargeStatistics(string token, int day,
            string beginDate = null, string endDate = null, string payway = null,
            string type = null, string memberSearch = null)
        {
            var result = new ResultInfo<RechargeStatistics>();

            try
            {
                var url = $"/intelligent/getSumtop_up_new?key={token}&day={day}&date={beginDate}&date2={endDate}&zhifu={payway}&jilu={type}&keys={memberSearch}";
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }

                var res = httpResult.Data;
                if (!res.succeed)
                {
                    result.Msg = "查询会员充值统计信息失败" + res.ToErrorMsg();
                    return result;
                }

                JObject val = res.values as JObject;
                // A non-object or missing payload yields a default RechargeStatistics with
                // success, matching GetUser_Coutnt.
                if (val != null)
                    result.Data = ModelConvertHelper.ParseJson<RechargeStatistics>(val);
                else
                    result.Data = new RechargeStatistics();

                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "查询会员充值统计信息期间，应用程序发生异常！";

                return result;
            }
        }

        /// <summary>
        /// Same paging shape as GetMemberList, with extra member and user filters, but it targets
        /// the recharge list endpoint.
        /// </summary>
        public static ResultInfo<Tuple<int, List<Member>>> GetRechargeRecords(string token, int pageIndex, int day,
        string beginDate = null, string endDate = null, string payway = null,
        string type = null, string memberSearch = null, string memberId = null, string userId = null)
        {
            var result = new ResultInfo<Tuple<int, List<Member>>>();

            try
            {
                var url = $"/intelligent/GetSavingsList_new?key={token}&day={day}&date={beginDate}&date2={endDate}&zhifu={payway}&jilu={type}&keys={memberSearch}&page={pageIndex}&member_id={memberId}&user_id={userId}";
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }

                var res = httpResult.Data;
                if (!res.succeed || res.values == null)
                {
                    result.Msg = "查询会员充值列表失败" + res.ToErrorMsg();
                    return result;
                }

                JObject val = (JObject)res.values;

                // This endpoint names its fields "total" and "dataList", not the "rowCount" and
                // "list" read by GetMemberList.
                var totalCount = val.GetValue<int>("total");
                var jArray = val.GetValue<JArray>("dataList");

                if (jArray == null)
                    result.Data = new Tuple<int, List<Member>>(totalCount, new List<Member>());
                else
                {
                    // Each recharge row is parsed into a Member, so only fields that Member maps
                    // are kept.
                    var members = ModelConvertHelper.ParseJson<Member>(jArray);
                    result.Data = new Tuple<int, List<Member>>(totalCount, members);
                }
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "查询会员充值列表期间，应用程序发生异常！";

                return result;
            }
        }

        /// <summary>
        /// Cancels one recharge record by id with an empty-body POST, outside any try/catch.
        /// </summary>
        public static ResultInfo<bool> UndoRecharge(string token, long record_id)
        {
            var result = new ResultInfo<bool>();

            var url = $"/rechargeable/Post_cancelto_up?key={token}&id={record_id}";
            var httpResult = new HttpHelper().HttpPost<CheckResult>(url, string.Empty);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }

            var res = httpResult.Data;
            if (!res.succeed)
            {
                result.Msg = "撤销失败" + res.ToErrorMsg();
                return result;
            }

            // Only IsSucc is set; Data keeps its default, so callers must test IsSucc rather than
            // Data.
            result.IsSucc = true;
            return result;
        }

        #endregion
    }
}
