/*
 * Builds a printable cashier shift report as a PageInfo, loading the template the same way as the
 * table-change slip but under code "DailyStatement". Header fields and summary sections are hidden
 * when their value is null, empty or zero. Otherwise their values go into a shared placeholder
 * dictionary that is applied once, after all sections are built. Each list section keeps one or
 * two row-template children, which are serialized to strings and removed. Then one filled copy per
 * data entry is appended, so the final JSON holds as many rows as the data has entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Windows;
using System.Windows.Resources;
using Global;

namespace Selvania.Common
{
    /// <summary>
    /// 收银报表
    /// </summary>
    public static class ConnectTemplateDataEx
    {
        /// <summary>
        /// ignoreCategory hides the category section even when its total is non-zero. isDefault
        /// works as in the table-change slip.
        /// </summary>
        public static PageInfo ToConnectTemplete(this ConnectTemplateData data, bool isDefault = false, bool ignoreCategory = false)
        {
            string train = null;//获得模板
            if (!isDefault)
            {
                using (DataBase baseObj = new DataBase())
                {
                    // Only the first matching row is used, and user info must be loaded for the
                    // user_id lookup.
                    List<PrintTemplate> trans = baseObj.Set<PrintTemplate>().Where(q => "DailyStatement".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Setting.UserInfo.user_id)).ToList();
                    if (trans.Count > 0)
                        train = trans[0].Template;
                }
            }

            //第一次打印功能对收银报表模板未作修改默认为收银报表模板样式
            if (String.IsNullOrEmpty(train))
            {
                // Fallback when isDefault is true or no saved template has content.
                StreamResourceInfo sri = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/收银报表.json", UriKind.Relative));
                using (StreamReader sr = new StreamReader(sri.Stream, Encoding.UTF8))
                {
                    train = sr.ReadToEnd();
                }

            }

            //替换模板
            Dictionary<string, string> defdic = new Dictionary<string, string>();
            //转化JSON
            JObject root = JObject.Parse(train);

            // Positions in the top-level Blocks array; 0 is the title. The info block is hidden
            // only when all six of its fields are empty or zero; otherwise children 0 to 5 (begin,
            // end, cashier, shop, turnover, order count) are hidden one by one. Times are printed
            // with two spaces between date and time.
            const int i_ConnectInfo = 1;
            const int i_TradeSummary = 2;
            const int i_CouponSummary = 3;
            const int i_RechargeSummary = 4;
            const int i_RefundSummary = 5;
            const int i_Category = 6;

            //文本框1内容
            if (string.IsNullOrEmpty(data.Title))
                root["Blocks"][0]["IsHide"] = true;
            else
                defdic.Add("{Title}", data.Title);

            //交接信息内容
            if ((data.BeginTime == null || data.BeginTime == DateTime.MinValue) && (data.EndTime == null || data.EndTime == DateTime.MinValue) && string.IsNullOrEmpty(data.Cashier) && string.IsNullOrEmpty(data.ShopName) && data.Turnover == decimal.Zero && data.CountOfPay == 0)
                root["Blocks"][i_ConnectInfo]["IsHide"] = true;
            else
            {
                //交班时间
                if (data.BeginTime == null || data.BeginTime == DateTime.MinValue)
                    root["Blocks"][i_ConnectInfo]["Blocks"][0]["IsHide"] = true;
                else
                    defdic.Add("{BeginTime}", data.BeginTime.Value.ToString("yyyy-MM-dd  HH:mm:ss"));

                //接班时间
                if (data.EndTime == null || data.EndTime == DateTime.MinValue)
                    root["Blocks"][i_ConnectInfo]["Blocks"][1]["IsHide"] = true;
                else
                    defdic.Add("{EndTime}", data.EndTime.Value.ToString("yyyy-MM-dd  HH:mm:ss"));

                //收银员
                if (string.IsNullOrEmpty(data.Cashier))
                    root["Blocks"][i_ConnectInfo]["Blocks"][2]["IsHide"] = true;
                else
                    defdic.Add("{Cashier}", data.Cashier);

                //门店
                if (string.IsNullOrEmpty(data.ShopName))
                    root["Blocks"][i_ConnectInfo]["Blocks"][3]["IsHide"] = true;
                else
                    defdic.Add("{ShopName}", data.ShopName);

                //营业额
                if (data.Turnover == decimal.Zero)
                    root["Blocks"][i_ConnectInfo]["Blocks"][4]["IsHide"] = true;
                else
                    defdic.Add("{Turnover}", "￥" + data.Turnover.ToString("0.##"));

                //订单总数
                if (data.CountOfPay == 0)
                    root["Blocks"][i_ConnectInfo]["Blocks"][5]["IsHide"] = true;
                else
                    defdic.Add("{CountOfPay}", data.CountOfPay.ToString() + "单");
            }


            //交班支付方式交易汇总
            if (data.TotalOfAmountByPaymentMethod == decimal.Zero)
                root["Blocks"][i_TradeSummary]["IsHide"] = true;
            else
            {
                // Totals use "0.##", so 12.50 prints "￥12.5", 100 prints "￥100", and 3.456 rounds
                // to "￥3.46". The decimal separator follows the current culture.
                defdic.Add("{TotalOfAmountByPaymentMethod}", "￥" + data.TotalOfAmountByPaymentMethod.ToString("0.##"));
                // Child 1 is the row template. It is kept as a string and removed, then one filled
                // copy per payment method is appended to the end of the array, so the rows follow
                // the children that remain.
                JArray array = root["Blocks"][i_TradeSummary]["Blocks"] as JArray;
                string tempStr = JsonConvert.SerializeObject(array[1]);
                array.RemoveAt(1);
                foreach (var item in data.AmountByPaymentMethod)
                {
                    // Each row gets its own dictionary and is filled right away. defdic.Add would
                    // throw on a repeated key such as {Name}, so row values can't go there. The
                    // rows are already filled before the final pass.
                    Dictionary<string, string> tempDic = new Dictionary<string, string>();
                    tempDic.Add("{Name}", item.Key);
                    tempDic.Add("{Total}", "￥" + item.Value.ToString("0.##"));
                    string tempStr1 = RegexHelper.Replace(tempStr, tempDic, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
                    array.Add(JObject.Parse(tempStr1));
                }
            }




            //优惠方式汇总
            if (data.TotalOfAmountByCoupon == decimal.Zero)
                root["Blocks"][i_CouponSummary]["IsHide"] = true;
            else
            {
                defdic.Add("{TotalOfAmountByCoupon}", "￥" + data.TotalOfAmountByCoupon.ToString("0.##"));

                // Same row-template expansion as the payment section, with child 1 as the template
                // for each coupon entry.
                JArray array = root["Blocks"][i_CouponSummary]["Blocks"] as JArray;
                string tempStr = JsonConvert.SerializeObject(array[1]);
                array.RemoveAt(1);
                foreach (var item in data.AmountByCoupon)
                {
                    Dictionary<string, string> tempDic = new Dictionary<string, string>();
                    tempDic.Add("{Name}", item.Key);
                    tempDic.Add("{Total}", "￥" + item.Value.ToString("0.##"));
                    string tempStr1 = RegexHelper.Replace(tempStr, tempDic, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
                    array.Add(JObject.Parse(tempStr1));
                }
            }

            //会员充值统计
            if (data.TotalOfAmountByRecharge == decimal.Zero)
                root["Blocks"][i_RechargeSummary]["IsHide"] = true;
            else
            {
                defdic.Add("{TotalOfAmountByRecharge}", "￥" + data.TotalOfAmountByRecharge.ToString("0.##"));
                JArray array = root["Blocks"][i_RechargeSummary]["Blocks"] as JArray;
                // The recharge row template is child 2, so children 0 and 1 stay in place ahead of
                // the appended rows.
                string tempStr = JsonConvert.SerializeObject(array[2]);
                array.RemoveAt(2);
                foreach (var item in data.AmountByRecharge)
                {
                    Dictionary<string, string> tempDic = new Dictionary<string, string>();
                    tempDic.Add("{Name}", item.Key);
                    // Item1 is a count and Item2 an amount. For example, (3, 150) gives "x3" and
                    // "￥150", while a count of 0 leaves the count text empty instead of printing
                    // "x0".
                    string t = null;
                    if (item.Value.Item1 == 0)
                        t = string.Empty;
                    else
                        t = "x" + item.Value.Item1.ToString();
                    tempDic.Add("{Count}", t);
                    tempDic.Add("{Total}", "￥" + item.Value.Item2.ToString("0.##"));
                    string tempStr1 = RegexHelper.Replace(tempStr, tempDic, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
                    array.Add(JObject.Parse(tempStr1));
                }
            }

            //退款方式
            if (data.TotalOfAmountByRefund == decimal.Zero)
                root["Blocks"][i_RefundSummary]["IsHide"] = true;
            else
            {
                defdic.Add("{TotalOfAmountByRefund}", "￥" + data.TotalOfAmountByRefund.ToString("0.##"));
                // Refund rows follow the same pattern, with child 1 as the template.
                JArray array = root["Blocks"][i_RefundSummary]["Blocks"] as JArray;
                string tempStr = JsonConvert.SerializeObject(array[1]);
                array.RemoveAt(1);
                foreach (var item in data.AmountByRefund)
                {
                    Dictionary<string, string> tempDic = new Dictionary<string, string>();
                    tempDic.Add("{Name}", item.Key);
                    tempDic.Add("{Total}", "￥" + item.Value.ToString("0.##"));
                    string tempStr1 = RegexHelper.Replace(tempStr, tempDic, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
                    array.Add(JObject.Parse(tempStr1));
                }
            }

            //类别统计
            if (data.TotalOfCategory == decimal.Zero || ignoreCategory)
                root["Blocks"][i_Category]["IsHide"] = true;
            else
            {
                defdic.Add("{TotalOfCategory}", "￥" + data.TotalOfCategory.ToString("0.##"));
                JArray array = root["Blocks"][i_Category]["Blocks"] as JArray;
                // Two templates are used here: child 2 for a category row and child 3 for a goods
                // row. Index 3 is removed before index 2 so the first removal does not shift the
                // second.
                string tempStr1 = JsonConvert.SerializeObject(array[2]);
                string tempStr2 = JsonConvert.SerializeObject(array[3]);
                array.RemoveAt(3);
                array.RemoveAt(2);
                // Rows are appended interleaved: each category row is followed by its goods rows.
                // For example, category A with goods g1 and g2, then category B with g3, gives A,
                // g1, g2, B, g3.
                foreach (var item in data.CategoryList)
                {
                    Dictionary<string, string> tempDic = new Dictionary<string, string>();
                    tempDic.Add("{Name}", item.Name);
                    tempDic.Add("{TotalPrice}", "￥" + item.TotalPrice.ToString("0.##"));
                    string tempStr3 = RegexHelper.Replace(tempStr1, tempDic, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
                    array.Add(JObject.Parse(tempStr3));
                    foreach (var item1 in item.GoodsList)
                    {
                        Dictionary<string, string> tempDic1 = new Dictionary<string, string>();
                        tempDic1.Add("{Name}", item1.Name);
                        // Counts also use "0.##", so a count of 2 prints "x2".
                        tempDic1.Add("{Count}", "x" + item1.Count.ToString("0.##"));
                        tempDic1.Add("{Total}", "￥" + item1.TotalPrice.ToString("0.##"));
                        string tempStr4 = RegexHelper.Replace(tempStr2, tempDic1, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
                        array.Add(JObject.Parse(tempStr4));
                    }
                }
            }

            // Hidden sections stay in the JSON, flagged with IsHide, so the index constants stay
            // valid until the end.
            string text = JsonConvert.SerializeObject(root, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore
            });
            // This final pass fills the title, header fields and section totals collected in
            // defdic, using the same braced-token pattern as the row replacements.
            text = RegexHelper.Replace(text, defdic, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
            PageInfo task = JsonConvert.DeserializeObject<PageInfo>(text);
            return task;
        }
    }
} 
