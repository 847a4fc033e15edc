/*
 * Builds a printable shift-handover report page from ConnectTemplateData. It takes the current
 * user's stored "DailyStatement" print template, or the built-in resource, and parses it into a
 * JObject tree. It then edits that tree in place: blocks whose data is empty or zero are marked
 * IsHide, and each list section's row template is cloned once per entry. Row placeholders are
 * filled as each row is built, while section-level values wait in replaceKVP. At the end the tree
 * is serialised without defaults, the remaining placeholders are filled, and the text is read back
 * as a PageInfo.
 */
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Selvania.Common.Extension
{
    /// <summary>
    /// 交接班日报
    /// </summary>
    public static class ConnectTemplateDataEx
    {
        /// <summary>
        /// 转化为交接班报表模板
        /// </summary>
        /// <param name="data"></param>
        /// <param name="isDefault">是否使用默认的模板，而非用户自定义的</param>
        /// <returns></returns>
        public static PageInfo ToConnectTemplete(this ConnectTemplateData data, bool isDefault = false, bool ignoreCategory = false)
        {
            // Same template lookup as the table-change slip, using code "DailyStatement" and the
            // cash-report resource.
            string template = null;

            // Passing isDefault as true skips the database entirely and forces the built-in
            // resource template.
            if (!isDefault)
            {
                // A new Database is opened on each call and disposed once the query is read; the
                // filter matches both the code and the current user's UserId.
                using (var db_r = new Database())
                {
                    var q = db_r.Set<PrintTemplate>().Where(x => "DailyStatement".Equals(x.Code, StringComparison.Ordinal) && x.UserId == Global.Setting.User.UserId);
                    var ts = q.ToList();
                    // When several rows match, ts[0] is used, in whatever order the query returns
                    // them.
                    if (ts.Count > 0) template = ts[0].Template;
                }
            }

            // This covers both no matching row and a matching row whose Template is null or empty.
            if (string.IsNullOrEmpty(template))
            {
                // This is a relative pack URI into the MelveLor assembly's Res/PrintTemplate
                // folder.
                var stream = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/收银报表.json", UriKind.Relative));

                // The template is decoded as UTF-8, and disposing the reader also closes the
                // resource stream.
                using (var reader = new System.IO.StreamReader(stream.Stream, Encoding.UTF8))
                {
                    template = reader.ReadToEnd();
                }
            }

            // This holds only top-level placeholders. Dictionary.Add throws on a duplicate key,
            // and each key is added at most once on every path below.
            Dictionary<string, string> replaceKVP = new Dictionary<string, string>();

            // JObject.Parse throws if the template text is not valid JSON; every later edit
            // changes this tree in place.
            var jobj = JObject.Parse(template);

            // Block positions inside the template; the report JSON must keep this layout or the
            // wrong sections are hidden.
            const int _Main_Title = 0;
            // These are indexes into the top-level Blocks array.
            const int _ShiftBaseInfo = 1,
                _Turnover = 2,
                _PayInCash = 3,
                _Rechare = 4,
                _Refund = 5,
                _DishesClassification = 6;
            // These are indexes into the Blocks array inside the base-info section, not the top
            // level.
            const int _BaseInfo_Start = 0, _BaseInfo_End = 1, _BaseInfo_Cashier = 2, _BaseInfo_ShopName = 3, _BaseInfo_Turnover = 4, _BaseInfo_CountOfPay = 5;

            #region 标题 - 02

            // A null or empty title hides block 0 and leaves {Title} unfilled.
            if (string.IsNullOrEmpty(data.Title))
                ((JArray)jobj["Blocks"])[_Main_Title]["IsHide"] = true;
            else
                replaceKVP.Add("{Title}", JsonEx.EscapeJson(data.Title));

            #endregion

            #region 基础信息 - 03

            // The base-info section hides only when every one of its six fields is empty or zero.
            if ((data.BeginTime == null || data.BeginTime == DateTime.MinValue) && (data.EndTime == null || data.EndTime == DateTime.MinValue) && string.IsNullOrEmpty(data.Cashier) && string.IsNullOrEmpty(data.ShopName) && data.Turnover == 0 && data.CountOfPay == 0)
                ((JArray)jobj["Blocks"])[_ShiftBaseInfo]["IsHide"] = true;
            else
            {
                // BeginTime is nullable, and both null and DateTime.MinValue count as missing.
                if (data.BeginTime == null || data.BeginTime == DateTime.MinValue)
                    ((JArray)((JArray)jobj["Blocks"])[_ShiftBaseInfo]["Blocks"])[_BaseInfo_Start]["IsHide"] = true;
                else
                    replaceKVP.Add("{BeginTime}", data.BeginTime.Value.ToString("yyyy-MM-dd  HH:mm:ss"));

                // EndTime follows the same missing-value rule as BeginTime.
                if (data.EndTime == null || data.EndTime == DateTime.MinValue)
                    ((JArray)((JArray)jobj["Blocks"])[_ShiftBaseInfo]["Blocks"])[_BaseInfo_End]["IsHide"] = true;
                else
                    replaceKVP.Add("{EndTime}", data.EndTime.Value.ToString("yyyy-MM-dd  HH:mm:ss"));

                // The cashier and shop-name lines hide independently of each other.
                if (string.IsNullOrEmpty(data.Cashier))
                    ((JArray)((JArray)jobj["Blocks"])[_ShiftBaseInfo]["Blocks"])[_BaseInfo_Cashier]["IsHide"] = true;
                else
                    replaceKVP.Add("{Cashier}", JsonEx.EscapeJson(data.Cashier));

                // Only a null or empty name hides the line; whitespace still prints.
                if (string.IsNullOrEmpty(data.ShopName))
                    ((JArray)((JArray)jobj["Blocks"])[_ShiftBaseInfo]["Blocks"])[_BaseInfo_ShopName]["IsHide"] = true;
                else
                    replaceKVP.Add("{ShopName}", JsonEx.EscapeJson(data.ShopName));

                // A zero amount or count is treated as missing and its line is hidden rather than
                // printed as zero.
                if (data.Turnover == 0)
                    ((JArray)((JArray)jobj["Blocks"])[_ShiftBaseInfo]["Blocks"])[_BaseInfo_Turnover]["IsHide"] = true;
                else
                    replaceKVP.Add("{Turnover}", "￥" + data.Turnover.ToString("0.##"));

                // The count gets a 单 suffix, so 12 becomes "12单".
                if (data.CountOfPay == 0)
                    ((JArray)((JArray)jobj["Blocks"])[_ShiftBaseInfo]["Blocks"])[_BaseInfo_CountOfPay]["IsHide"] = true;
                else
                    replaceKVP.Add("{CountOfPay}", data.CountOfPay.ToString() + "单");
            }

            #endregion

            #region 营业额 - 04

            // Each section hides when its total is zero, even if the breakdown list has entries.
            if (data.TotalOfAmountByPaymentMethod == 0)
                ((JArray)jobj["Blocks"])[_Turnover]["IsHide"] = true;
            else
            {
                // The "0.##" format drops trailing zeros and rounds to two decimals: 100 gives
                // "￥100", 3.456 gives "￥3.46".
                replaceKVP.Add("{TotalOfAmountByPaymentMethod}", "￥" + data.TotalOfAmountByPaymentMethod.ToString("0.##"));

                // arr is a live reference into jobj, so RemoveAt and Add change the template that
                // is serialised at the end.
                var arr = ((JArray)((JArray)jobj["Blocks"])[_Turnover]["Blocks"]);

                // Child 1 is a row template: it is copied as JSON, removed, then copied once per
                // entry with {Name} and {Total} filled, so rows go after the remaining children.
                string sItem = JsonConvert.SerializeObject(arr[1]);

                arr.RemoveAt(1);

                // Each entry is a name and an amount. An empty collection leaves only the total
                // line, and a null collection makes foreach throw.
                foreach (var KVP in data.AmountByPaymentMethod)
                {
                    var kvp = new Dictionary<string, string>();

                    // Row placeholders are filled at once with a fresh dictionary, so {Name} and
                    // {Total} can recur across rows without clashing in replaceKVP.
                    kvp.Add("{Name}", JsonEx.EscapeJson(KVP.Key));
                    kvp.Add("{Total}", "￥" + KVP.Value.ToString("0.##"));

                    string s = RegexHelper.Replace(sItem, kvp, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
                    // The filled row text is parsed back as a JObject. A name that produced
                    // invalid JSON would throw here, which is why names pass through
                    // JsonEx.EscapeJson first.
                    arr.Add(Newtonsoft.Json.Linq.JObject.Parse(s));
                }
            }

            #endregion

            #region 现收 - 05

            // The coupon section repeats the payment-method pattern, with its row template at
            // child 1.
            if (data.TotalOfAmountByCoupon == 0)
                ((JArray)jobj["Blocks"])[_PayInCash]["IsHide"] = true;
            else
            {
                replaceKVP.Add("{TotalOfAmountByCoupon}", "￥" + data.TotalOfAmountByCoupon.ToString("0.##"));

                var arr = ((JArray)((JArray)jobj["Blocks"])[_PayInCash]["Blocks"]);

                string sItem = JsonConvert.SerializeObject(arr[1]);

                arr.RemoveAt(1);

                // Each key is a coupon name and each value is its amount.
                foreach (var KVP in data.AmountByCoupon)
                {
                    var kvp = new Dictionary<string, string>();
                    kvp.Add("{Name}", JsonEx.EscapeJson(KVP.Key));
                    kvp.Add("{Total}", "￥" + KVP.Value.ToString("0.##"));

                    string s = RegexHelper.Replace(sItem, kvp, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
                    arr.Add(Newtonsoft.Json.Linq.JObject.Parse(s));
                }
            }

            #endregion

            #region 充值 - 06

            // In the recharge section the values are tuples: Item1 is the count and Item2 is the
            // amount.
            if (data.TotalOfAmountByRecharge == 0)
                ((JArray)jobj["Blocks"])[_Rechare]["IsHide"] = true;
            else
            {
                replaceKVP.Add("{TotalOfAmountByRecharge}", "￥" + data.TotalOfAmountByRecharge.ToString("0.##"));

                var arr = ((JArray)((JArray)jobj["Blocks"])[_Rechare]["Blocks"]);

                // In the recharge section the row template is child 2, not 1.
                string sItem = JsonConvert.SerializeObject(arr[2]);

                // The children before index 2 stay in place, and the recharge rows are appended
                // after them.
                arr.RemoveAt(2);

                foreach (var KVP in data.AmountByRecharge)
                {
                    var kvp = new Dictionary<string, string>();

                    kvp.Add("{Name}", JsonEx.EscapeJson(KVP.Key));
                    // For example, Item1 of 3 and Item2 of 45 give {Count} "x3" and {Total} "￥45".
                    string count = null;

                    // A zero count leaves the count text empty, so no "x0" is printed.
                    if (KVP.Value.Item1 == 0)
                        count = string.Empty;
                    else
                        count = "x" + KVP.Value.Item1.ToString();

                    // An empty {Count} is still substituted, so the placeholder text never shows.
                    kvp.Add("{Count}", count);
                    kvp.Add("{Total}", "￥" + KVP.Value.Item2.ToString("0.##"));

                    string s = RegexHelper.Replace(sItem, kvp, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
                    arr.Add(Newtonsoft.Json.Linq.JObject.Parse(s));
                }
            }

            #endregion

            #region 退款 - 07

            // The refund section uses the same single-amount row layout as the coupon section.
            if (data.TotalOfAmountByRefund == 0)
                ((JArray)jobj["Blocks"])[_Refund]["IsHide"] = true;
            else
            {
                replaceKVP.Add("{TotalOfAmountByRefund}", "￥" + data.TotalOfAmountByRefund.ToString("0.##"));

                var arr = ((JArray)((JArray)jobj["Blocks"])[_Refund]["Blocks"]);

                string sItem = JsonConvert.SerializeObject(arr[1]);

                arr.RemoveAt(1);

                // Each key is a refund name and each value is its amount.
                foreach (var KVP in data.AmountByRefund)
                {
                    var kvp = new Dictionary<string, string>();
                    kvp.Add("{Name}", JsonEx.EscapeJson(KVP.Key));
                    kvp.Add("{Total}", "￥" + KVP.Value.ToString("0.##"));

                    string s = RegexHelper.Replace(sItem, kvp, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
                    arr.Add(Newtonsoft.Json.Linq.JObject.Parse(s));
                }
            }

            #endregion

            #region 菜品分类 - 08

            // ignoreCategory hides the dish-category section even when it has a total.
            if (data.TotalOfCategory == 0 || ignoreCategory)
                ((JArray)jobj["Blocks"])[_DishesClassification]["IsHide"] = true;
            else
            {
                // The category total is written into replaceKVP and only substituted at the end.
                replaceKVP.Add("{TotalOfCategory}", "￥" + data.TotalOfCategory.ToString("0.##"));

                var arr = ((JArray)((JArray)jobj["Blocks"])[_DishesClassification]["Blocks"]);

                // Child 2 is the category header template and child 3 is the goods row template;
                // children 0 and 1 stay.
                string s_categoryItem = JsonConvert.SerializeObject(arr[2]);
                string s_goodsItem = JsonConvert.SerializeObject(arr[3]);

                // Index 3 is removed before index 2 so the second removal still hits the intended
                // element.
                arr.RemoveAt(3);
                // After both removals, the appended rows follow children 0 and 1.
                arr.RemoveAt(2);

                // Each category header row is followed right away by its own goods rows.
                foreach (var category in data.CategoryList)
                {
                    var kvp = new Dictionary<string, string>();
                    // The same {Name} placeholder serves headers and goods because each template
                    // is filled on its own.
                    kvp.Add("{Name}", JsonEx.EscapeJson(category.Name));
                    kvp.Add("{TotalPrice}", "￥" + category.TotalPrice.ToString("0.##"));

                    string s = RegexHelper.Replace(s_categoryItem, kvp, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
                    arr.Add(Newtonsoft.Json.Linq.JObject.Parse(s));

                    foreach (var goods in category.GoodsList)
                    {
                        kvp = new Dictionary<string, string>();
                        kvp.Add("{Name}", JsonEx.EscapeJson(goods.Name));
                        // Counts use "0.##" too, so 2 prints "x2" and a fractional count such as
                        // 1.5 prints "x1.5".
                        kvp.Add("{Count}", "x" + goods.Count.ToString("0.##"));
                        kvp.Add("{Total}", "￥" + goods.TotalPrice.ToString("0.##"));

                        s = RegexHelper.Replace(s_goodsItem, kvp, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
                        arr.Add(Newtonsoft.Json.Linq.JObject.Parse(s));
                    }
                }
            }

            #endregion

            // Section totals in replaceKVP are filled only here, after all rows are built; row
            // placeholders were already filled above.
            string sjson = RegexHelper.Replace(JsonConvert.SerializeObject(jobj, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
            }), replaceKVP, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

            // Hidden blocks remain in the page with IsHide set, and their unfilled placeholders
            // remain as literal text.
            PageInfo info = JsonConvert.DeserializeObject<PageInfo>(sjson);

            // Each call returns a newly deserialised PageInfo.
            return info;
        }
    }
}
