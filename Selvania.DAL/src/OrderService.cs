/*
 * Handles order work for a catering point-of-sale client: accepting, cancelling, refunding and
 * dispatching delivery orders, managing held table orders, and fetching orders waiting to print.
 * Most methods build a relative URL with the session token as key, call HttpHelper, and wrap the
 * answer in a ResultInfo. Each remote call can fail in two ways: a transport failure copies
 * HttpHelper's Msg, and a CheckResult with succeed false gets a Chinese prefix plus ToErrorMsg().
 * Held orders are also cached in a local SQLite store: GetGuandanmModelByTableId writes rows in
 * the background, the offline methods read them back, and UpdateIsAntiSettlementOrdersOffline
 * clears their IsDeleted flag.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using static Selvania.Common.Global;
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;

namespace Selvania.DAL
{
    /// <summary>
    /// 订单相关的服务
    /// </summary>
    public static class OrderService
    {
        /// <summary>
        /// Fetches one page of in-store online orders filtered by distribution status, and returns
        /// the rows with the server's total row count.
        /// </summary>
        public static ResultInfo<Tuple<List<SettleOfOrder>, int>> GetCateringOnlineOrderPageListByUserId(string token, int status, int pageIndex, int pageSize)
        {
            // Created first so that every exit, including the catch block, returns this same
            // object; on failure only Msg is filled in.
            var result = new ResultInfo<Tuple<List<SettleOfOrder>, int>>();
            try
            {
                // The token travels in the query string, while all filters and paging go in the
                // JSON body posted below.
                var url = "/api/OnlineOrder/GetCateringOnlineOrderPageListByUserId?key=" + token;
                // Only status, pageIndex and pageSize come from the caller; the four other filters
                // are always -1. The keys are sent exactly as written, camelCase for paging and
                // PascalCase for most filters, so a rename here changes what the server receives.
                var _params = new JObject
                {
                    {"pageIndex",pageIndex },
                    {"pageSize",pageSize },
                    {"queryDayType",-1},
                    {"DistributionStatus",status},
                    {"DistributionType",-1 },
                    {"OnlinePayType",-1 },
                    {"OnlinePaymentStatus",-1 },
                };
                // A false IsSucc here means the HTTP exchange itself failed, before any verdict
                // from the server could be read; its Msg is passed through unchanged.
                var httpResult = new HttpHelper().HttpPost<CheckResult>(url, JsonConvert.SerializeObject(_params));
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }
                var checkResult = httpResult.Data;
                // The server answered but refused; its error text is appended to a fixed prefix so
                // the user sees both.
                if (!checkResult.succeed)
                {
                    result.Msg = "获取店内订单失败" + checkResult.ToErrorMsg();
                    return result;
                }
                // On success the server puts the total row count in errmsg, not in values. For
                // example, errmsg "37" with pageSize 10 means four pages. A non-numeric errmsg
                // makes the conversion throw, and the call ends in the catch block.
                var total = Convert.ToInt32(checkResult.errmsg);
                // Going through object lets the as-cast below test the runtime type, so a null or
                // non-array values gives null instead of throwing.
                object obj = checkResult.values;
                var arr = obj as JArray;
                if (arr != null)
                {
                    // Each row is read as without_list and then projected through ToSettleOfOrder,
                    // so callers only see SettleOfOrder, the same type the held-order methods
                    // return.
                    var data = arr.ToObject<List<without_list>>().Select(q => q.ToSettleOfOrder()).ToList();
                    result.Data = new Tuple<List<SettleOfOrder>, int>(data, total);
                }
                else
                {
                    // A missing or non-array values still counts as success: the page is empty but
                    // the total parsed from errmsg is kept.
                    result.Data = new Tuple<List<SettleOfOrder>, int>(new List<SettleOfOrder>(), total);
                }
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                // The exception details go only to the log; the caller gets a fixed message and
                // IsSucc stays unset.
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "获取订单数据期间，程序发生错误";
                return result;
            }
        }

        /// <summary>
        /// 根据条件分页获取外卖订单
        /// </summary>
        /// <param name="token"></param>
        /// <param name="type">-1全部 0自配送 1快送</param>
        /// <param name="status">订单状态 美团详见：https://developer.waimai.meituan.com/doc/api/orderStatusEnum  饿了么https://open-be.ele.me/#/documents/api</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static ResultInfo<Tuple<List<OrderListExtendModel>, int>> GetTakeOutFoodOrderPageListByUserId(string token, int status,int type, int pageIndex, int pageSize)
        {
            // Same envelope pattern as the in-store page query, but sent as a GET with every
            // filter in the query string.
            var result = new ResultInfo<Tuple<List<OrderListExtendModel>, int>>();
            try
            {
                // The query is built in a fixed parameter order from each value's text form. The
                // search string and date range are always sent empty, and queryDayType is always
                // -1.
                var s = new StringBuilder();
                s.Append("/api/TakeOutFood/GetTakeOutPageList?key=" + token);
                s.Append("&takeOutFoodType="+type);
                // The status argument is sent under the name meiTuanStatus, whatever value type
                // carries.
                s.Append("&meiTuanStatus=" + status);
                s.Append("&pageIndex=" + pageIndex);
                s.Append("&pageSize=" + pageSize);
                s.Append("&seachStr=");
                s.Append("&queryDayType=-1");
                s.Append("&beginDate=");
                s.Append("&endDate=");
                // GET here, unlike the POST with a JSON body used by
                // GetCateringOnlineOrderPageListByUserId.
                var httpResult = new HttpHelper().HttpGet<CheckResult>(s.ToString());
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    result.Msg = "获取订单失败" + checkResult.ToErrorMsg();
                    return result;
                }
                // As in the in-store query, errmsg carries the total row count on success; a
                // non-numeric value throws into the catch block.
                var total = Convert.ToInt32(checkResult.errmsg);
                object obj = checkResult.values;
                var arr = obj as JArray;
                if (arr != null)
                {
                    // Rows are deserialized straight into OrderListExtendModel with no conversion
                    // step.
                    var data = arr.ToObject<List<OrderListExtendModel>>();
                    result.Data = new Tuple<List<OrderListExtendModel>, int>(data, total);
                }
                else
                {
                    // A null or non-array values gives an empty page but keeps the total and
                    // reports success.
                    result.Data = new Tuple<List<OrderListExtendModel>, int>(new List<OrderListExtendModel>(), total);
                }
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "获取订单数据期间，程序发生错误";
                return result;
            }
        }
        /// <summary>
        /// 根据外卖订单Id获取API详细信息
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public static ResultInfo<TakeOutFoodOrderInfoAPIModel> GetTakeOutFoodAPIInfoByOrderId(string token, long orderId, int order_source)
        {
            // Reads the delivery platform's detail record for one order and tags it with the
            // caller's source code.
            var result = new ResultInfo<TakeOutFoodOrderInfoAPIModel>();
            try
            {
                // Only token and orderId reach the server; order_source is never sent and is
                // applied locally after parsing.
                var url = $"api/TakeOutFood/GetQueryOrderInfoById?key={token}&orderId={orderId}";
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }

                var checkResult = httpResult.Data;
                // A server refusal and a success with null values both produce the same message,
                // saying the delivery platform has deleted the order. ToErrorMsg is not consulted,
                // so the server's own reason is not shown here.
                if (!checkResult.succeed || checkResult.values == null)
                {
                    result.Msg = "外卖平台已经把该订单删除";
                    return result;
                }

                // The hard cast expects values to be a JSON object; an array or scalar throws and
                // is reported through the catch block with the generic read-error message.
                var target = (JObject)checkResult.values;
                result.Data = target.ToObject<TakeOutFoodOrderInfoAPIModel>();
                // Overwrites whatever source value came back from the API with the caller's
                // order_source, so callers choose the value stored on the model.
                result.Data.sv_order_source = order_source;//API 接口默认为0 1为线上平台形成的
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "读取外卖详情信息期间，程序发生错误";
                return result;
            }
        }

        /// <summary>
        /// 操作配送状态配送骑士还未到店取餐(只有自配送骑士需要操作骑手实际配送状态）
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderId"></param>
        /// <param name="operateType">操作类型: 0为配送骑士还未到店取餐、1为已取餐</param>
        /// <returns></returns>
        public static ResultInfo<bool> HandleCateringOrderDeliverGoodsByOrderId(string token, long orderId, int operateType = 0)
        {
            // This method has no try/catch, so an exception raised while calling HttpHelper
            // reaches the caller instead of being turned into Msg.
            var result = new ResultInfo<bool>();
            // operateType defaults to 0 and is forwarded unchecked; the doc comment gives 0 and 1
            // as the meaningful values.
            var url = string.Format("/api/OnlineOrder/HandleCateringOrderDeliverGoodsByOrderId?key={0}&orderId={1}&operateType={2}", token, orderId, operateType);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    result.Msg = "操作失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    // Success sets only IsSucc; Data is never assigned here, so callers must test
                    // IsSucc, not Data.
                    result.IsSucc = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 外卖接单
        /// </summary>
        /// <param name="token"></param>
        /// <param name="dataType"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public static ResultInfo<bool> ConfirmOrderByOrderId(string token, EnumTakeOutFoodConfig dataType, string orderId)
        {
            var result = new ResultInfo<bool>();
            // string.Format writes dataType as the enum member's name, not its number, so the
            // server receives the name text in the dataType parameter.
            var url = string.Format("/api/TakeOutFood/ConfirmOrderByOrderId?orderId={0}&dataType={1}&key={2}",  orderId, dataType, token);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    // A refusal gets the generic 操作失败 prefix followed by the server's error text
                    // from ToErrorMsg.
                    result.Msg = "操作失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    // Data stays unassigned on success; IsSucc is the only success signal.
                    result.IsSucc = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 外卖取消订单
        /// </summary>
        /// <param name="token"></param>
        /// <param name="dataType"></param>
        /// <param name="orderId"></param>
        /// <param name="reasonCode"></param>
        /// <param name="remark"></param>
        /// <returns></returns>
        public static ResultInfo<bool> CancelOrderByOrderId(string token, EnumTakeOutFoodConfig dataType, string orderId,string reasonCode,string remark)
        {
            var result = new ResultInfo<bool>();
            // reasonCode and remark are passed through as given, and a null argument formats as an
            // empty value. dataType goes in as the enum member name.
            var url = string.Format("/api/TakeOutFood/CancelOrderByOrderId?orderId={0}&reasonCode={1}&dataType={2}&remark={3}&key={4}", orderId, reasonCode, dataType, remark, token);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    result.Msg = "操作失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    // Like the other delivery actions, success sets IsSucc only and no exception
                    // handling wraps the call.
                    result.IsSucc = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 更新配送骑士的小费金额
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderId"></param>
        /// <param name="tipAmount"></param>
        /// <returns></returns>
        public static ResultInfo<bool> UpdateZbDispatchTipByOrderId(string token, long orderId, double tipAmount)
        {
            var result = new ResultInfo<bool>();
            // tipAmount is a double, and string.Format renders it with the current culture's
            // decimal separator; for example 2.5 appears as "2.5" only where that separator is a
            // period.
            var url = string.Format("/api/TakeOutFood/UpdateZbDispatchTipByOrderId?orderId={0}&tipAmount={1}&key={2}",  orderId, tipAmount, token);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    // The server's refusal text is appended to the generic failure prefix.
                    result.Msg = "操作失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    result.IsSucc = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 同意退款
        /// dataType平台类型 example：
        ///1 饿了么
        ///2 美团
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public static ResultInfo<bool> AgreeRefundByOrderId(string token, EnumTakeOutFoodConfig dataType, string orderId,string reason)
        {
            var result = new ResultInfo<bool>();
            // The placeholders follow the query's parameter order, not the signature's: dataType,
            // orderId, reason, then key. A null reason becomes an empty value.
            var url = string.Format("/api/TakeOutFood/AgreeRefundByOrderId?dataType={0}&orderId={1}&reason={2}&key={3}", dataType, orderId, reason, token);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    result.Msg = "操作失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    result.IsSucc = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 外卖不同意取消（驳回退款）
        /// </summary>
        /// <param name="token"></param>
        /// <param name="dataType"></param>
        /// <param name="orderId"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public static ResultInfo<bool> RejectRefundByOrderId(string token, EnumTakeOutFoodConfig dataType, string orderId, string reason)
        {
            var result = new ResultInfo<bool>();
            // Same request shape as AgreeRefundByOrderId; only the endpoint differs, so both must
            // keep matching parameter names if the server changes.
            var url = string.Format("/api/TakeOutFood/RejectRefundByOrderId?dataType={0}&orderId={1}&reason={2}&key={3}", dataType, orderId, reason, token);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    // Failure text follows the shared 操作失败 prefix convention.
                    result.Msg = "操作失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    result.IsSucc = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 呼叫配送（回调）
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderId"></param>
        /// <param name="fee"></param>
        /// <returns></returns>
        public static ResultInfo<bool> EleMeCallDelivery(string token,string orderId,int fee)
        {
            var result = new ResultInfo<bool>();
            // fee is an int, so it is always sent with no fractional part; this call carries no
            // dataType.
            var url = string.Format("/api/TakeOutFood/EleMeCallDelivery?orderId={0}&fee={1}&key={2}",   orderId, fee, token);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    result.Msg = "操作失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    result.IsSucc = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 发起专送订单运力配送
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderId"></param>
        /// <param name="shippingFee"></param>
        /// <param name="tipAmount"></param>
        /// <returns></returns>
        public static ResultInfo<bool> PrepareZbDispatchByOrderId(string token, long orderId,double shippingFee,double tipAmount)
        {
            var result = new ResultInfo<bool>();
            // The slots are filled out of signature order: tipAmount fills slot 1 and shippingFee
            // slot 2, which matches the names in the query. Swapping the arguments would send each
            // amount under the other's name.
            var url = string.Format("/api/TakeOutFood/PrepareZbDispatchByOrderId?orderId={0}&tipAmount={1}&shippingFee={2}&key={3}", orderId, tipAmount, shippingFee, token);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    // Server refusal text is appended after the prefix, as in the other delivery
                    // actions.
                    result.Msg = "操作失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    result.IsSucc = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 专送骑士抢单
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public static ResultInfo<bool> DispatchShipByOrderId(string token, long orderId)
        {
            var result = new ResultInfo<bool>();
            // Takes only the order id and token; the order is identified by its numeric id, unlike
            // the string ids used by the accept and cancel calls.
            var url = string.Format("/api/TakeOutFood/DispatchShipByOrderId?orderId={0}&key={1}", orderId, token);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    result.Msg = "操作失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    result.IsSucc = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 自配送发货
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderId"></param>
        /// <param name="courierName"></param>
        /// <param name="courierPhone"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static ResultInfo<bool> DeliveringOrderByOrderId(string token,string orderId,string courierName,string courierPhone, EnumTakeOutFoodConfig dataType= EnumTakeOutFoodConfig.Null)
        {
            var result = new ResultInfo<bool>();
            // With the default dataType the URL carries the text of the Null member's name. A null
            // courierName or courierPhone formats as an empty value.
            var url = string.Format("/api/TakeOutFood/DeliveringOrderByOrderId?orderId={0}&courierName={1}&dataType={2}&courierPhone={3}&key={4}",  orderId, courierName, dataType, courierPhone, token);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    result.Msg = "操作失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    // Success sets IsSucc only; Data stays unassigned.
                    result.IsSucc = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 取消配送
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderId"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static ResultInfo<bool> CancelDispatchByOrderId(string token,string orderId, EnumTakeOutFoodConfig dataType = EnumTakeOutFoodConfig.Null)
        {
            var result = new ResultInfo<bool>();
            // Same default as DeliveringOrderByOrderId: leaving dataType out sends the Null
            // member's name.
            var url = string.Format("/api/TakeOutFood/CancelDispatchByOrderId?orderId={0}&dataType={1}&key={2}",  orderId, dataType, token);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    result.Msg = "操作失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    result.IsSucc = true;
                    return result;
                }
            }
        }

        /// <summary>
        /// Loads one order by id from the Order controller and returns it converted from order_list
        /// to SettleOfOrder.
        /// </summary>
        public static ResultInfo<SettleOfOrder> GetOrderListByOrderId(string token, long orderId)
        {
            var result = new ResultInfo<SettleOfOrder>();
            try
            {
                // This route sits outside the api/ prefix and names the id order_id.
                var url = $"/Order/GetOrderListByOrderId?key={token}&order_id={orderId}";
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }
                var checkResult = httpResult.Data;
                // A refusal and a success with null values both count as failure; the message
                // includes whatever ToErrorMsg reports.
                if (!checkResult.succeed || checkResult.values == null)
                {
                    result.Msg = "查询订单信息失败" + checkResult.ToErrorMsg();
                    return result;
                }
                // values must be a JSON object here; anything else throws during the cast and is
                // turned into the generic message by the catch block.
                var target = (JObject)checkResult.values;
                // Deserialized as order_list, unlike the in-store page query, which reads
                // without_list rows before the same ToSettleOfOrder conversion.
                result.Data = target.ToObject<order_list>().ToSettleOfOrder();
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "查询订单信息期间，应用程序发生错误";
                return result;
            }
        }

        /// <summary>
        /// 获取挂单列表
        /// </summary>
        /// <param name="token">key</param>
        /// <param name="isAntiSettlement">true反结账单 false正常单</param>
        /// <param name="PageSize">分页大小</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="tableId">桌台标识，只有当isAntiSettlement=false时生效</param>
        /// <param name="selectType">-1全部状态 0未完成 1：已完成</param>
        /// <returns>value = count(总记录数)、 data ( 具体挂单数据集）</returns>
        public static ResultInfo<Tuple<int, List<without_list>>> GetWithoutList(string token, bool isAntiSettlement, int PageSize, int pageIndex, long tableId = 0, int selectType = -1)
        {
            // Pages through held orders, normal or anti-settlement, optionally filtered by table
            // and completion state.
            var result = new ResultInfo<Tuple<int, List<without_list>>>();
            try
            {
                // isAntiSettlement is interpolated as True or False. The current page goes under
                // the name page, and tableId 0 and selectType -1 are the defaults when the caller
                // leaves them out.
                var url = $"/Order/GetguandanTwo?key={token}&isAntiSettlement={isAntiSettlement}&tableId={tableId}&pageSize={PageSize}&page={pageIndex}&selectType={selectType}";
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }
                var checkResult = httpResult.Data;
                // A null values is a failure here, unlike the order page queries, which accept it
                // as an empty page.
                if (!checkResult.succeed || checkResult.values == null)
                {
                    result.Msg = "获取挂单列表失败" + checkResult.ToErrorMsg();
                    return result;
                }
                var target = (JObject)checkResult.values;
                // values holds an object with Total and DataList, not a bare array with the count
                // in errmsg as the order page queries use.
                var data = target.ToObject<CommonResultModel<without_list>>();
                // The tuple puts the count first and the list second, the reverse of the order
                // page methods above; callers must read Item1 as the total.
                result.Data = new Tuple<int, List<without_list>>(data.Total, data.DataList);
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "获取挂单列表期间，应用程序发生错误";
                return result;
            }
        }

        /// <summary>
        /// Fetches the held order for a table and held-list id, returns it as SettleOfOrder, and
        /// caches it in the local database on a worker thread.
        /// </summary>
        public static ResultInfo<SettleOfOrder> GetGuandanmModelByTableId(string token, long tableId, long withoutListId)
        {
            var result = new ResultInfo<SettleOfOrder>();
            try
            {
                // Both ids are turned into strings before formatting, and queryType is always 0.
                var url = string.Format("/Order/GetGuandanmModelByTableId?key={0}&tableId={1}&withoutListId={2}&queryType=0", token, tableId.ToString(), withoutListId.ToString());
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }

                var checkResult = httpResult.Data;
                // A refusal or a null values ends the call with a failure message; no local cache
                // write is queued in that case.
                if (!checkResult.succeed || checkResult.values == null)
                {
                    result.Msg = "获取挂单失败" + checkResult.ToErrorMsg();
                    return result;
                }

                var target = (JObject)checkResult.values;
                // values must be a JSON object shaped as without_list; the conversion to
                // SettleOfOrder happens before anything is cached.
                result.Data = target.ToObject<without_list>().ToSettleOfOrder();
                result.IsSucc = true;
                // The cache write is queued after the result is marked successful and is not
                // awaited. The caller gets back the same SettleOfOrder instance that the worker
                // later changes when it fills ProductsJson.
                ThreadHelper.QueueUserWorkItem((SettleOfOrder state) => {
                    // The local table stores the line items as one JSON string; the offline
                    // readers deserialize ProductsJson back into Products.
                    state.ProductsJson = JsonConvert.SerializeObject(state.Products);
                    // Rows match on the current user and table, and on a WithoutListId that is
                    // either 0 or equal to the order's, so a row saved before the list had an id
                    // is updated too. For example, WithoutListId 88 and TableId 5 update table 5's
                    // rows with WithoutListId 0 or 88. Global.Setting.User is read when the worker
                    // runs.
                    DataHelper.UpdateDatabase(state, q => q.UserId == Global.Setting.User.UserId && (q.WithoutListId == 0 || q.WithoutListId == state.WithoutListId) && q.TableId == state.TableId);
                },result.Data);
                return result;
            }
            catch (Exception ex)
            {
                // Only exceptions thrown before the work item is queued reach this block; failures
                // inside the queued work happen on another thread.
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "获取挂单期间，应用程序发生错误";
                return result;
            }
        }

        /// <summary>
        /// 获取站点已经保存的挂单
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static ResultInfo<SettleOfOrder> GetGuandanmModelByTableIdOffline(CateringTable table)
        {
            // Reads the locally cached held order that GetGuandanmModelByTableId stored, for use
            // without a server round trip.
            var result = new ResultInfo<SettleOfOrder>();
            try
            {
                // The Database is disposed before ProductsJson is parsed, so only the entity fetch
                // holds the connection.
                using (var db = new Database())
                {
                    // table.Status picks the branch. A table in TableStatus.待结账 looks for an
                    // anti-settlement row still flagged IsDeleted; any other status looks for a
                    // normal row, by WithoutListId when the table has no OnlineId and by TableId
                    // equal to OnlineId otherwise. Example: status not 待结账, OnlineId 0,
                    // WithoutListId 42 matches the normal row with WithoutListId 42.
                    var query = db.Set<SettleOfOrder>().Where(q => q.UserId == Global.Setting.User.UserId && (table.Status == (int)TableStatus.待结账 ? q.IsAntiSettlement && q.IsDeleted : (!q.IsAntiSettlement && (table.OnlineId == 0 ? q.WithoutListId == table.WithoutListId : q.TableId == table.OnlineId))));
                    // If several rows match, FirstOrDefault returns one of them with no ordering
                    // applied.
                    result.Data = query.FirstOrDefault();
                }
                // No match is an ordinary failure with a message, not an exception.
                if (result.Data == null)
                    result.Msg = "不存在挂单";
                else
                {
                    // ProductsJson was written by the background save; the parsed items are
                    // appended to Products, so anything already in that collection is kept.
                    var _products = JsonConvert.DeserializeObject<List<SettleOfProduct>>(result.Data.ProductsJson);
                    foreach (var item in _products)
                    {
                        result.Data.Products.Add(item);
                    }
                    // Success is set only after every product has been added, so a parse error
                    // inside the loop leaves IsSucc unset.
                    result.IsSucc = true;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Parse and database errors both end here; Data may already hold the loaded row
                // even though IsSucc is false.
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "离线获取挂单期间，应用程序发生错误";
                return result;
            }
        }

        /// <summary>
        /// 更新当前站点已经支付的已结账的反结账单
        /// </summary>
        /// <param name="without_list_ids"></param>
        /// <returns></returns>
        public static ResultInfo<bool> UpdateIsAntiSettlementOrdersOffline(List<long> without_list_ids)
        {
            // Clears the pending flag on the current user's cached anti-settlement orders, except
            // for the ids given.
            var result = new ResultInfo<bool>();
            try
            {
                using (var db = new Database())
                {
                    // On an anti-settlement row, IsDeleted = 1 marks it as still unsettled:
                    // GetIsAntiSettlementOrders and the 待结账 branch of the offline lookup read
                    // exactly those rows. Setting it to 0 removes the row from both. UserId is
                    // bound as a parameter.
                    var sb = new StringBuilder("UPDATE SettleOfOrder SET IsDeleted = 0 WHERE UserId = @UserId AND IsAntiSettlement = 1 AND IsDeleted = 1");
                    // The listed ids are excluded and keep their flag. An empty list adds no
                    // filter, so every flagged row of the user is cleared. A null list throws at
                    // Count and lands in the catch block. Example: [5, 9] appends AND
                    // WithoutListId Not In (5,9).
                    if (without_list_ids.Count > 0)
                        sb.Append($" AND WithoutListId Not In ({string.Join(",", without_list_ids)})");
                    var sql = sb.ToString();
                    // The statement goes through SQLiteHelper, and its success or Msg is copied
                    // into this result.
                    var ret = SQLiteHelper.ExecuteNonQuery(sql, CommandType.Text, new[] { new SQLiteParameter("@UserId", Global.Setting.User.UserId) });
                    if (ret.IsSucc)
                        result.IsSucc = true;
                    else
                        result.Msg = ret.Msg;
                }
                // A zero-row update still counts as success if SQLiteHelper reports IsSucc.
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "更新离线的已结账的反结账单期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 获取站点未结账的反结账单
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<List<SettleOfOrder>> GetIsAntiSettlementOrders()
        {
            // Lists the current user's cached anti-settlement orders that are still unsettled,
            // with their products restored from JSON.
            var result = new ResultInfo<List<SettleOfOrder>>();
            try
            {
                using (var db = new Database())
                {
                    // Anti-settlement rows still flagged IsDeleted are the unsettled ones; with no
                    // such rows the result is an empty list and success.
                    result.Data = db.Set<SettleOfOrder>().Where(q => q.UserId == Global.Setting.User.UserId && q.IsAntiSettlement && q.IsDeleted).ToList();
                }
                foreach (var item in result.Data)
                {
                    // Each row's ProductsJson is parsed after the database is closed. A single
                    // unparsable row throws and fails the whole call through the catch block.
                    var _products = JsonConvert.DeserializeObject<List<SettleOfProduct>>(item.ProductsJson);
                    foreach (var _p in _products)
                    {
                        // Items are appended to each order's existing Products collection,
                        // mirroring the single-row offline lookup.
                        item.Products.Add(_p);
                    }
                }
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                // On failure Data may still hold the rows loaded before the exception, but IsSucc
                // stays unset.
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "离线获取未结账的反结账单期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// 操作线上平台手机点的订单
        /// </summary>
        /// <param name="token"></param>
        /// <param name="withOutOrderId"></param>
        /// <param name="operateType">0 接单，-1 拒单</param>
        /// <returns></returns>
        public static ResultInfo<bool> OperateCateringMobileOrderByWithOutOrderId(string token, long withOutOrderId, int operateType)
        {
            var result = new ResultInfo<bool>();
            // operateType is forwarded unchecked; the doc comment gives 0 to accept and -1 to
            // reject.
            var url = string.Format("/Catering/OperateCateringMobileOrder?key={0}&withOutOrderId={1}&operateType={2}", token, withOutOrderId, operateType);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    // The message prefix depends only on operateType: 0 reads 接单, any other value
                    // 拒单. For example, -1 with a server error gives 拒单失败 followed by the
                    // ToErrorMsg text.
                    result.Msg = $"{(operateType == 0 ? "接单" : "拒单")}失败{checkResult.ToErrorMsg()}";
                    return result;
                }
                else
                {
                    // Unlike the delivery actions above, success sets both IsSucc and Data to
                    // true.
                    result.IsSucc = result.Data = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 删除挂单
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public static ResultInfo<bool> DeleteWithOrderListById(string token, long orderId)
        {
            var result = new ResultInfo<bool>();
            // The orderId argument is sent as withListId; no local cached row is touched by this
            // call.
            var url = string.Format("/Order/DeleteWithOrderList?key={0}&withListId={1}", token, (orderId));
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    result.Msg = "删除失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    // Both flags become true together on success, so callers may test either one.
                    result.IsSucc = result.Data = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 根据桌台获取待结账的订单列表
        /// </summary>
        /// <param name="token"></param>
        /// <param name="tableId"></param>
        /// <returns></returns>
        public static ResultInfo<List<without_list>> GetWithoutListByTableId(string token, int tableId)
        {
            var result = new ResultInfo<List<without_list>>();
            // tableId is an int here, while the other held-order methods take long ids.
            var url = string.Format("/Catering/GetWithoutListByTableId?key={0}&tableId={1}", token, tableId.ToString());
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    result.Msg = "读取订单失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    // The as-cast turns a null or non-array values into an empty list instead of a
                    // failure.
                    object obj = checkResult.values;
                    var arr = obj as JArray;
                    if (arr != null)
                        result.Data = arr.ToObject<List<without_list>>();
                    else
                        result.Data = new List<without_list>();
                    // Success is reported even when no rows came back.
                    result.IsSucc = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 换台操作
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderId"></param>
        /// <param name="tableIdOfSource"></param>
        /// <param name="tableIdOfTarget"></param>
        /// <returns></returns>
        public static ResultInfo<bool> FightTableChangeToNewTable(string token, long orderId, int tableIdOfSource, int tableIdOfTarget)
        {
            var result = new ResultInfo<bool>();
            // The arguments are remapped into the query: the source table goes in mainTableId, the
            // order in orderListId and the target table in newTableId.
            var url = string.Format("/Catering/FightTableChangeToNewTable?key={0}&mainTableId={1}&orderListId={2}&newTableId={3}", token, tableIdOfSource.ToString(), orderId.ToString(), tableIdOfTarget.ToString());
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    // Failure messages here are specific to table changes rather than the generic
                    // prefix.
                    result.Msg = "换台失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    result.IsSucc = result.Data = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 主要用户操作 与网吧系统连接以及并台操作
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="setRow"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public static ResultInfo<bool> UpdateTableRowByRowName(string token, string tableName, string setRow, string where)
        {
            var result = new ResultInfo<bool>();
            // tableName, setRow and where are forwarded as query values with no local check; what
            // they do is decided at the endpoint.
            var url = string.Format("/Order/UpdateTableRowByRowName?key={0}&tableName={1}&setRow={2}&where={3}", token, tableName, setRow, where);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    result.Msg = "操作失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    // Success sets both IsSucc and Data.
                    result.IsSucc = result.Data = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 删除挂单中的菜品
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderProductId"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SubtractWithOrderFoodNumber(string token, long orderProductId, double num)
        {
            var result = new ResultInfo<bool>();
            // num is a double, so fractional quantities can be requested, and it is formatted with
            // the current culture.
            var url = string.Format("/Catering/SubtractWithOrderFoodNumber?key={0}&orderProductId={1}&num={2}", token, (orderProductId), num);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    // The same failure prefix is used by the catering variant below.
                    result.Msg = "删除挂单商品失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    result.IsSucc = result.Data = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 删除挂单中的菜品
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderProductId"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SubtractWithOrderFoodNumberWithCatering(string token, long orderProductId, double num)
        {
            var result = new ResultInfo<bool>();
            // Same request shape and messages as SubtractWithOrderFoodNumber; only the endpoint,
            // the ...WithCatering route, differs.
            var url = string.Format("/Catering/SubtractWithOrderFoodNumberWithCatering?key={0}&orderProductId={1}&num={2}", token, (orderProductId), num);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    result.Msg = "删除挂单商品失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    result.IsSucc = result.Data = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 取消菜品退菜
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderProductId"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public static ResultInfo<bool> CancelSubtractWithOrderFoodNumberWithCatering(string token, long orderProductId, double num)
        {
            var result = new ResultInfo<bool>();
            // Takes the same arguments as the catering subtract call, and num is the quantity
            // whose return is undone.
            var url = string.Format("/Catering/CancelSubtractWithOrderFoodNumberWithCatering?key={0}&orderProductId={1}&num={2}", token, (orderProductId), num);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    // A distinct failure prefix marks an undo failure rather than a subtract
                    // failure.
                    result.Msg = "取消退菜失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    result.IsSucc = result.Data = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 退单
        /// </summary>
        /// <param name="token"></param>
        /// <param name="sv_without_list_id"></param>
        /// <param name="isCatering">true外卖 false店内</param>
        /// <returns></returns>
        public static ResultInfo<bool> CancelWithOrderWithTable(string token, long sv_without_list_id, bool isCatering)
        {
            var result = new ResultInfo<bool>();
            // Starts as null and is always assigned by exactly one of the two branches below.
            string url = null;
            // isCatering picks the endpoint; both endpoints take the same key and
            // sv_without_list_id parameters.
            if (isCatering)
                url = string.Format("/Catering/CancelWithOrderWithTableWithCatering?key={0}&sv_without_list_id={1}", token, sv_without_list_id);//新的外卖退单支持部分退菜
            else
                url = string.Format("/Catering/CancelWithOrderWithTable?key={0}&sv_without_list_id={1}", token, sv_without_list_id);//旧的店内挂单退菜
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    // Both endpoints report failure with the same whole-order return message.
                    result.Msg = "整单退货失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    result.IsSucc = result.Data = true;
                    return result;
                }
            }
        }
        /// <summary>
        /// 用户根据条件查询外卖订单
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static ResultInfo<List<OrderListExtendModel>> GetTakeOutFoodAPIPrintDataByUserId(string token)
        {
            var result = new ResultInfo<List<OrderListExtendModel>>();
            try
            {
                // Fetches delivery orders waiting to be printed; the route has no leading slash,
                // like the other api/TakeOutFood print routes.
                var url = "api/TakeOutFood/GetTakeOutFoodOrderListPrint?key=" + token;
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }
                var checkResult = httpResult.Data;
                // A null values is a failure here, before any cast is tried.
                if (!checkResult.succeed || checkResult.values == null)
                {
                    result.Msg = "读取外卖待打印的数据失败" + checkResult.ToErrorMsg();
                    return result;
                }
                // A values that is not a JSON array makes this cast throw, which is reported
                // through the catch block.
                var target = (JArray)checkResult.values;
                if (target == null)
                    result.Data = new List<OrderListExtendModel>();
                else
                    result.Data = target.ToObject<List<OrderListExtendModel>>();
                // An empty array succeeds with an empty list.
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "读取外卖待打印的数据期间，应用程序发生异常！";
                return result;
            }
        }
        /// <summary>
        /// 获取手机已支付的订单 堂吃订单（已支付）、自提订单（已出菜）、外卖订单（已接单）
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static ResultInfo<List<SettleOfOrder>> GetMobileOrderListPrintByUserId(string token, bool sign = true)
        {
            var result = new ResultInfo<List<SettleOfOrder>>();
            try
            {
                // sign is interpolated as True or False and defaults to true.
                var url = $"api/TakeOutFood/GetMobileOrderListPrintByUserId?key={token}&sign={sign}";
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }
                var checkResult = httpResult.Data;
                // Refusal and null values are both failures, with the server's error text
                // appended.
                if (!checkResult.succeed || checkResult.values == null)
                {
                    result.Msg = "读取手机已支付待打印的订单信息失败" + checkResult.ToErrorMsg();
                    return result;
                }
                // Elements are read as order_list, then each is converted to SettleOfOrder; a
                // non-array values throws into the catch block.
                var target = (JArray)checkResult.values;
                if (target == null)
                    result.Data = new List<SettleOfOrder>();
                else
                    result.Data = target.ToObject<List<order_list>>().Select(q => q.ToSettleOfOrder()).ToList();
                // Every print-list method in this group returns SettleOfOrder except the delivery
                // print list, which keeps OrderListExtendModel.
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "读取手机已支付待打印的订单信息期间，应用程序发生异常！";
                return result;
            }
        }
        /// <summary>
        /// 获取外卖订单中的加菜订单列表
        /// </summary>
        /// <param name="token"></param>
        /// <param name="needprint">true 默认需要已打印的数据</param>
        /// <returns></returns>
        public static ResultInfo<List<SettleOfOrder>> GetTakeOutFoodOrderAddListPrintByUserId(string token, bool needprint)
        {
            var result = new ResultInfo<List<SettleOfOrder>>();
            try
            {
                // needprint is interpolated as True or False.
                var url = $"api/TakeOutFood/GetWithOrderAddListPrint?key={token}&needprint={needprint}";
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }
                var checkResult = httpResult.Data;
                // The added-dishes list treats null values as a failure, not as an empty list.
                if (!checkResult.succeed || checkResult.values == null)
                {
                    result.Msg = "读取待打印的加菜数据列表失败" + checkResult.ToErrorMsg();
                    return result;
                }
                // Same array handling as the other print lists: each order_list row goes through
                // ToSettleOfOrder.
                var target = (JArray)checkResult.values;
                if (target == null)
                    result.Data = new List<SettleOfOrder>();
                else
                    result.Data = target.ToObject<List<order_list>>().Select(q => q.ToSettleOfOrder()).ToList();
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "读取待打印的加菜数据列表期间，应用程序发生异常！";
                return result;
            }
        }
        /// <summary>
        /// 获取待打印的挂单退菜数据列表
        /// </summary>
        /// <param name="token"></param>
        /// <param name="needprint"></param>
        /// <returns></returns>
        public static ResultInfo<List<SettleOfOrder>> GetWithOrderReturnListPrint(string token, bool needprint)
        {
            var result = new ResultInfo<List<SettleOfOrder>>();
            try
            {
                // Uses the same needprint flag and parsing as
                // GetTakeOutFoodOrderAddListPrintByUserId, on the returns endpoint.
                var url = $"api/TakeOutFood/GetWithOrderReturnListPrint?key={token}&needprint={needprint}";
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }
                var checkResult = httpResult.Data;
                // Failure text names the held-order returns data so the two similar lists can be
                // told apart in messages.
                if (!checkResult.succeed || checkResult.values == null)
                {
                    result.Msg = "读取挂单退菜待打印数据失败" + checkResult.ToErrorMsg();
                    return result;
                }
                // A non-array values throws here and ends in the catch block.
                var target = (JArray)checkResult.values;
                if (target == null)
                    result.Data = new List<SettleOfOrder>();
                else
                    result.Data = target.ToObject<List<order_list>>().Select(q => q.ToSettleOfOrder()).ToList();
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "读取挂单退菜待打印数据期间，应用程序发生异常！";
                return result;
            }
        }
        /// <summary>
        /// 餐厅端，挂单支付成功未出餐待打印数据列表
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static ResultInfo<List<SettleOfOrder>> GetWithOrderPaidWaitingListPrint(string token)
        {
            var result = new ResultInfo<List<SettleOfOrder>>();
            try
            {
                // Unlike the other print lists, this one takes no flag; only the token is sent.
                var url = "api/TakeOutFood/GetWithOrderPaidWaitingListPrint?key=" + token;
                var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }
                var checkResult = httpResult.Data;
                // The failure message here speaks of reading specific order records.
                if (!checkResult.succeed || checkResult.values == null)
                {
                    result.Msg = "读取指定订单记录失败" + checkResult.ToErrorMsg();
                    return result;
                }
                // Rows are converted through order_list and ToSettleOfOrder, like the other print
                // lists.
                var target = (JArray)checkResult.values;
                if (target == null)
                    result.Data = new List<SettleOfOrder>();
                else
                    result.Data = target.ToObject<List<order_list>>().Select(q => q.ToSettleOfOrder()).ToList();
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "读取指定订单记录期间，应用程序发生异常！";
                return result;
            }
        }
        /// <summary>
        /// 标记订单为已打印状态（type 0为已打印状态 1为退货已打印）
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SignOrderListPrintStateById(string token, long orderId, long productId = 0, int state = 0)
        {
            var result = new ResultInfo<bool>();
            // productId goes out as orderProductId and state as type; both default to 0. Like the
            // print-list routes, this path has no leading slash.
            var url = string.Format("Catering/SignOrderListPrintStateById?key={0}&orderId={1}&orderProductId={2}&type={3}", token, orderId, productId, state);
            var httpResult = new HttpHelper().HttpGet<CheckResult>(url);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    // A refusal leaves the order's print state as the server holds it; the message
                    // includes ToErrorMsg.
                    result.Msg = "标记订单为打印状态失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    // Success sets both IsSucc and Data.
                    result.IsSucc = result.Data = true;
                    return result;
                }
            }
        }

        /// <summary>
        /// Posts a pickup notification for one member; the caller's data string is sent as the
        /// request body unchanged, and no token is attached.
        /// </summary>
        public static ResultInfo<bool> SendWechatTpMsgNotify(long member_id, string data)
        {
            var result = new ResultInfo<bool>();
            var url = $"/rechargeable/SendWechatTpMsgNotify?member_id={member_id}";
            // POST, unlike most calls here; data must already be serialized by the caller.
            var httpResult = new HttpHelper().HttpPost<CheckResult>(url, data);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            else
            {
                var checkResult = httpResult.Data;
                if (!checkResult.succeed)
                {
                    // A refusal is reported as a failed pickup notification with the server's
                    // error text.
                    result.Msg = "发送取餐通知失败" + checkResult.ToErrorMsg();
                    return result;
                }
                else
                {
                    // Success sets only IsSucc; Data stays unassigned.
                    result.IsSucc = true;
                    return result;
                }
            }
        }
    }
}
