/*
 * Wraps five print-settings calls to the server, and each is built the same way. The token goes
 * into the URL as the key parameter, HttpHelper sends a GET or a JSON POST and reads a
 * CheckResult, and the outcome is packed into a ResultInfo. Failures are reported at three levels:
 * a transport failure passes HttpHelper's message through, a reply with succeed false gets a
 * prefix naming the action plus the server's error text, and any exception is logged and replaced
 * by a fixed message. IsSucc is set to true only on the path that reaches the end of the try
 * block.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Selvania.DAL
{
    /// <summary>
    /// Static data-access calls for printer configs and printer-to-category associations.
    /// </summary>
    public static class PrintService
    {
        /// 获取打印机配置
        public static ResultInfo<List<PrinterConfig>> GetPrinterConfigs(string token)
        {
            var res = new ResultInfo<List<PrinterConfig>>();
            try
            {
                var url = "/Print/GetPrinterConfigs?key=" + token;
                var checkRes = new HttpHelper().HttpGet<CheckResult>(url);
                // A failed request leaves Data unset and hands the helper's own message to the
                // caller.
                if (!checkRes.IsSucc) { res.Msg = checkRes.Msg; return res; }
                var cr = checkRes.Data;
                if (!cr.succeed)
                {
                    // ToErrorMsg adds the server's reason after the local prefix, so the message
                    // shows both what was attempted and why it failed.
                    res.Msg = "查询打印机配置失败" + cr.ToErrorMsg();
                    return res;
                }
                // A value that is not a JSON array gives an empty list, so Data is never null
                // when IsSucc is true.
                JArray ja = cr.values as JArray;
                if (ja != null) res.Data = ja.ParseJson<PrinterConfig>();
                else res.Data = new List<PrinterConfig>();
                res.IsSucc = true;
                return res;
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while the caller gets only a fixed message
                // without its detail.
                AppLogger.Error(ex.Message, ex);
                res.Msg = "查询打印机配置期间，应用程序发生错误";
                return res;
            }
        }

        /// 获取打印机关联的品类
        public static ResultInfo<List<PrinterAssociation>> GetPrinterAssociated(string token)
        {
            var res = new ResultInfo<List<PrinterAssociation>>();
            try
            {
                var url = "/Print/GetPrinterAssociated?key=" + token;
                var checkRes = new HttpHelper().HttpGet<CheckResult>(url);
                if (!checkRes.IsSucc) { res.Msg = checkRes.Msg; return res; }
                var cr = checkRes.Data;
                if (!cr.succeed)
                {
                    res.Msg = "查询打印机关联失败" + cr.ToErrorMsg();
                    return res;
                }
                JArray ja = cr.values as JArray;
                if (ja != null) res.Data = ja.ParseJson<PrinterAssociation>();
                else res.Data = new List<PrinterAssociation>();
                res.IsSucc = true;
                return res;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                res.Msg = "查询打印机关联期间，应用程序发生错误";
                return res;
            }
        }

        /// 按品类快速设置菜品的打印机
        public static ResultInfo<bool> RapidSetProcut(string token, RapidSetProcutModel model)
        {
            var res = new ResultInfo<bool>();
            try
            {
                var url = "/Print/RapidSetProcut?key=" + token;
                // The model is serialized with Json.NET as the request body, and the reply is
                // checked only for its success flag.
                var checkRes = new HttpHelper().HttpPost<CheckResult>(url, JsonConvert.SerializeObject(model));
                if (!checkRes.IsSucc) { res.Msg = checkRes.Msg; return res; }
                var cr = checkRes.Data;
                if (!cr.succeed)
                {
                    res.Msg = "设置打印机关联失败" + cr.ToErrorMsg();
                    return res;
                }
                // The chained assignment sets both Data and IsSucc to true.
                res.Data = res.IsSucc = true;
                return res;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                res.Msg = "设置打印机关联期间，应用程序发生错误";
                return res;
            }
        }

        /// 保存打印机（新增或修改），返回服务端的打印机Id
        public static ResultInfo<long> SavePrinterModel(string token, PrinterConfig printer)
        {
            var res = new ResultInfo<long>();
            try
            {
                var url = "/Print/SavePrinterModel?key=" + token;
                // Unlike RapidSetProcut, the body here is built by ModelConvertHelper.ToJson, and
                // its result is turned into text.
                var checkRes = new HttpHelper().HttpPost<CheckResult>(url, ModelConvertHelper.ToJson(printer).ToString());
                if (!checkRes.IsSucc) { res.Msg = checkRes.Msg; return res; }
                var cr = checkRes.Data;
                if (!cr.succeed)
                {
                    res.Msg = "保存打印机失败" + cr.ToErrorMsg();
                    return res;
                }
                // The server returns the saved printer's Id in values. Convert.ToInt64 turns a
                // null value into 0, and a value it cannot convert throws and ends in the catch
                // block below.
                res.Data = Convert.ToInt64(cr.values);
                res.IsSucc = true;
                return res;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                res.Msg = "保存打印机期间，应用程序发生错误";
                return res;
            }
        }

        /// 删除打印机
        public static ResultInfo<bool> DeletePrinterModel(string token, long printerId)
        {
            var res = new ResultInfo<bool>();
            try
            {
                // The printer Id is sent in the query string, so this delete is a GET with no
                // body.
                var url = "/Print/DeletePrinterModel?key=" + token + "&printerId=" + printerId;
                var checkRes = new HttpHelper().HttpGet<CheckResult>(url);
                if (!checkRes.IsSucc) { res.Msg = checkRes.Msg; return res; }
                var cr = checkRes.Data;
                if (!cr.succeed)
                {
                    res.Msg = "删除打印机失败" + cr.ToErrorMsg();
                    return res;
                }
                res.Data = res.IsSucc = true;
                return res;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                res.Msg = "删除打印机期间，应用程序发生错误";
                return res;
            }
        }
    }
}
