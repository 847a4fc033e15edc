/*
 * Static wrappers that fetch report data from a remote service over HTTP GET, and post report rows
 * to export endpoints. Each query method builds a relative URL by interpolating its arguments into
 * the query string and calls HttpHelper.HttpGet<CheckResult>. It then checks two levels of
 * failure: the transport result (IsSucc) and the service's own succeed flag, copying any message
 * into a fresh ResultInfo. Only after both pass is the values payload converted with Json.NET into
 * the target model and IsSucc set true. ReportExport instead picks an endpoint by report type,
 * posts the serialized list and turns the returned path into an http URL.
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
using System.Data.SQLite;

namespace Selvania.DAL
{
    /// <summary>
    /// 智能报表服务
    /// </summary>
    public static class IntelligentService
    {
        /// <summary>
        /// 获取每日对账单
        /// </summary>
        /// <param name="token"></param>
        /// <param name="operatorId"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="day"></param>
        /// <returns></returns>
        public static ResultInfo<inteligemetemyzd> GetToolDian(string token, string operatorId, string beginDate, string endDate, int day)
        {
            ResultInfo<inteligemetemyzd> result = new ResultInfo<inteligemetemyzd>();
            try
            {
                // The token travels as the key parameter; day, both dates and the operator are
                // inserted exactly as passed, with no encoding step here.
                string urlPath = $"/intelligent/mrdzd?day={day}&key={token}&date={beginDate}&date2={endDate}&operation={operatorId}";
                HttpHelper http = new HttpHelper();
                ResultInfo<CheckResult> httpResult = http.HttpGet<CheckResult>(urlPath);

                // Transport-level failure: HttpHelper's message is passed through unchanged, and
                // IsSucc is never set on this path.
                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }
                CheckResult response = httpResult.Data;

                // Service-level failure: the request arrived but the service reported an error, so
                // the prefix is joined with ToErrorMsg's text.
                if (!response.succeed)
                {
                    result.Msg = "查询每日对帐单失败" + response.ToErrorMsg();
                    return result;
                }

                // values must be a JSON object. Anything else makes the cast throw, and a null
                // makes ToObject throw; both land in the catch below.
                result.Data = ((JObject)response.values).ToObject<inteligemetemyzd>();
                //成功
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, including a bad payload shape from the cast above, is logged with
                // its exception object and replaced by a fixed message, leaving Data unset.
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "获取交接数据时出错";
                return result;
            }
        }

        /// <summary>
        /// 产品分析
        /// </summary>
        /// <param name="token"></param>
        /// <param name="type"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>

        public static ResultInfo<ProductAnalysisModel> GetProductAnalysis(string token, int type, string beginDate, string endDate)
        {
            ResultInfo<ProductAnalysisModel> result = new ResultInfo<ProductAnalysisModel>();
            try
            {
                // pagesize is always sent as 0. seller carries the clerk's OnlineId only when it
                // is positive; otherwise the null interpolates as an empty string. For example,
                // OnlineId 12 gives "&seller=12" and OnlineId 0 gives "&seller=".
                string urlPath = $"/intelligent/GetIntelligentSalesList?type={type}&key={token}&beginDate={beginDate}&endDate={endDate}&pagesize=0" +
                    $"&seller={(Global.Setting.Salesclerk.OnlineId > 0 ? Global.Setting.Salesclerk.OnlineId.ToString() : null)}";
                HttpHelper http = new HttpHelper();
                ResultInfo<CheckResult> httpResult = http.HttpGet<CheckResult>(urlPath);

                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }
                CheckResult response = httpResult.Data;

                if (!response.succeed)
                {
                    result.Msg = "查询产品分析列表失败" + response.ToErrorMsg();
                    return result;
                }

                // As in GetToolDian, a non-object payload throws here and is reported by the catch
                // below as a generic error.
                result.Data = ((JObject)response.values).ToObject<ProductAnalysisModel>();
                //成功
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "查询产品分析列表时出错";
                return result;
            }
        }

        /// <summary>
        /// 产品分类分析
        /// </summary>
        /// <param name="token"></param>
        /// <param name="day"></param>
        /// <param name="date_start"></param>
        /// <param name="date_end"></param>
        /// <param name="categoryids"></param>
        /// <returns></returns>
        public static ResultInfo<List<ProductCategoryAnalysisModel>> GetProductCategoryAnalysis(string token, int day, string date_start, string date_end, string categoryids)
        {
            ResultInfo<List<ProductCategoryAnalysisModel>> result = new ResultInfo<List<ProductCategoryAnalysisModel>>();
            try
            {
                // The day argument is sent as the type parameter. operateId follows the same rule
                // as seller above: a positive OnlineId is sent, anything else gives an empty
                // value.
                string urlPath = $"/intelligent/GetProductCategoryAnalysis?type={day}&key={token}&date_start={date_start}&date_end={date_end}&categoryids={categoryids}" +
                      $"&operateId={(Global.Setting.Salesclerk.OnlineId > 0 ? Global.Setting.Salesclerk.OnlineId.ToString() : null)}";
                HttpHelper http = new HttpHelper();
                ResultInfo<CheckResult> httpResult = http.HttpGet<CheckResult>(urlPath);

                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }
                CheckResult response = httpResult.Data;

                if (!response.succeed)
                {
                    result.Msg = "查询产品分类报表失败" + response.ToErrorMsg();
                    return result;
                }
                else
                {
                    // Only a JSON array is converted. A null payload, or an object in its place,
                    // gives an empty list and still counts as success, so callers cannot tell "no
                    // rows" from "no array".
                    if (response.values is Newtonsoft.Json.Linq.JArray)
                        result.Data = (response.values as Newtonsoft.Json.Linq.JArray).ToObject<List<ProductCategoryAnalysisModel>>();
                    else
                        result.Data = new List<ProductCategoryAnalysisModel>();
                }

                //成功
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "查询产品分类报表期间，应用程序发生错误！";
                return result;
            }
        }

        /// <summary>
        /// 交班
        /// </summary>
        /// <param name="token"></param>
        /// <param name="operatorId"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SuccessionAndExit(string token, string operatorId, string beginDate, string endDate)
        {
            // There is no try/catch in this method, so any exception thrown by HttpGet reaches the
            // caller instead of becoming a Msg.
            ResultInfo<bool> result = new ResultInfo<bool>();

            // The operator is sent as order_operator, and the shift window as startDate and
            // endDate.
            string urlPath = $"/System/SuccessionAndExit?key={token}&order_operator={operatorId}&startDate={beginDate}&endDate={endDate}";

            HttpHelper http = new HttpHelper();
            ResultInfo<CheckResult> httpResult = http.HttpGet<CheckResult>(urlPath);

            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            CheckResult response = httpResult.Data;

            if (!response.succeed)
            {
                result.Msg = "交接班失败" + response.ToErrorMsg();
                return result;
            }

            ////成功
            result.IsSucc = true;
            // Success carries no payload; Data is never assigned, so callers should read only
            // IsSucc and Msg.
            return result;

        }

        /// <summary>
        /// 获取销售报表所需数据
        /// </summary>
        /// <returns></returns>
        public static ResultInfo<IntelligentSalesModel> GetIntelligentSalesList(string token, string payname = null, string type = null, int? day = null, string seachMemberStr = null,
            string serial = null, string beginDate = null, string endDate = null, string storeid = null, string seller = null, string product = null,
            int page = 1, int pagesize = 1000, string memberId = null, int isexport = 0, int orderSource = -1, bool isAntiSettlement = false)
        {
            ResultInfo<IntelligentSalesModel> result = new ResultInfo<IntelligentSalesModel>();
            try
            {
                // Null optional arguments interpolate as empty values, including day when it has
                // no value. serial goes out as liushui, beginDate as date and endDate as date2.
                // isAntiSettlement renders as "True" or "False". With the defaults, the query
                // carries page=1, pagesize=1000, isexport=0 and orderSource=-1.
                string urlPath = $"/Intelligent/GetIntelligentSalesLists?key={Global.Setting.Token}&type={type}&payname={payname}&day={day}&seachMemberStr={seachMemberStr}" +
                $"&liushui={serial}&date={beginDate}&date2={endDate}&storeid={storeid}&seller={seller}&product={product}&page={page}&pagesize={pagesize}" +
                $"&memberId={memberId}&isexport={isexport}&orderSource={orderSource}&isAntiSettlement={isAntiSettlement}";
                HttpHelper http = new HttpHelper();
                ResultInfo<CheckResult> httpResult = http.HttpGet<CheckResult>(urlPath);

                if (!httpResult.IsSucc)
                {
                    result.Msg = httpResult.Msg;
                    return result;
                }
                CheckResult response = httpResult.Data;

                if (!response.succeed)
                {
                    result.Msg = "获取销售报表数据失败" + response.ToErrorMsg();
                    return result;
                }

                // The payload must be a JSON object; any other shape is reported by the catch
                // below.
                result.Data = ((JObject)response.values).ToObject<IntelligentSalesModel>();
                //成功
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "获取销售报表数据时，应用程序发生错误！";
                return result;
            }
        }
        #region 报表导出
        /// <summary>
        /// 报表导出
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="imgUrl"></param>
        /// <param name="list"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ResultInfo<string> ReportExport<T>(string imgUrl, List<T> list, int type)
        {
            ResultInfo<string> result = new ResultInfo<string>();
            // An empty or null list is rejected before any endpoint is chosen or request made.
            if (list == null || list.Count == 0)
            {
                result.Msg = "数据不能为空";
                return result;
            }
            // imgUrl is the base address and the export path is appended to it. For example, type
            // 2 becomes imgUrl + "/api/intelligent/MeteringExportExecl". Types 10 and 11 reuse the
            // endpoints of types 1 and 3.
            string url = imgUrl;
            switch (type)
            {
                case 1: //销售报表
                    url += "/api/intelligent/SalesExportExecl";
                    break;
                case 2: //计量报表
                    url += "/api/intelligent/MeteringExportExecl";
                    break;
                case 3: //结算报表
                    url += "/api/intelligent/SavingsExportExecl";
                    break;
                case 4: //交班报表
                    url += "/api/intelligent/ChangExportExecl";
                    break;
                case 5://退货退款明细
                    url += "/api/intelligent/ReturnSalesExportExecl";
                    break;
                case 6://会员销售统计
                    url += "/api/intelligent/UserExportExecl";
                    break;
                case 7://商品统计
                    url += "/api/intelligent/ProductExportExecl";
                    break;
                case 8://产品分类统计
                    url += "/api/intelligent/ProductCategoryExportExecl";
                    break;
                case 9://桌台统计
                    url += "/api/intelligent/TableAnalysisExportExecl";
                    break;
                case 10://当日实时销售
                    url += "/api/intelligent/SalesExportExecl";
                    break;
                case 11://当日实时结算
                    url += "/api/intelligent/SavingsExportExecl";
                    break;
                // Any unlisted type returns failure without a network call.
                default:
                    result.Msg = "该报表不支持导出";
                    return result;
            }

            HttpHelper http = new HttpHelper();
            // The whole list is serialized as one JSON body. This method has no try/catch, so
            // serialization or post exceptions reach the caller.
            var data = Newtonsoft.Json.JsonConvert.SerializeObject(list);
            ResultInfo<string> httpResult = http.HttpPost<string>(url, data, null);
            if (!httpResult.IsSucc)
            {
                result.Msg = httpResult.Msg;
                return result;
            }
            
            result.Data = "http://" + httpResult.Data.Replace('\\', '/').Replace("\"", string.Empty);

            //成功
            result.IsSucc = true;
            return result;
        }
        #endregion
    }
}
