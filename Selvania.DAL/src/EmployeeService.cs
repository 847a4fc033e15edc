/*
 * Fetches the employee list from the remote system endpoint, using the token as the key. It parses
 * the returned values array into Employee objects. A transport failure, a server-reported failure
 * or an exception each end with IsSucc false and a message in Msg.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Selvania.DAL
{
    public static class EmployeeService
    {
        /// 获取员工信息
        public static ResultInfo<List<Employee>> GetEmployeePageList(string token)
        {
            var res = new ResultInfo<List<Employee>>();
            try
            {
                var url = "/System/GetEmployeePageList?key=" + token;
                var checkRes = new HttpHelper().HttpGet<CheckResult>(url);
                if (!checkRes.IsSucc) { res.Msg = checkRes.Msg; return res; }
                var cr = checkRes.Data;
                if (!cr.succeed)
                {
                    res.Msg = "查询员工信息失败" + cr.ToErrorMsg();
                    return res;
                }
                // If values is missing or is not a JSON array, the cast yields null and the result
                // is an empty list that still counts as success.
                JArray ja = cr.values as JArray;
                if (ja != null) res.Data = ja.ParseJson<Employee>();
                else res.Data = new List<Employee>();
                res.IsSucc = true;
                return res;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                res.Msg = "查询员工信息期间，应用程序发生错误";
                return res;
            }
        }
    }
}
