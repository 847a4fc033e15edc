/*
 * Fetches one page of a member's SMS notification records from the remote service over HTTP GET.
 * It follows the same steps as the report queries: a transport check, then the service's succeed
 * flag, then conversion of the values payload. Only a JSON array is converted into the list; any
 * other payload gives an empty list. Exceptions are logged and turned into a fixed message.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using static Selvania.Common.Global;
using Selvania.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SQLite;


namespace Selvania.DAL
{
    /// <summary>
    /// 短信管理
    /// </summary>
    public static class SmsService
    {
        /// <summary>
        /// 短信通知列表
        /// </summary>
        /// <param name="token"></param>
        /// <param name="memberId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public static ResultInfo<List<sms_smslist>> GetSmsSmsListByMemberId(string token, long memberId, int pageIndex, int pageSize, string beginDate = null, string endDate = null, int state = 0)
        {
            ResultInfo<List<sms_smslist>> result = new ResultInfo<List<sms_smslist>>();
            try
            {
                // Numbers are formatted with ToString, and null dates format as empty values. For
                // example, pageIndex 2, pageSize 20 and memberId 1001 produce
                // "pageIndex=2&pageSize=20&memberId=1001". state defaults to 0.
                string urlPath = string.Format("/api/user/GetGetSmsSmsTotal?key={0}&pageIndex={1}&pageSize={2}&memberId={3}&beginDate={4}&endDate={5}&state={6}",
                                                token, pageIndex.ToString(), pageSize.ToString(), memberId.ToString(), beginDate, endDate, state.ToString());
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
                    result.Msg = "获取发送短信记录失败" + response.ToErrorMsg();
                    return result;
                }
                else
                {
                    // A null or non-array payload still returns success with an empty list.
                    if (response.values is Newtonsoft.Json.Linq.JArray)
                        result.Data = (response.values as Newtonsoft.Json.Linq.JArray).ToObject<List<sms_smslist>>();
                    else
                        result.Data = new List<sms_smslist>();
                }

                //成功
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and replaced by a fixed message; Data stays unset.
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "获取发送短信记录期间，应用程序发生错误！";
                return result;
            }
        }
    }
}
