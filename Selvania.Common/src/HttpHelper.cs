/*
 * Synchronous HTTP helpers built on WebClient: JSON GET and POST that deserialize the response
 * with Json.NET, plus raw file and byte downloads. Each call creates and disposes its own
 * WebClient, resolves url against BaseUrl and returns a ResultInfo instead of throwing. A
 * WebException is reported as a network error and sets Global.HasNet to false. Any other exception
 * is logged and reported as a data-parsing error. Every call ends by writing Global.HasNet, and
 * that write can fire Global's network notifications.
 */
using Selvania.Model;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Text;
using System.Windows;

namespace Selvania.Common
{
    public class HttpHelper
    {
        /// <summary>
        /// 基地址
        /// </summary>
        public string BaseUrl { get; set; } = Global.ServerUrl;
        /// <summary>
        /// Content-Type值
        /// </summary>
        public string ContentType { get; set; } = "application/json";
        /// <summary>
        /// 默认编码
        /// </summary>
        public Encoding Encoding { get; set; } = Encoding.UTF8;
        
        public ResultInfo<T> HttpGet<T>(string url)
        {
            ResultInfo<T> rst = new ResultInfo<T>();
            WebClient client = new WebClient();
            bool hasnet = true;//是否有网络连接
            try {
                client.BaseAddress = BaseUrl; //基地址
                client.Encoding = Encoding;//编码
                var str = client.DownloadString(url);
                rst.Data = JsonConvert.DeserializeObject<T>(str);
                rst.IsSucc = true;
                return rst;
            }
            catch(WebException) {
                hasnet = false;
                rst.Msg = "网络连接错误，请检查网络连接";
                return rst;
            }
            catch(Exception e) {
                AppLogger.Error(e.Message, e, false);
                rst.Msg = "解析数据出错";
            }
            finally {
                client.Dispose();
                // This runs on every path, so even a successful call can raise
                // Global.HasNetSwitched or Global.HasNetChanged.
                Global.HasNet = hasnet;
            }
            return rst;
        }

        public ResultInfo<T> HttpPost<T>(string url, string data,string method = null)
        {
            ResultInfo<T> rst = new ResultInfo<T>();
            WebClient client = new WebClient();
            bool hasnet = true;//是否有网络连接
            try {
                client.BaseAddress = BaseUrl;//基地址
                client.Encoding = Encoding;//编码
                // Only the POST path sets a Content-Type header, which is JSON unless ContentType
                // was changed.
                client.Headers[HttpRequestHeader.ContentType] = ContentType;
                string str = null;
                // With no method given, UploadString sends POST. Otherwise the given verb, such as
                // PUT, is used.
                if (string.IsNullOrEmpty(method))
                    str = client.UploadString(url, data);
                else
                    str = client.UploadString(url,method, data);
                rst.Data = JsonConvert.DeserializeObject<T>(str);
                rst.IsSucc = true;
                return rst;
            }
            catch(WebException) {
                hasnet = false;
                rst.Msg = "网络连接错误，请检查网络连接";
                return rst;
            }
            catch(Exception e) {
                AppLogger.Error(e.Message,e, false);
                rst.Msg = "解析数据出错";
            }
            finally {
                client.Dispose();
                Global.HasNet = hasnet;
            }
            return rst;
        }
        public ResultInfo<bool> DownloadFile(string url,string filepath)
        {
            ResultInfo<bool> rst = new ResultInfo<bool>();
            WebClient client = new WebClient();
            bool hasnet = true;//是否有网络连接
            try {
                client.BaseAddress = BaseUrl; //基地址
                client.Encoding = Encoding;//编码
                // WebClient.DownloadFile writes the response to filepath and replaces any existing
                // file there. Only IsSucc reports the outcome.
                client.DownloadFile(url, filepath);
                rst.IsSucc = true;
                return rst;
            }
            catch(WebException) {
                hasnet = false;
                rst.Msg = "网络连接错误，请检查网络连接";
                return rst;
            }
            catch(Exception e) {
                AppLogger.Error(e.Message, e, false);
                rst.Msg = "解析数据出错";
            }
            finally {
                client.Dispose();
                Global.HasNet = hasnet;
            }
            return rst;
        }

        public ResultInfo<byte[]> DownloadData(string url)
        {
            ResultInfo<byte[]> rst = new ResultInfo<byte[]>();
            WebClient client = new WebClient();
            bool hasnet = true;//是否有网络连接
            try {
                client.BaseAddress = BaseUrl; //基地址
                client.Encoding = Encoding;//编码
                // The whole response body is held in memory as one byte array.
                rst.Data = client.DownloadData(url);
                rst.IsSucc = true;
                return rst;
            }
            catch(WebException) {
                hasnet = false;
                rst.Msg = "网络连接错误，请检查网络连接";
                return rst;
            }
            catch(Exception e) {
                AppLogger.Error(e.Message, e, false);
                rst.Msg = "解析数据出错";
            }
            finally {
                client.Dispose();
                Global.HasNet = hasnet;
            }
            return rst;
        }
    }
   
}
