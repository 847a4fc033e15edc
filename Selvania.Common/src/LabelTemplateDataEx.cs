/*
 * Fills one of three label templates with a label's data and returns the result as a
 * PageInfoOfLabel page description. Each builder loads the template JSON saved for the current
 * user under a fixed code, or falls back to a built-in resource when none is found or isDefault is
 * true. It then sets IsHide on blocks whose data is empty and collects "{Name}" placeholder values
 * for the rest. Hiding is done on the parsed JObject before serialization, while values are
 * spliced into the serialized text after it, and the filled text is parsed back into the page
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Global;

namespace Selvania.Common
{
    /// <summary>
    /// Builds label pages. The label blocks are looked up by name, not by position, so custom
    /// templates must keep these block keys.
    /// </summary>
    public static class LabelTemplateDataEx
    {
        /// <summary>
        ///     根据标签打印机 打印类型 匹配打印模板
        /// </summary>
        /// <param name="printerData">原始数据</param>
        /// <param name="printerTemplateType">模板类型</param>
        /// <param name="isDefault">是否使用原始模板</param>
        /// <returns></returns>
        public static PageInfoOfLabel ToTemplate(this LabelTemplateData printerData, PrinterTemplateType printerTemplateType, bool isDefault = false)
        {
            // Picks the builder for the printer template type; any other type throws
            // KeyNotFoundException.
            switch (printerTemplateType)
            {
                // isDefault passes straight through to each builder; true skips the saved-template
                // lookup and goes directly to the built-in resource.
                case PrinterTemplateType.标签FK1:
                    return ToTemplateOfLabelFk1(printerData, isDefault);
                case PrinterTemplateType.商品标签二:
                    return ToTemplateOfCommodityLabel2(printerData, isDefault);
                case PrinterTemplateType.服饰吊牌:
                    return ToTemplateOfClothing(printerData, isDefault);
                default:
                    throw new KeyNotFoundException("暂不支持该模板！");
            }
        }

        /// <summary>
        /// Template code "LabelFk1" for the current user, else the built-in resource.
        /// </summary>
        private static PageInfoOfLabel ToTemplateOfLabelFk1(LabelTemplateData printerData, bool isDefault)
        {
            // train holds the raw template JSON text; it stays null when isDefault is true or no
            // saved template matches, and that null triggers the resource fallback below.
            string train = null;            //获得模板
            if (!isDefault)
            {
                // The database context lives only for this lookup, so only the template string
                // outlives it.
                using (DataBase baseObj = new DataBase())
                {
                    // Code is compared ordinally, so the match is case-sensitive, and rows are
                    // limited to the logged-in user's id from Setting.UserInfo.
                    List<PrintTemplate> trans = baseObj.Set<PrintTemplate>().Where(q => "LabelFk1".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Setting.UserInfo.user_id)).ToList();
                    // When several rows match, the first one in the returned list is used; no
                    // ordering is applied, so which row that is depends on the query result.
                    if (trans.Count > 0)
                        train = trans[0].Template;
                }
            }

            //第一次打印功能对模板未作修改默认为默认模板样式
            if (string.IsNullOrEmpty(train))
            {
                // A saved template with an empty Template string counts as missing and also lands
                // here. The relative pack URI is resolved against the application's component
                // resources.
                StreamResourceInfo sri = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/餐饮标签.json", UriKind.Relative));
                // The resource is decoded as UTF-8 so the Chinese text in the template survives,
                // and the reader disposes the stream when done.
                using (StreamReader sr = new StreamReader(sri.Stream, System.Text.Encoding.UTF8))
                {
                    train = sr.ReadToEnd();
                }

            }

            //替换模板
            Dictionary<string, string> defdic = new Dictionary<string, string>();
            //转化JSON
            JObject root = JObject.Parse(train);
            // Blocks here is an object keyed by field name; a missing key makes the IsHide
            // assignment fail.
            JToken blocks = root["Blocks"];

            //门店名称 
            if (string.IsNullOrEmpty(printerData.ShopName))
                blocks["ShopName"]["IsHide"] = true;
            else
                defdic.Add("{ShopName}", printerData.ShopName);
            //数量 
            if (string.IsNullOrEmpty(printerData.NumberOfDishes))
                blocks["NumberOfDishes"]["IsHide"] = true;
            else
                defdic.Add("{NumberOfDishes}", printerData.NumberOfDishes);
            //菜品名称 
            if (string.IsNullOrEmpty(printerData.Title))
                blocks["Title"]["IsHide"] = true;
            else
                defdic.Add("{Title}", printerData.Title);
            //口味
            if (printerData.Taste.Count == 0)
                blocks["Taste"]["IsHide"] = true;
            else
            {
                // Each taste is wrapped in brackets and joined with no separator: ["hot","less
                // ice"] gives "(hot)(less ice)".
                List<string> listStr = printerData.Taste.ConvertAll(s => "(" + s + ")");
                // The joined string goes in under "{Taste}", so one block shows every taste on one
                // line.
                defdic.Add("{Taste}", String.Join(string.Empty, listStr));
            }
            //总金额
            if (printerData.TotalPrice == decimal.Zero)
                blocks["TotalPrice"]["IsHide"] = true;
            else
                defdic.Add("{TotalPrice}", printerData.UnitPrice.ToString("￥0.##"));
            //订单号
            string OrderNo = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;
            // SerialNo is shown in place of OrderNo when present; the block hides only when both
            // are empty.
            if (string.IsNullOrEmpty(OrderNo))
                blocks["OrderNo"]["IsHide"] = true;
            else
                defdic.Add("{OrderNo}", OrderNo);
            //台号 
            if (string.IsNullOrEmpty(printerData.TableNo))
                blocks["TableNo"]["IsHide"] = true;
            else
                defdic.Add("{TableNo}", printerData.TableNo);
            //手机号码 
            if (string.IsNullOrEmpty(printerData.Phone))
                blocks["Phone"]["IsHide"] = true;
            else
                defdic.Add("{Phone}", printerData.Phone);
            //下单时间 
            if (printerData.OrderTime == null || printerData.OrderTime == DateTime.MinValue)
                blocks["OrderTime"]["IsHide"] = true;
            else
                defdic.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd HH:mm"));
            //地址 
            if (string.IsNullOrEmpty(printerData.Address))
                blocks["Address"]["IsHide"] = true;
            else
                defdic.Add("{Address}", printerData.Address);

            // IsHide flags were written into the JObject above, so they are carried into this text
            // along with the template's layout.
            string text = JsonConvert.SerializeObject(root, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore
            });
            // Values pass through JsonEx.EscapeJson because they are spliced into JSON text that
            // is parsed again on the next line. The pattern matches a name of CJK characters,
            // letters, digits or underscores inside braces, such as "{ShopName}" or "{Address}".
            text = RegexHelper.Replace(text, Extension.JsonEx.EscapeJson(defdic), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
            // If the filled text is not valid JSON, or does not fit PageInfoOfLabel, Json.NET
            // throws here and no page is returned.
            PageInfoOfLabel task = JsonConvert.DeserializeObject<PageInfoOfLabel>(text);
            return task;
        }

        /// <summary>
        /// Same fields and rules as the FK1 label, using the "CommodityLabel2" saved template or
        /// its own built-in resource.
        /// </summary>
        private static PageInfoOfLabel ToTemplateOfCommodityLabel2(LabelTemplateData printerData, bool isDefault)
        {
            // Same flow as the FK1 builder; only the template code and the fallback resource
            // differ.
            string train = null;          //获得模板
            if (!isDefault)
            {
                // The context is disposed right after the lookup, as in the FK1 builder.
                using (DataBase baseObj = new DataBase())
                {
                    // Lookup is by the "CommodityLabel2" code for the current user.
                    List<PrintTemplate> trans = baseObj.Set<PrintTemplate>().Where(q => "CommodityLabel2".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Setting.UserInfo.user_id)).ToList();
                    // The first matching row wins when several exist for this user and code.
                    if (trans.Count > 0)
                        train = trans[0].Template;
                }
            }

            //第一次打印功能对模板未作修改默认为默认模板样式
            if (string.IsNullOrEmpty(train))
            {
                // Fallback resource for this label when nothing is saved or isDefault is true.
                StreamResourceInfo sri = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/奶茶标签.json", UriKind.Relative));
                using (StreamReader sr = new StreamReader(sri.Stream, System.Text.Encoding.UTF8))
                {
                    train = sr.ReadToEnd();
                }

            }

            //替换模板
            Dictionary<string, string> defdic = new Dictionary<string, string>();
            //转化JSON
            JObject root = JObject.Parse(train);
            // Indexed by the same ten block keys as FK1: ShopName, NumberOfDishes, Title, Taste,
            // TotalPrice, OrderNo, TableNo, Phone, OrderTime and Address.
            JToken blocks = root["Blocks"];

            //门店名称 
            if (string.IsNullOrEmpty(printerData.ShopName))
                blocks["ShopName"]["IsHide"] = true;
            else
                defdic.Add("{ShopName}", printerData.ShopName);
            //数量 
            if (string.IsNullOrEmpty(printerData.NumberOfDishes))
                blocks["NumberOfDishes"]["IsHide"] = true;
            else
                defdic.Add("{NumberOfDishes}", printerData.NumberOfDishes);
            //菜品名称 
            if (string.IsNullOrEmpty(printerData.Title))
                blocks["Title"]["IsHide"] = true;
            else
                defdic.Add("{Title}", printerData.Title);
            //口味
            if (printerData.Taste.Count == 0)
                blocks["Taste"]["IsHide"] = true;
            else
            {
                // Tastes print bracketed and run together, as on the FK1 label.
                List<string> listStr = printerData.Taste.ConvertAll(s => "(" + s + ")");
                // Stored under "{Taste}" in the same way as the FK1 label.
                defdic.Add("{Taste}", String.Join(string.Empty, listStr));
            }
            //总金额
            if (printerData.TotalPrice == decimal.Zero)
                blocks["TotalPrice"]["IsHide"] = true;
            else
                defdic.Add("{TotalPrice}", printerData.UnitPrice.ToString("￥0.##"));
            //订单号
            string OrderNo = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;
            // SerialNo takes precedence over OrderNo for this block.
            if (string.IsNullOrEmpty(OrderNo))
                blocks["OrderNo"]["IsHide"] = true;
            else
                defdic.Add("{OrderNo}", OrderNo);
            //台号 
            if (string.IsNullOrEmpty(printerData.TableNo))
                blocks["TableNo"]["IsHide"] = true;
            else
                defdic.Add("{TableNo}", printerData.TableNo);
            //手机号码 
            if (string.IsNullOrEmpty(printerData.Phone))
                blocks["Phone"]["IsHide"] = true;
            else
                defdic.Add("{Phone}", printerData.Phone);
            //下单时间 
            if (printerData.OrderTime == null || printerData.OrderTime == DateTime.MinValue)
                blocks["OrderTime"]["IsHide"] = true;
            else
                defdic.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd HH:mm"));
            //地址 
            if (string.IsNullOrEmpty(printerData.Address))
                blocks["Address"]["IsHide"] = true;
            else
                defdic.Add("{Address}", printerData.Address);

            // Hidden flags set above are already in root, so they go into this text.
            string text = JsonConvert.SerializeObject(root, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore
            });
            // Placeholders are filled with escaped values using the same pattern as the FK1 label.
            text = RegexHelper.Replace(text, Extension.JsonEx.EscapeJson(defdic), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
            PageInfoOfLabel task = JsonConvert.DeserializeObject<PageInfoOfLabel>(text);
            // Returns a freshly deserialized page; the template text itself is not changed in the
            // database.
            return task;
        }

        /// <summary>
        /// Clothing tag: fills only title, unit price and barcode.
        /// </summary>
        private static PageInfoOfLabel ToTemplateOfClothing(LabelTemplateData printerData, bool isDefault)
        {
            // Same load-then-fill flow as the food labels, with its own template code and fallback
            // resource.
            string train = null;          //获得模板
            if (!isDefault)
            {
                // The context is disposed as soon as the saved template is read.
                using (DataBase baseObj = new DataBase())
                {
                    // Lookup is by the "Clothing" code for the current user.
                    List<PrintTemplate> trans = baseObj.Set<PrintTemplate>().Where(q => "Clothing".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Setting.UserInfo.user_id)).ToList();
                    // When more than one saved row matches, the first in the list is used.
                    if (trans.Count > 0)
                        train = trans[0].Template;
                }
            }

            //第一次打印功能对模板未作修改默认为默认模板样式
            if (string.IsNullOrEmpty(train))
            {
                // Fallback resource for the clothing tag.
                StreamResourceInfo sri = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/商品标签二.json", UriKind.Relative));
                using (StreamReader sr = new StreamReader(sri.Stream, System.Text.Encoding.UTF8))
                {
                    train = sr.ReadToEnd();
                }

            }

            //替换模板
            Dictionary<string, string> defdic = new Dictionary<string, string>();
            //转化JSON
            JObject root = JObject.Parse(train);
            // Only the Title, UnitPrice, Barcode and BarcodeImage blocks are read here; no other
            // label field is put in the dictionary, so other placeholders in a clothing template
            // get no value from it.
            JToken blocks = root["Blocks"];

            //货号
            if (string.IsNullOrEmpty(printerData.Title))
                blocks["Title"]["IsHide"] = true;
            else
                defdic.Add("{Title}", printerData.Title);
            //可售性服饰吊牌价
            if (printerData.UnitPrice == decimal.Zero)
                blocks["UnitPrice"]["IsHide"] = true;
            else
                defdic.Add("{UnitPrice}", printerData.UnitPrice.ToString("￥0.##"));
            //商品编码
            if (string.IsNullOrEmpty(printerData.Barcode))
            {
                // Without a barcode, both the printed code text and the barcode image are hidden
                // together.
                blocks["Barcode"]["IsHide"] = true;
                // BarcodeImage never gets a dictionary value of its own; this is the only place it
                // is touched.
                blocks["BarcodeImage"]["IsHide"] = true;
            }
            else
                defdic.Add("{Barcode}", printerData.Barcode);

            // Serialize, fill placeholders and deserialize in the same way as the other labels.
            string text = JsonConvert.SerializeObject(root, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore
            });
            // At most "{Title}", "{UnitPrice}" and "{Barcode}" are in the dictionary here. The
            // price format "￥0.##" keeps up to two decimals and drops trailing zeros, so 59.90
            // prints as "￥59.9" and 60 as "￥60".
            text = RegexHelper.Replace(text, Extension.JsonEx.EscapeJson(defdic), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
            PageInfoOfLabel task = JsonConvert.DeserializeObject<PageInfoOfLabel>(text);
            // The caller gets a new page object built from the filled text.
            return task;
        }
    }
}
