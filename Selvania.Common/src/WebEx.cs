/*
 * Wraps a WebClient request in a ResultInfo, so callers get a result object instead of an
 * exception. The upload variant sends data with UploadString and the download variant fetches with
 * DownloadString. Both log the URL and the raw response, parse the response as JSON, and
 * optionally pick a sub-value by path before converting it to T.
 */
using System;
using System.Net;
using Selvania.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selvania.Common.Extension;

namespace Selvania.Common
{
    /// <summary>
    /// 网络相关扩展
    /// </summary>
    public static class WebEx
    {
        /// <summary>
        /// 尝试上传json数据
        /// </summary>
        /// <typeparam name="T">数据对象类型</typeparam>
        /// <param name="wc">WebClient对象</param>
        /// <param name="url">Url地址</param>
        /// <param name="data">数据内容</param>
        /// <param name="jsonPath">Json测路径，如“Data.data”</param>
        /// <returns></returns>
        public static ResultInfo<T> TryUploadJson<T>(this WebClient wc, string url, string data, string jsonPath = null)
        {
            var res = new ResultInfo<T>();
            try
            {
                AppLogger.Info(url);

                // UploadString posts by default and uses whatever headers and encoding the caller
                // set on wc.
                var strByte = wc.UploadString(url, data);
                AppLogger.Info(strByte);


                var responseJson = JsonConvert.DeserializeObject<JToken>(strByte);

                // With a path such as "Data.data", only that part is converted; otherwise the
                // whole response becomes T.
                if (!String.IsNullOrEmpty(jsonPath))
                    res.Data = responseJson.GetValue<T>(jsonPath);
                else
                    res.Data = responseJson.ToObject<T>();

                // IsSucc is set only after the request, parsing and conversion have all completed.
                res.IsSucc = true;
            }
            catch (Exception ex)
            {
                // Any exception, whether from the network, JSON parsing or conversion, is caught
                // here. Its message goes into Msg and the log, and the result is returned without
                // IsSucc being set.
                AppLogger.Info(res.Msg = ex.Message, ex);
            }
            return res;
        }

        /// <summary>
        /// 尝试下载json数据
        /// </summary>
        /// <typeparam name="T">数据对象类型</typeparam>
        /// <param name="wc">WebClient对象</param>
        /// <param name="url">Url地址</param>
        /// <param name="jsonPath">Json测路径，如“Data.data”</param>
        /// <returns></returns>
        public static ResultInfo<T> TryDownloadJson<T>(this WebClient wc, string url, string jsonPath = null)
        {
            var res = new ResultInfo<T>();
            try
            {
                AppLogger.Info(url);

                var strByte = wc.DownloadString(url);
                AppLogger.Info(strByte);


                var responseJson = JsonConvert.DeserializeObject<JToken>(strByte);

                if (!String.IsNullOrEmpty(jsonPath))
                    res.Data = responseJson.GetValue<T>(jsonPath);
                else
                    res.Data = responseJson.ToObject<T>();

                res.IsSucc = true;
            }
            catch (Exception ex)
            {
                // Failures are reported the same way as in the upload method: message in Msg,
                // logged, and IsSucc left unset.
                AppLogger.Info(res.Msg = ex.Message, ex);
            }
            return res;
        }
    }
}
