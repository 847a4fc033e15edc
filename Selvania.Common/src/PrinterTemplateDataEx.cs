/*
 * Turns receipt data into a PageInfo layout by filling a JSON template. ToTemplate picks a builder
 * by receipt type. Each builder loads the current user's saved template for its code, or the
 * bundled resource when none is saved or isDefault is set. It then walks fixed block positions,
 * marking empty sections hidden and collecting placeholder values. Goods rows are cloned from a
 * row prototype and filled one by one, page-level placeholders are substituted in one pass over
 * the serialized text, and the text is deserialized into PageInfo, with EscapeJson keeping
 * substituted text valid inside JSON strings.
 */
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Selvania.Common
{
    /// <summary>
    /// 小票模板
    /// </summary>
    public static class PrinterTemplateDataEx
    {
        /// <summary>
        ///     转换为页面数据
        /// </summary>
        /// <param name="printerData">小票数据</param>
        /// <param name="printerTemplateType">模板类型</param>
        /// <param name="isDefault">是否使用默认模板</param>
        /// <returns>页面数据</returns>
        public static PageInfo ToTemplate(this PrinterTemplateData printerData, PrinterTemplateType printerTemplateType, bool isDefault = false)
        {
            // Maps each receipt type to its builder. The six kitchen-style types at the bottom all
            // share one kitchen template.
            switch (printerTemplateType)
            {
                // Pre-settlement receipts load the stored template whose code is PreOrderSheet and
                // use the eight-block layout: title, shop name, table line, header, goods,
                // statistics, member section and footer.
                case PrinterTemplateType.PreKnot:
                    // 预结单
                    return ToPreKnotTemplate(printerData, isDefault);

                // The checkout receipt uses exactly the same block positions and fill rules as the
                // pre-settlement receipt. Only its stored template code, PrintFk3, and its bundled
                // file differ.
                case PrinterTemplateType.BillFk:
                    // 结账单
                    return ToBillTemplate(printerData, isDefault);

                // The guest receipt has seven top-level blocks and no member section. Its
                // statistics area ignores payment method and change, and its footer carries only
                // the note.
                case PrinterTemplateType.SingleStation:
                    // 宾客单
                    return ToTemplateOfSingleStation(printerData, isDefault);

                // The total-order receipt keeps the member section but prints the current time in
                // its footer in place of a settle time.
                case PrinterTemplateType.AlwaysSingle:
                    // 小票总单
                    return ToTemplateOfAlwaysSingle(printerData, isDefault);

                // The delivery receipt puts a customer block at index 3, ahead of the order
                // header, and adds a freight block between goods and statistics.
                case PrinterTemplateType.DistributionFk:
                    // 配送单
                    return ToTemplateOfDistributionFk(printerData, isDefault);

                // The takeout receipt replaces the table line with the payment method, adds a
                // freight block and ends with a nested delivery footer.
                case PrinterTemplateType.TakeOutFk:
                    // 外卖单
                    return ToTemplateOfTakeOutFk(printerData, isDefault);

                // These six types share one template code, AddFood, and one set of fill rules, so
                // the same data gives the same page whichever of them is passed.
                case PrinterTemplateType.AddFoodBill:
                case PrinterTemplateType.CheckIn:
                case PrinterTemplateType.CashTransfer:
                case PrinterTemplateType.RefundFk:
                case PrinterTemplateType.ConsumeFk:
                case PrinterTemplateType.ReportSheetFk:
                    // 厨打单
                    return ToTemplateOfAddFood(printerData, isDefault);

                // Any type not listed raises KeyNotFoundException instead of returning an empty
                // page.
                default:
                    // Nothing is logged before the throw, so handling an unsupported type is left
                    // entirely to the caller.
                    throw new KeyNotFoundException("暂不支持该模板！");
            }
        }

        /// <summary>
        ///     转换为预结单的页面数据
        /// </summary>
        /// <param name="printerData">小票数据</param>
        /// <param name="isDefault">是否使用默认模板</param>
        /// <returns>页面数据</returns>
        public static PageInfo ToPreKnotTemplate(PrinterTemplateData printerData, bool isDefault = false)
        {
            // 获取模板
            string jsonStr = null;
            // When isDefault is set, the database is skipped and the bundled resource is always
            // used.
            if (!isDefault)
            {
                // A new DataBase context is opened and disposed on every build. Each print
                // therefore reads the template as it is stored at that moment, and a template
                // saved between two prints takes effect on the next one.
                using (var dataBase = new DataBase())
                {
                    // Takes the first saved template whose Code matches exactly (ordinal
                    // comparison) and which belongs to the current user. When there is none, or
                    // its text is empty, the bundled default below is used.
                    var list = dataBase.Set<PrintTemplate>().Where(q => "PreOrderSheet".Equals(q.Code, StringComparison.Ordinal)
                        && q.UserId.Equals(Global.Setting.UserInfo.user_id)).ToList();
                    // All matching rows are loaded, and no ordering is applied. When one user has
                    // several rows with this code, whichever row the query returns first is used.
                    if (list.Count > 0)
                        jsonStr = list[0].Template;
                }
            }
            // An empty string from the database counts the same as no row, so the bundled default
            // is used.
            if (string.IsNullOrEmpty(jsonStr))
            {
                // The resource is read from the WPF application package. It is decoded as UTF-8 so
                // the Chinese text in the template stays intact.
                var info = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/预结单.json", UriKind.Relative));
                using (var sr = new StreamReader(info.Stream, Encoding.UTF8))
                {
                    // The whole resource is read into one string, because the template is parsed
                    // as a single JSON object below.
                    jsonStr = sr.ReadToEnd();
                }
            }

            #region 填充数据

            // These positions index the top-level Blocks array of the template. Both a user's
            // saved template and the bundled default must keep this order, or the wrong sections
            // are hidden or filled.
            int headBlockIndex = 3;         // 单据头部容器位置
            int goodsBlockIndex = 4;        // 商品列表容器位置
            // Inside the statistics area, children 1 to 3 are the count and price line, the coupon
            // and payment line, and the change and paid-in line. Child 0 is never hidden or filled
            // by this method.
            int goodsSatBlockIndex = 5;     // 统计区域容器位置
            // Member section children 1 to 4 are name, card number, balance and points. Child 0 is
            // left as the template has it.
            int groupMemberBlockIndex = 6;  // 会员区域容器位置
            // Footer children 1 to 4 are settle time, phone, address and note, and child 0 is
            // never touched here.
            int footBlockIndex = 7;         // 尾部容器位置

            // The page-level placeholders collected here are applied once, over the whole
            // serialized page, after every section has set its hide flags. Each key is added at
            // most once on any path, because Dictionary.Add throws on a repeat.
            Dictionary<string, string> replaceData = new Dictionary<string, string>();

            // 解析json数据
            var jsonObj = JObject.Parse(jsonStr);

            #region 标题头
            // Hiding follows one rule throughout: a missing or empty value sets IsHide on its
            // block; otherwise the value goes into the replacement map.
            if (string.IsNullOrEmpty(printerData.Title))
                jsonObj["Blocks"][1]["IsHide"] = true;
            else
                replaceData.Add("{Title}", printerData.Title);

            // 店名
            if (string.IsNullOrEmpty(printerData.ShopName))
                jsonObj["Blocks"][0]["IsHide"] = true;
            else
                replaceData.Add("{ShopName}", printerData.ShopName);

            // 桌号/牌号
            if (string.IsNullOrEmpty(printerData.TableNo))
                jsonObj["Blocks"][2]["IsHide"] = true;
            else
            {
                // Dine-in mode labels the number as a table number; any other mode labels it as a
                // pickup number.
                replaceData.Add("{LebelOfTableNo}", Global.Setting.IsDinner ? "桌号" : "牌号");
                // The label and the number are always added together, so a visible table line
                // never gets one without the other.
                replaceData.Add("{TableNo}", printerData.TableNo);
            }
            #endregion

            #region 单据信息
            // 单号
            var no = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;

            // The whole header block is hidden only when all four fields are absent: no number, no
            // order time, no guests and no cashier. If any one is present, the hiding moves down
            // to the individual lines.
            if (string.IsNullOrEmpty(no)
                && (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue)
                && printerData.PersonNum <= 0
                && string.IsNullOrEmpty(printerData.Cashier))
            {
                // 单据信息
                jsonObj["Blocks"][headBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 单号
                if (string.IsNullOrEmpty(no))
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                    replaceData.Add("{OrderNo}", no);

                // 结账时间
                if (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue)
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));

                // 结账人信息
                if (printerData.PersonNum <= 0
                    && string.IsNullOrEmpty(printerData.Cashier))
                {
                    // The cashier and guest count share one line, so it is hidden only when both
                    // are absent. Otherwise each half is hidden on its own.
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][2]["IsHide"] = true;
                }
                else
                {
                    // 收银员
                    if (string.IsNullOrEmpty(printerData.Cashier))
                        jsonObj["Blocks"][headBlockIndex]["Blocks"][2]["Blocks"][0]["IsHide"] = true;
                    else
                        replaceData.Add("{Cashier}", printerData.Cashier);

                    // 就餐人数
                    if (printerData.PersonNum <= 0)
                        jsonObj["Blocks"][headBlockIndex]["Blocks"][2]["Blocks"][1]["IsHide"] = true;
                    else
                        replaceData.Add("{PersonNum}", printerData.PersonNum.ToString("0"));
                }
            }
            #endregion

            #region 商品信息

            // 商品列表
            if (printerData.GoodsList.Count == 0)
                jsonObj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 移除原模板中的数据
                var JArray = jsonObj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                // The goods container's fourth child is the row prototype: it is serialized to
                // text before removal, and each goods item gets its own copy with the placeholders
                // filled. The new rows are appended after the container's first three children, so
                // goods print in list order below them.
                var itemStr = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(jsonObj, string.Format("Blocks[{0}].Blocks[3]", goodsBlockIndex)));
                // Removing the prototype keeps its unfilled placeholders off the page. This needs
                // at least four children in the goods container of both the stored and the bundled
                // template.
                JArray.RemoveAt(3);
                // Rows are appended in GoodsList order. Any children the container has after the
                // prototype stay ahead of the new rows, because Add always puts a row at the end
                // of the array.
                foreach (var goods in printerData.GoodsList)
                {
                    // A fresh dictionary per item lets every row reuse the same placeholder keys
                    // without Dictionary.Add throwing on a duplicate key.
                    var replaceGoodsData = new Dictionary<string, string>();

                    // 商品名
                    replaceGoodsData.Add("{GoodsName}", EscapeJson(goods.Name));
                    // A zero or negative count adds no quantity entry. Count-priced goods print as
                    // "x" plus the count, so 2 gives "x2". Other goods print as weight: 0.5 gives
                    // "0.5kg" and 1.2345 gives "1.235kg", because "k" and "g" are literal
                    // characters in the custom format.
                    if (goods.Count > 0)
                    {
                        // 商品数量
                        if (goods.PricingMethod == EnumPricingMethod.Count)
                            replaceGoodsData.Add("{GoodsCount}", "x" + goods.Count.ToString("0.##"));
                        else
                            replaceGoodsData.Add("{GoodsCount}", goods.Count.ToString("0.###kg"));
                    }
                    // Price entries are added only for positive amounts. "0.##" keeps at most two
                    // decimals, so 12.5 gives "12.5", 3 gives "3" and 1.236 gives "1.24".
                    if (goods.UnitPrice > 0)
                        // 商品单价
                        replaceGoodsData.Add("{GoodsUnitPrice}", goods.UnitPrice.ToString("0.##"));
                    // An item whose total is 0 or less gets no {GoodsTotalPrice} entry. How the
                    // unmatched key in its row text is then treated is decided by
                    // RegexHelper.Replace, not by this method.
                    if (goods.TotalPrice > 0)
                        // 商品总价
                        replaceGoodsData.Add("{GoodsTotalPrice}", goods.TotalPrice.ToString("0.##"));
                    // Per-row replacement runs on the JSON text of the prototype. The pattern only
                    // matches braces around letters, digits, underscores or CJK characters, so a
                    // key must look like "{GoodsName}" to be found.
                    var jsonItemStr = RegexHelper.Replace(itemStr, replaceGoodsData, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

                    // Each filled row is parsed back into a JObject. The substituted values
                    // therefore end up inside the JSON text that is parsed here.
                    JArray.Add(JObject.Parse(jsonItemStr));
                }
            }
            #endregion

            #region 统计区域

            // 统计区域
            if (printerData.GoodsTatolCount <= 0
                && printerData.OriginalPrice <= 0
                && printerData.Coupon <= 0
                && string.IsNullOrEmpty(printerData.PaymentMethod)
                && printerData.Change <= 0
                && printerData.PaidIn <= 0)
            {
                // The statistics block hides only when all six values are absent. A value that is
                // zero still prints when its partner on the same line is set. For example, Coupon
                // 0 with a payment method gives "0", and Change 0 with PaidIn 50 gives "0" and
                // "50".
                jsonObj["Blocks"][goodsSatBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 统计数值部分
                if (printerData.GoodsTatolCount <= 0 && printerData.OriginalPrice <= 0)
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                {
                    // 商品总数量
                    replaceData.Add("{GoodsTatolCount}", printerData.GoodsTatolCount.ToString("0.##"));
                    // 原金额
                    replaceData.Add("{OriginalPrice}", printerData.OriginalPrice.ToString("0.##"));
                }
                // 统计金币部分
                if (printerData.Coupon <= 0 && string.IsNullOrEmpty(printerData.PaymentMethod))
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    // 优惠金额
                    replaceData.Add("{Coupon}", printerData.Coupon.ToString("0.##"));
                    // 结账方式
                    replaceData.Add("{PaymentMethod}", printerData.PaymentMethod);
                }
                // 找零已付的情况
                if (printerData.Change <= 0 && printerData.PaidIn <= 0)
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                {
                    // 找零
                    replaceData.Add("{Change}", printerData.Change.ToString("0.##"));
                    // 已付
                    replaceData.Add("{PaidIn}", printerData.PaidIn.ToString("0.##"));
                }
            }
            #endregion

            #region 会员区域

            // 会员区域
            if ((string.IsNullOrEmpty(printerData.MemberName) || printerData.MemberName == "散客")
                && string.IsNullOrEmpty(printerData.MemberCardNo)
                && printerData.AvailableAmount <= 0
                && printerData.MemberConsumption <= 0
                && printerData.Integral <= 0
                && printerData.IntegralSum <= 0)
            {
                // The section counts as empty when the name is empty or equal to 散客 and every
                // card, balance and points value is absent. A name of 散客 with a card number
                // therefore shows the section but hides the name line.
                jsonObj["Blocks"][groupMemberBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 会员姓名
                if (string.IsNullOrEmpty(printerData.MemberName) || printerData.MemberName == "散客")
                    jsonObj["Blocks"][groupMemberBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{MemberName}", printerData.MemberName);

                // 卡号
                if (string.IsNullOrEmpty(printerData.MemberCardNo))
                    jsonObj["Blocks"][groupMemberBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    replaceData.Add("{MemberCardNo}", printerData.MemberCardNo);

                // 余额部分
                if (printerData.AvailableAmount <= 0 && printerData.MemberConsumption <= 0)
                    jsonObj["Blocks"][groupMemberBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                {
                    // 卡内余额
                    replaceData.Add("{AvailableAmount}", printerData.AvailableAmount.ToString("0.##"));
                    // 挂账记录
                    replaceData.Add("{MemberConsumption}", printerData.MemberConsumption.ToString("0.##"));
                }

                // 积分部分
                if (printerData.Integral <= 0 && printerData.IntegralSum <= 0)
                    jsonObj["Blocks"][groupMemberBlockIndex]["Blocks"][4]["IsHide"] = true;
                else
                {
                    // 当前积分
                    replaceData.Add("{Integral}", printerData.Integral.ToString("0.##"));
                    // 积分总计
                    replaceData.Add("{IntegralSum}", printerData.IntegralSum.ToString("0.##"));
                }
            }
            #endregion

            #region 账单时间和备注
            // The footer is hidden only when the settle time, phone, address and note are all
            // absent.
            if ((!printerData.SettleTime.HasValue || printerData.SettleTime == DateTime.MinValue)
                && string.IsNullOrEmpty(printerData.Phone)
                && string.IsNullOrEmpty(printerData.Address)
                && string.IsNullOrEmpty(printerData.Note))
            {
                // A settle time of DateTime.MinValue counts as missing, the same as null. So a
                // receipt with only a phone number still shows the footer, with the settle-time,
                // address and note lines hidden.
                jsonObj["Blocks"][footBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 结算时间
                if (!printerData.SettleTime.HasValue || printerData.SettleTime == DateTime.MinValue)
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{SettleTime}", printerData.SettleTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));

                // 电话
                if (string.IsNullOrEmpty(printerData.Phone))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    replaceData.Add("{Phone}", printerData.Phone);

                // 地址
                if (string.IsNullOrEmpty(printerData.Address))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                    replaceData.Add("{Address}", printerData.Address);

                // 备注
                if (string.IsNullOrEmpty(printerData.Note))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][4]["IsHide"] = true;
                else
                    replaceData.Add("{Note}", printerData.Note);
            }

            #endregion

            // 注入
            var jsonStr2 = JsonConvert.SerializeObject(jsonObj, new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
            });
            // Substitution happens on text, not on JObjects. Goods rows were filled earlier with
            // their own dictionary, so only page-level keys remain to be matched here.
            jsonStr = RegexHelper.Replace(jsonStr2, EscapeJson(replaceData), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

            #endregion

            // The filled text is deserialized straight into PageInfo. Any property the template
            // gives that PageInfo lacks is ignored by the default Json.NET settings.
            return JsonConvert.DeserializeObject<PageInfo>(jsonStr);
        }

        /// <summary>
        ///     转换为结账单的页面数据
        /// </summary>
        /// <param name="printerData">小票数据</param>
        /// <param name="isDefault">是否使用默认模板</param>
        /// <returns>页面数据</returns>
        public static PageInfo ToBillTemplate(PrinterTemplateData printerData, bool isDefault = false)
        {
            // 获取模板
            string jsonStr = null;
            // Passing isDefault as true skips the database entirely and always loads the bundled
            // checkout template, whatever the current user has saved.
            if (!isDefault)
            {
                // The context is disposed as soon as the query finishes, before any JSON is
                // parsed.
                using (var dataBase = new DataBase())
                {
                    // The checkout receipt is stored under its own template code, separate from
                    // the pre-settlement one.
                    var list = dataBase.Set<PrintTemplate>().Where(q => "PrintFk3".Equals(q.Code, StringComparison.Ordinal)
                        && q.UserId.Equals(Global.Setting.UserInfo.user_id)).ToList();
                    // The first row the query returns wins. If its Template is empty, the bundled
                    // file is used below.
                    if (list.Count > 0)
                        jsonStr = list[0].Template;
                }
            }
            if (string.IsNullOrEmpty(jsonStr))
            {
                // The checkout layout read from this resource must have the same eight block
                // positions as the indexes set below. A different order would hide or fill the
                // wrong sections.
                var info = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/结账单.json", UriKind.Relative));
                // Decoding as UTF-8 keeps the Chinese labels in the bundled checkout template
                // intact.
                using (var sr = new StreamReader(info.Stream, Encoding.UTF8))
                {
                    jsonStr = sr.ReadToEnd();
                }
            }

            #region 填充数据

            // Same layout as the pre-settlement receipt. Only the stored template code and the
            // bundled file differ, so both methods must be changed together.
            int headBlockIndex = 3;         // 单据头部容器位置
            // The goods container at index 4 must hold at least four children, with the row
            // prototype at child 3, in both the stored and the bundled checkout template.
            int goodsBlockIndex = 4;        // 商品列表容器位置
            int goodsSatBlockIndex = 5;     // 统计区域容器位置
            int groupMemberBlockIndex = 6;  // 会员区域容器位置
            int footBlockIndex = 7;         // 尾部容器位置

            // Keys collected here are applied only after the whole tree has been serialized, so
            // every hide flag set later in this method still takes effect first.
            Dictionary<string, string> replaceData = new Dictionary<string, string>();

            // 解析json数据
            var jsonObj = JObject.Parse(jsonStr);

            #region 标题头
            // Top-level child 1 is the title and child 0 the shop name. They are checked in this
            // order, but the order has no effect, because each check touches only its own block.
            if (string.IsNullOrEmpty(printerData.Title))
                jsonObj["Blocks"][1]["IsHide"] = true;
            else
                replaceData.Add("{Title}", printerData.Title);

            // 店名
            if (string.IsNullOrEmpty(printerData.ShopName))
                jsonObj["Blocks"][0]["IsHide"] = true;
            else
                replaceData.Add("{ShopName}", printerData.ShopName);

            // 桌号/牌号
            if (string.IsNullOrEmpty(printerData.TableNo))
                jsonObj["Blocks"][2]["IsHide"] = true;
            else
            {
                // IsDinner is read from the global settings on every build, so changing the
                // setting changes the label on the next receipt without reloading the template.
                replaceData.Add("{LebelOfTableNo}", Global.Setting.IsDinner ? "桌号" : "牌号");
                replaceData.Add("{TableNo}", printerData.TableNo);
            }
            #endregion

            #region 单据信息
            // 单号
            var no = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;

            if (string.IsNullOrEmpty(no)
                && (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue)
                && printerData.PersonNum <= 0
                && string.IsNullOrEmpty(printerData.Cashier))
            {
                // 单据信息
                jsonObj["Blocks"][headBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 单号
                if (string.IsNullOrEmpty(no))
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                    replaceData.Add("{OrderNo}", no);

                // 结账时间
                if (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue)
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));

                // 结账人信息
                if (printerData.PersonNum <= 0
                    && string.IsNullOrEmpty(printerData.Cashier))
                {
                    // Header child 2 is the shared cashier and guest line. Its own children are
                    // the cashier at 0 and the guest count at 1.
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][2]["IsHide"] = true;
                }
                else
                {
                    // 收银员
                    if (string.IsNullOrEmpty(printerData.Cashier))
                        jsonObj["Blocks"][headBlockIndex]["Blocks"][2]["Blocks"][0]["IsHide"] = true;
                    else
                        replaceData.Add("{Cashier}", printerData.Cashier);

                    // 就餐人数
                    if (printerData.PersonNum <= 0)
                        jsonObj["Blocks"][headBlockIndex]["Blocks"][2]["Blocks"][1]["IsHide"] = true;
                    else
                        replaceData.Add("{PersonNum}", printerData.PersonNum.ToString("0"));
                }
            }
            #endregion

            #region 商品信息

            // 商品列表
            if (printerData.GoodsList.Count == 0)
                jsonObj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 移除原模板中的数据
                var JArray = jsonObj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                // The same row-prototype cloning as the other builders: the fourth child of the
                // goods container is copied for each item and then removed.
                var itemStr = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(jsonObj, string.Format("Blocks[{0}].Blocks[3]", goodsBlockIndex)));
                // The prototype text was captured on the line above, before this removal. After
                // the removal, the container holds only its other children, and the filled rows
                // are added next.
                JArray.RemoveAt(3);
                // Each item's row is built from the same captured text, so values from one row
                // never carry into the next.
                foreach (var goods in printerData.GoodsList)
                {
                    // Row keys live only in this per-item dictionary and never enter replaceData,
                    // so every row can use {GoodsName} and the other row keys again.
                    var replaceGoodsData = new Dictionary<string, string>();

                    // 商品名
                    replaceGoodsData.Add("{GoodsName}", EscapeJson(goods.Name));
                    // A weighed item with Count 0.25 gets "0.25kg", and a counted item with Count
                    // 3 gets "x3".
                    if (goods.Count > 0)
                    {
                        // 商品数量
                        if (goods.PricingMethod == EnumPricingMethod.Count)
                            replaceGoodsData.Add("{GoodsCount}", "x" + goods.Count.ToString("0.##"));
                        else
                            replaceGoodsData.Add("{GoodsCount}", goods.Count.ToString("0.###kg"));
                    }
                    // Unit price and total price are checked separately. A row can therefore carry
                    // a total without a unit price, or the other way round.
                    if (goods.UnitPrice > 0)
                        // 商品单价
                        replaceGoodsData.Add("{GoodsUnitPrice}", goods.UnitPrice.ToString("0.##"));
                    if (goods.TotalPrice > 0)
                        // 商品总价
                        replaceGoodsData.Add("{GoodsTotalPrice}", goods.TotalPrice.ToString("0.##"));
                    // Only the goods name goes through EscapeJson. The other row values are
                    // numbers formatted in this method, plus the literal "x" or "kg".
                    var jsonItemStr = RegexHelper.Replace(itemStr, replaceGoodsData, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

                    // JObject.Parse throws if the filled row is not valid JSON. Nothing here
                    // catches that exception, so it ends the build and reaches the caller.
                    JArray.Add(JObject.Parse(jsonItemStr));
                }
            }
            #endregion

            #region 统计区域

            // 统计区域
            if (printerData.GoodsTatolCount <= 0
                && printerData.OriginalPrice <= 0
                && printerData.Coupon <= 0
                && string.IsNullOrEmpty(printerData.PaymentMethod)
                && printerData.Change <= 0
                && printerData.PaidIn <= 0)
            {
                // This uses the same six-value rule as the pre-settlement receipt. The block hides
                // only when count, original price, coupon, payment method, change and paid-in are
                // all absent.
                jsonObj["Blocks"][goodsSatBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 统计数值部分
                if (printerData.GoodsTatolCount <= 0 && printerData.OriginalPrice <= 0)
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                {
                    // 商品总数量
                    replaceData.Add("{GoodsTatolCount}", printerData.GoodsTatolCount.ToString("0.##"));
                    // 原金额
                    replaceData.Add("{OriginalPrice}", printerData.OriginalPrice.ToString("0.##"));
                }
                // 统计金币部分
                if (printerData.Coupon <= 0 && string.IsNullOrEmpty(printerData.PaymentMethod))
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    // 优惠金额
                    replaceData.Add("{Coupon}", printerData.Coupon.ToString("0.##"));
                    // 结账方式
                    replaceData.Add("{PaymentMethod}", printerData.PaymentMethod);
                }
                // 找零已付的情况
                if (printerData.Change <= 0 && printerData.PaidIn <= 0)
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                {
                    // 找零
                    replaceData.Add("{Change}", printerData.Change.ToString("0.##"));
                    // 已付
                    replaceData.Add("{PaidIn}", printerData.PaidIn.ToString("0.##"));
                }
            }
            #endregion

            #region 会员区域

            // 会员区域
            if ((string.IsNullOrEmpty(printerData.MemberName) || printerData.MemberName == "散客")
                && string.IsNullOrEmpty(printerData.MemberCardNo)
                && printerData.AvailableAmount <= 0
                && printerData.MemberConsumption <= 0
                && printerData.Integral <= 0
                && printerData.IntegralSum <= 0)
            {
                // The member rules match the pre-settlement receipt. An empty name or 散客, with no
                // card, balance or points, hides the block.
                jsonObj["Blocks"][groupMemberBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 会员姓名
                if (string.IsNullOrEmpty(printerData.MemberName) || printerData.MemberName == "散客")
                    jsonObj["Blocks"][groupMemberBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{MemberName}", printerData.MemberName);

                // 卡号
                if (string.IsNullOrEmpty(printerData.MemberCardNo))
                    jsonObj["Blocks"][groupMemberBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    replaceData.Add("{MemberCardNo}", printerData.MemberCardNo);

                // 余额部分
                if (printerData.AvailableAmount <= 0 && printerData.MemberConsumption <= 0)
                    jsonObj["Blocks"][groupMemberBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                {
                    // 卡内余额
                    replaceData.Add("{AvailableAmount}", printerData.AvailableAmount.ToString("0.##"));
                    // 挂账记录
                    replaceData.Add("{MemberConsumption}", printerData.MemberConsumption.ToString("0.##"));
                }

                // 积分部分
                if (printerData.Integral <= 0 && printerData.IntegralSum <= 0)
                    jsonObj["Blocks"][groupMemberBlockIndex]["Blocks"][4]["IsHide"] = true;
                else
                {
                    // 当前积分
                    replaceData.Add("{Integral}", printerData.Integral.ToString("0.##"));
                    // 积分总计
                    replaceData.Add("{IntegralSum}", printerData.IntegralSum.ToString("0.##"));
                }
            }
            #endregion

            #region 账单时间和备注
            // The footer hides only when the settle time is null or DateTime.MinValue and the
            // phone, address and note are all empty.
            if ((!printerData.SettleTime.HasValue || printerData.SettleTime == DateTime.MinValue)
                && string.IsNullOrEmpty(printerData.Phone)
                && string.IsNullOrEmpty(printerData.Address)
                && string.IsNullOrEmpty(printerData.Note))
            {
                jsonObj["Blocks"][footBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 结算时间
                if (!printerData.SettleTime.HasValue || printerData.SettleTime == DateTime.MinValue)
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{SettleTime}", printerData.SettleTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));

                // 电话
                if (string.IsNullOrEmpty(printerData.Phone))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    replaceData.Add("{Phone}", printerData.Phone);

                // 地址
                if (string.IsNullOrEmpty(printerData.Address))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                    replaceData.Add("{Address}", printerData.Address);

                // 备注
                if (string.IsNullOrEmpty(printerData.Note))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][4]["IsHide"] = true;
                else
                    replaceData.Add("{Note}", printerData.Note);
            }

            #endregion

            // 注入
            var jsonStr2 = JsonConvert.SerializeObject(jsonObj, new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
            });
            // Page-level placeholders are filled after all hide flags are set.
            jsonStr = RegexHelper.Replace(jsonStr2, EscapeJson(replaceData), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

            #endregion

            // The returned page carries the hide flags and all substituted values. Nothing else is
            // changed after deserialization.
            return JsonConvert.DeserializeObject<PageInfo>(jsonStr);
        }

        /// <summary>
        /// 转换为宾客单的页面数据
        /// </summary>
        /// <param name="printerData"></param>
        /// <param name="isDefault"></param>
        /// <returns></returns>
        public static PageInfo ToTemplateOfSingleStation(PrinterTemplateData printerData, bool isDefault = false)
        {
            // 获取模板
            string jsonStr = null;
            // The guest receipt reads its own template code, SingleStation, so editing the
            // checkout template does not change it.
            if (!isDefault)
            {
                using (var dataBase = new DataBase())
                {
                    // UserId is compared with the user_id of the logged-in user in Global.Setting,
                    // so each user keeps a separate set of templates.
                    var list = dataBase.Set<PrintTemplate>().Where(q => "SingleStation".Equals(q.Code, StringComparison.Ordinal)
                        && q.UserId.Equals(Global.Setting.UserInfo.user_id)).ToList();
                    if (list.Count > 0)
                        jsonStr = list[0].Template;
                }
            }
            if (string.IsNullOrEmpty(jsonStr))
            {
                // The bundled guest template must follow the seven-block layout that the indexes
                // below expect.
                var info = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/宾客单.json", UriKind.Relative));
                using (var sr = new StreamReader(info.Stream, Encoding.UTF8))
                {
                    jsonStr = sr.ReadToEnd();
                }
            }

            #region 填充数据

            // The guest receipt has no member section, so the footer is at index 6 rather than 7.
            int headBlockIndex = 3;         // 单据头部容器位置
            // Header and goods stay at indexes 3 and 4 and statistics at 5, as on the eight-block
            // receipts. With no member section, only the footer moves up one place.
            int goodsBlockIndex = 4;        // 商品列表容器位置
            int goodsSatBlockIndex = 5;     // 统计区域容器位置
            int footBlockIndex = 6;         // 尾部容器位置

            Dictionary<string, string> replaceData = new Dictionary<string, string>();

            // 解析json数据
            var jsonObj = JObject.Parse(jsonStr);

            #region 标题头
            // The first three top-level blocks are shop name, title and table line, as on the
            // eight-block receipts, so the same indexes 0 to 2 are used.
            if (string.IsNullOrEmpty(printerData.Title))
                jsonObj["Blocks"][1]["IsHide"] = true;
            else
                replaceData.Add("{Title}", printerData.Title);

            // 店名
            if (string.IsNullOrEmpty(printerData.ShopName))
                jsonObj["Blocks"][0]["IsHide"] = true;
            else
                replaceData.Add("{ShopName}", printerData.ShopName);

            // 桌号/牌号
            if (string.IsNullOrEmpty(printerData.TableNo))
                jsonObj["Blocks"][2]["IsHide"] = true;
            else
            {
                replaceData.Add("{LebelOfTableNo}", Global.Setting.IsDinner ? "桌号" : "牌号");
                replaceData.Add("{TableNo}", printerData.TableNo);
            }
            #endregion

            #region 单据信息
            // 单号
            var no = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;

            // The header follows the checkout rules. Number, order time, guest count and cashier
            // together decide whether the block shows, and each then decides its own line.
            if (string.IsNullOrEmpty(no)
                && (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue)
                && printerData.PersonNum <= 0
                && string.IsNullOrEmpty(printerData.Cashier))
            {
                // 单据信息
                jsonObj["Blocks"][headBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 单号
                if (string.IsNullOrEmpty(no))
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                    replaceData.Add("{OrderNo}", no);

                // 结账时间
                if (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue)
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));

                // 结账人信息
                if (printerData.PersonNum <= 0
                    && string.IsNullOrEmpty(printerData.Cashier))
                {
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][2]["IsHide"] = true;
                }
                else
                {
                    // 收银员
                    if (string.IsNullOrEmpty(printerData.Cashier))
                        jsonObj["Blocks"][headBlockIndex]["Blocks"][2]["Blocks"][0]["IsHide"] = true;
                    else
                        replaceData.Add("{Cashier}", printerData.Cashier);

                    // 就餐人数
                    if (printerData.PersonNum <= 0)
                        jsonObj["Blocks"][headBlockIndex]["Blocks"][2]["Blocks"][1]["IsHide"] = true;
                    else
                        replaceData.Add("{PersonNum}", printerData.PersonNum.ToString("0"));
                }
            }
            #endregion

            #region 商品信息

            // 商品列表
            if (printerData.GoodsList.Count == 0)
                jsonObj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 移除原模板中的数据
                var JArray = jsonObj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                // The guest receipt clones the goods row prototype the same way as the other
                // builders.
                var itemStr = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(jsonObj, string.Format("Blocks[{0}].Blocks[3]", goodsBlockIndex)));
                // RemoveAt(3) throws if the goods container has fewer than four children. The
                // stored guest template must keep the prototype at that position.
                JArray.RemoveAt(3);
                foreach (var goods in printerData.GoodsList)
                {
                    var replaceGoodsData = new Dictionary<string, string>();

                    // 商品名
                    replaceGoodsData.Add("{GoodsName}", EscapeJson(goods.Name));
                    // A count of 0 or less adds no {GoodsCount} entry, so the row gets no quantity
                    // from this dictionary.
                    if (goods.Count > 0)
                    {
                        // 商品数量
                        if (goods.PricingMethod == EnumPricingMethod.Count)
                            replaceGoodsData.Add("{GoodsCount}", "x" + goods.Count.ToString("0.##"));
                        else
                            replaceGoodsData.Add("{GoodsCount}", goods.Count.ToString("0.###kg"));
                    }
                    if (goods.UnitPrice > 0)
                        // 商品单价
                        replaceGoodsData.Add("{GoodsUnitPrice}", goods.UnitPrice.ToString("0.##"));
                    if (goods.TotalPrice > 0)
                        // 商品总价
                        replaceGoodsData.Add("{GoodsTotalPrice}", goods.TotalPrice.ToString("0.##"));
                    var jsonItemStr = RegexHelper.Replace(itemStr, replaceGoodsData, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

                    JArray.Add(JObject.Parse(jsonItemStr));
                }
            }
            #endregion

            #region 统计区域

            // 统计区域
            if (printerData.GoodsTatolCount <= 0
                && printerData.OriginalPrice <= 0
                && printerData.Coupon <= 0
                && printerData.PaidIn <= 0)
            {
                // Payment method and change have no part in this rule. The block hides only when
                // count, original price, coupon and paid-in are all zero or less.
                jsonObj["Blocks"][goodsSatBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 统计数值部分
                if (printerData.GoodsTatolCount <= 0 && printerData.OriginalPrice <= 0)
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                {
                    // 商品总数量
                    replaceData.Add("{GoodsTatolCount}", printerData.GoodsTatolCount.ToString("0.##"));
                    // 原金额
                    replaceData.Add("{OriginalPrice}", printerData.OriginalPrice.ToString("0.##"));
                }
                // 统计金币部分
                if (printerData.Coupon <= 0 && printerData.PaidIn <= 0)
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    // 优惠金额
                    replaceData.Add("{Coupon}", printerData.Coupon.ToString("0.##"));
                    // 已付
                    replaceData.Add("{PaidIn}", printerData.PaidIn.ToString("0.##"));
                }
            }
            #endregion

            #region 备注
            // The footer here holds only the note, so the whole footer block is hidden when there
            // is no note.
            if (string.IsNullOrEmpty(printerData.Note))
            {
                // Phone, address and settle time are never filled on this receipt, so the note
                // alone decides the footer.
                jsonObj["Blocks"][footBlockIndex]["IsHide"] = true;
            }
            else
            {
                // The note is escaped with the other page values during the final substitution, so
                // quotes or line breaks in it stay inside the JSON string.
                replaceData.Add("{Note}", printerData.Note);
            }
            #endregion

            // 注入
            jsonStr = RegexHelper.Replace(JsonConvert.SerializeObject(jsonObj, new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
            }), EscapeJson(replaceData), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

            #endregion

            // Every call parses and returns a new PageInfo, so the caller can change the result
            // without affecting later builds.
            return JsonConvert.DeserializeObject<PageInfo>(jsonStr);
        }

        /// <summary>
        /// 转换为小票总单的页面数据
        /// </summary>
        /// <param name="printerData"></param>
        /// <param name="isDefault"></param>
        /// <returns></returns>
        public static PageInfo ToTemplateOfAlwaysSingle(PrinterTemplateData printerData, bool isDefault = false)
        {
            // 获取模板
            string jsonStr = null;
            // The total-order receipt is looked up under the code AlwaysSingle, separately from
            // the checkout and guest receipts.
            if (!isDefault)
            {
                using (var dataBase = new DataBase())
                {
                    var list = dataBase.Set<PrintTemplate>().Where(q => "AlwaysSingle".Equals(q.Code, StringComparison.Ordinal)
                        && q.UserId.Equals(Global.Setting.UserInfo.user_id)).ToList();
                    // Only the Template text of the first returned row is used. An empty value
                    // falls through to the bundled file.
                    if (list.Count > 0)
                        jsonStr = list[0].Template;
                }
            }
            if (string.IsNullOrEmpty(jsonStr))
            {
                // The bundled total-order file must use the eight-block positions set below,
                // member section included.
                var info = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/小票总单.json", UriKind.Relative));
                using (var sr = new StreamReader(info.Stream, Encoding.UTF8))
                {
                    jsonStr = sr.ReadToEnd();
                }
            }

            #region 填充数据

            // Same block positions as the checkout receipt, including the member section at index
            // 6.
            int headBlockIndex = 3;         // 单据头部容器位置
            int goodsBlockIndex = 4;        // 商品列表容器位置
            int goodsSatBlockIndex = 5;     // 统计区域容器位置
            // Unlike the guest receipt, this layout keeps the member section at index 6, so the
            // footer stays at index 7.
            int groupMemberBlockIndex = 6;  // 会员区域容器位置
            int footBlockIndex = 7;         // 尾部容器位置

            Dictionary<string, string> replaceData = new Dictionary<string, string>();

            // 解析json数据
            var jsonObj = JObject.Parse(jsonStr);

            #region 标题头
            // Shop name, title and table line sit at top-level children 0, 1 and 2, the same as on
            // the checkout layout.
            if (string.IsNullOrEmpty(printerData.Title))
                jsonObj["Blocks"][1]["IsHide"] = true;
            else
                replaceData.Add("{Title}", printerData.Title);

            // 店名
            if (string.IsNullOrEmpty(printerData.ShopName))
                jsonObj["Blocks"][0]["IsHide"] = true;
            else
                replaceData.Add("{ShopName}", printerData.ShopName);

            // 桌号/牌号
            if (string.IsNullOrEmpty(printerData.TableNo))
                jsonObj["Blocks"][2]["IsHide"] = true;
            else
            {
                replaceData.Add("{LebelOfTableNo}", Global.Setting.IsDinner ? "桌号" : "牌号");
                replaceData.Add("{TableNo}", printerData.TableNo);
            }
            #endregion

            #region 单据信息
            // 单号
            var no = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;

            // The header uses the same four-field rule as the checkout receipt: it hides only when
            // number, order time, guest count and cashier are all absent.
            if (string.IsNullOrEmpty(no)
                && (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue)
                && printerData.PersonNum <= 0
                && string.IsNullOrEmpty(printerData.Cashier))
            {
                // 单据信息
                jsonObj["Blocks"][headBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 单号
                if (string.IsNullOrEmpty(no))
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                    replaceData.Add("{OrderNo}", no);

                // 结账时间
                if (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue)
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));

                // 结账人信息
                if (printerData.PersonNum <= 0
                    && string.IsNullOrEmpty(printerData.Cashier))
                {
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][2]["IsHide"] = true;
                }
                else
                {
                    // 收银员
                    if (string.IsNullOrEmpty(printerData.Cashier))
                        jsonObj["Blocks"][headBlockIndex]["Blocks"][2]["Blocks"][0]["IsHide"] = true;
                    else
                        replaceData.Add("{Cashier}", printerData.Cashier);

                    // 就餐人数
                    if (printerData.PersonNum <= 0)
                        jsonObj["Blocks"][headBlockIndex]["Blocks"][2]["Blocks"][1]["IsHide"] = true;
                    else
                        replaceData.Add("{PersonNum}", printerData.PersonNum.ToString("0"));
                }
            }
            #endregion

            #region 商品信息

            // 商品列表
            if (printerData.GoodsList.Count == 0)
                jsonObj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 移除原模板中的数据
                var JArray = jsonObj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                // The row prototype is again the fourth child of the goods container, read here as
                // Blocks[4].Blocks[3].
                var itemStr = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(jsonObj, string.Format("Blocks[{0}].Blocks[3]", goodsBlockIndex)));
                JArray.RemoveAt(3);
                // Rows are added in GoodsList order after the container's remaining children.
                foreach (var goods in printerData.GoodsList)
                {
                    var replaceGoodsData = new Dictionary<string, string>();

                    // 商品名
                    replaceGoodsData.Add("{GoodsName}", EscapeJson(goods.Name));
                    // Zero-count goods get no quantity entry. Weighed goods use kilograms, so 1.5
                    // gives "1.5kg".
                    if (goods.Count > 0)
                    {
                        // 商品数量
                        if (goods.PricingMethod == EnumPricingMethod.Count)
                            replaceGoodsData.Add("{GoodsCount}", "x" + goods.Count.ToString("0.##"));
                        else
                            replaceGoodsData.Add("{GoodsCount}", goods.Count.ToString("0.###kg"));
                    }
                    if (goods.UnitPrice > 0)
                        // 商品单价
                        replaceGoodsData.Add("{GoodsUnitPrice}", goods.UnitPrice.ToString("0.##"));
                    if (goods.TotalPrice > 0)
                        // 商品总价
                        replaceGoodsData.Add("{GoodsTotalPrice}", goods.TotalPrice.ToString("0.##"));
                    // Row values are substituted into the prototype text before it is parsed, so a
                    // row joins the tree already filled.
                    var jsonItemStr = RegexHelper.Replace(itemStr, replaceGoodsData, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

                    JArray.Add(JObject.Parse(jsonItemStr));
                }
            }
            #endregion

            #region 统计区域

            // 统计区域
            if (printerData.GoodsTatolCount <= 0
                && printerData.OriginalPrice <= 0
                && printerData.Coupon <= 0
                && printerData.PaidIn <= 0)
            {
                // Statistics follow the four-value rule of the guest receipt. Payment method and
                // change are not filled on this receipt, so they never keep the block visible.
                jsonObj["Blocks"][goodsSatBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 统计数值部分
                if (printerData.GoodsTatolCount <= 0 && printerData.OriginalPrice <= 0)
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                {
                    // 商品总数量
                    replaceData.Add("{GoodsTatolCount}", printerData.GoodsTatolCount.ToString("0.##"));
                    // 原金额
                    replaceData.Add("{OriginalPrice}", printerData.OriginalPrice.ToString("0.##"));
                }
                // 统计金币部分
                if (printerData.Coupon <= 0 && printerData.PaidIn <= 0)
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    // 优惠金额
                    replaceData.Add("{Coupon}", printerData.Coupon.ToString("0.##"));
                    // 已付
                    replaceData.Add("{PaidIn}", printerData.PaidIn.ToString("0.##"));
                }
            }
            #endregion

            #region 会员区域

            // 会员区域
            if ((string.IsNullOrEmpty(printerData.MemberName) || printerData.MemberName == "散客")
                && string.IsNullOrEmpty(printerData.MemberCardNo)
                && printerData.AvailableAmount <= 0
                && printerData.MemberConsumption <= 0
                && printerData.Integral <= 0
                && printerData.IntegralSum <= 0)
            {
                // The member rules match the checkout receipt, including treating 散客 as no member
                // name.
                jsonObj["Blocks"][groupMemberBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 会员姓名
                if (string.IsNullOrEmpty(printerData.MemberName) || printerData.MemberName == "散客")
                    jsonObj["Blocks"][groupMemberBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{MemberName}", printerData.MemberName);

                // 卡号
                if (string.IsNullOrEmpty(printerData.MemberCardNo))
                    jsonObj["Blocks"][groupMemberBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    replaceData.Add("{MemberCardNo}", printerData.MemberCardNo);

                // 余额部分
                if (printerData.AvailableAmount <= 0 && printerData.MemberConsumption <= 0)
                    jsonObj["Blocks"][groupMemberBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                {
                    // 卡内余额
                    replaceData.Add("{AvailableAmount}", printerData.AvailableAmount.ToString("0.##"));
                    // 挂账记录
                    replaceData.Add("{MemberConsumption}", printerData.MemberConsumption.ToString("0.##"));
                }

                // 积分部分
                if (printerData.Integral <= 0 && printerData.IntegralSum <= 0)
                    jsonObj["Blocks"][groupMemberBlockIndex]["Blocks"][4]["IsHide"] = true;
                else
                {
                    // 当前积分
                    replaceData.Add("{Integral}", printerData.Integral.ToString("0.##"));
                    // 积分总计
                    replaceData.Add("{IntegralSum}", printerData.IntegralSum.ToString("0.##"));
                }
            }
            #endregion

            #region 账单时间和备注

            // The footer's visibility depends only on phone, address and note. When it shows, its
            // first line always carries the current print time rather than a stored settle time.
            if (string.IsNullOrEmpty(printerData.Phone)
                && string.IsNullOrEmpty(printerData.Address)
                && string.IsNullOrEmpty(printerData.Note))
            {
                // Footer child 1 is never hidden here. Whenever the footer shows, it gets the
                // local time at build time, so two builds of the same order print different times.
                jsonObj["Blocks"][footBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 打印时间
                replaceData.Add("{PrintTime}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));

                // 电话
                if (string.IsNullOrEmpty(printerData.Phone))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    replaceData.Add("{Phone}", printerData.Phone);

                // 地址
                if (string.IsNullOrEmpty(printerData.Address))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                    replaceData.Add("{Address}", printerData.Address);

                // 备注
                if (string.IsNullOrEmpty(printerData.Note))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][4]["IsHide"] = true;
                else
                    replaceData.Add("{Note}", printerData.Note);
            }

            #endregion

            // 注入
            var jsonStr2 = JsonConvert.SerializeObject(jsonObj, new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
            });
            // {PrintTime} is substituted with the other page keys, so the time is fixed in the
            // text once this call returns.
            jsonStr = RegexHelper.Replace(jsonStr2, EscapeJson(replaceData), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

            #endregion

            return JsonConvert.DeserializeObject<PageInfo>(jsonStr);
        }

        /// <summary>
        /// 转换为外卖单的页面数据
        /// </summary>
        /// <param name="printerData"></param>
        /// <param name="isDefault"></param>
        /// <returns></returns>
        public static PageInfo ToTemplateOfTakeOutFk(PrinterTemplateData printerData, bool isDefault = false)
        {
            // 获取模板
            string jsonStr = null;
            // Takeout templates are stored under the code TakeOutFk, for the current user only.
            if (!isDefault)
            {
                using (var dataBase = new DataBase())
                {
                    var list = dataBase.Set<PrintTemplate>().Where(q => "TakeOutFk".Equals(q.Code, StringComparison.Ordinal)
                        && q.UserId.Equals(Global.Setting.UserInfo.user_id)).ToList();
                    if (list.Count > 0)
                        jsonStr = list[0].Template;
                }
            }
            if (string.IsNullOrEmpty(jsonStr))
            {
                var info = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/外卖单.json", UriKind.Relative));
                // This reader is given no encoding, so it uses the StreamReader default of UTF-8
                // with byte-order-mark detection, where the other builders pass Encoding.UTF8.
                using (var sr = new StreamReader(info.Stream))
                {
                    jsonStr = sr.ReadToEnd();
                }
            }

            #region 填充数据

            // The header stays at index 3 and goods at 4, the same as on the dine-in receipts.
            int headBlockIndex = 3;         // 单据头部容器位置
            int goodsBlockIndex = 4;        // 商品列表容器位置
            // The takeout layout has a freight block between the goods and the statistics, which
            // moves statistics and footer one place down.
            int freightBlockIndex = 5;      // 运费容器位置
            int goodsSatBlockIndex = 6;     // 统计区域容器位置
            // Index 7 holds the nested delivery footer, not the settle-time footer of the dine-in
            // receipts.
            int footBlockIndex = 7;         // 尾部容器位置

            Dictionary<string, string> replaceData = new Dictionary<string, string>();

            // 解析json数据
            var jsonObj = JObject.Parse(jsonStr);

            #region 标题头
            // Top-level child 2 carries the payment method on this receipt, where dine-in receipts
            // put the table line.
            if (string.IsNullOrEmpty(printerData.Title))
                jsonObj["Blocks"][1]["IsHide"] = true;
            else
                replaceData.Add("{Title}", printerData.Title);

            // 店名
            if (string.IsNullOrEmpty(printerData.ShopName))
                jsonObj["Blocks"][0]["IsHide"] = true;
            else
                replaceData.Add("{ShopName}", printerData.ShopName);

            // 支付方式
            if (string.IsNullOrEmpty(printerData.PaymentMethod))
                jsonObj["Blocks"][2]["IsHide"] = true;
            else
                replaceData.Add("{PaymentMethod}", printerData.PaymentMethod);
            #endregion

            #region 单据信息
            // 单号
            var no = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;

            // The takeout header has no cashier or guest line. It is hidden only when both the
            // number and the order time are absent.
            if (string.IsNullOrEmpty(no)
                && (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue))
            {
                // 单据信息
                jsonObj["Blocks"][headBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 单号
                if (string.IsNullOrEmpty(no))
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                    replaceData.Add("{OrderNo}", no);

                // 结账时间
                if (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue)
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));
            }
            #endregion

            #region 商品信息

            // 商品列表
            if (printerData.GoodsList.Count == 0)
                jsonObj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 移除原模板中的数据
                var JArray = jsonObj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                // Goods use the same fourth-child prototype, read here as Blocks[4].Blocks[3].
                var itemStr = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(jsonObj, string.Format("Blocks[{0}].Blocks[3]", goodsBlockIndex)));
                JArray.RemoveAt(3);
                // Goods rows are built the same way as on the other receipts.
                foreach (var goods in printerData.GoodsList)
                {
                    var replaceGoodsData = new Dictionary<string, string>();

                    // 商品名
                    replaceGoodsData.Add("{GoodsName}", EscapeJson(goods.Name));
                    if (goods.Count > 0)
                    {
                        // 商品数量
                        if (goods.PricingMethod == EnumPricingMethod.Count)
                            replaceGoodsData.Add("{GoodsCount}", "x" + goods.Count.ToString("0.##"));
                        else
                            replaceGoodsData.Add("{GoodsCount}", goods.Count.ToString("0.###kg"));
                    }
                    // A unit price of 0 adds no {GoodsUnitPrice} entry, the same as a missing
                    // price.
                    if (goods.UnitPrice > 0)
                        // 商品单价
                        replaceGoodsData.Add("{GoodsUnitPrice}", goods.UnitPrice.ToString("0.##"));
                    if (goods.TotalPrice > 0)
                        // 商品总价
                        replaceGoodsData.Add("{GoodsTotalPrice}", goods.TotalPrice.ToString("0.##"));
                    // The row text is filled before the row joins the tree, so the page-level pass
                    // later sees it already filled.
                    var jsonItemStr = RegexHelper.Replace(itemStr, replaceGoodsData, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

                    JArray.Add(JObject.Parse(jsonItemStr));
                }
            }
            #endregion

            #region 运费
            // Freight prints only when positive, with at most two decimals: 8 gives "8" and 6.5
            // gives "6.5".
            if (printerData.Freight <= 0)
                jsonObj["Blocks"][freightBlockIndex]["IsHide"] = true;
            else
                replaceData.Add("{Freight}", printerData.Freight.ToString("0.##"));
            #endregion

            #region 统计区域

            // 统计区域
            if (printerData.GoodsTatolCount <= 0
                && printerData.OriginalPrice <= 0
                && printerData.Coupon <= 0
                && printerData.PaidIn <= 0)
            {
                // Statistics use the four-value rule. The payment method is printed at the top of
                // the page instead of here.
                jsonObj["Blocks"][goodsSatBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 统计数值部分
                if (printerData.GoodsTatolCount <= 0 && printerData.OriginalPrice <= 0)
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                {
                    // 商品总数量
                    replaceData.Add("{GoodsTatolCount}", printerData.GoodsTatolCount.ToString("0.##"));
                    // 原金额
                    replaceData.Add("{OriginalPrice}", printerData.OriginalPrice.ToString("0.##"));
                }
                // 统计金币部分
                if (printerData.Coupon <= 0 && printerData.PaidIn <= 0)
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    // 优惠金额
                    replaceData.Add("{Coupon}", printerData.Coupon.ToString("0.##"));
                    // 已付
                    replaceData.Add("{PaidIn}", printerData.PaidIn.ToString("0.##"));
                }
            }
            #endregion

            #region 配送区域
            // The delivery footer is nested three levels deep. Its lines sit under
            // Blocks[1].Blocks[0] of the footer block.
            if (string.IsNullOrEmpty(printerData.MemberName)
                && string.IsNullOrEmpty(printerData.Phone)
                && string.IsNullOrEmpty(printerData.Address)
                && string.IsNullOrEmpty(printerData.Note))
            {
                // Visibility uses MemberName, Phone, Address and Note, while the lines inside
                // check AddressOfMember, PhoneOfMember, MemberName and Note. The courier line
                // hides only when both phone and name are empty. Otherwise both of its keys are
                // added, even if one value is empty.
                jsonObj["Blocks"][footBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 地址
                if (string.IsNullOrEmpty(printerData.AddressOfMember))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["IsHide"] = true;
                else
                    replaceData.Add("{AddressOfMember}", printerData.AddressOfMember);

                // 配送人
                if (string.IsNullOrEmpty(printerData.PhoneOfMember) && string.IsNullOrEmpty(printerData.MemberName))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][1]["IsHide"] = true;
                else
                {
                    // 电话
                    replaceData.Add("{PhoneOfMember}", printerData.PhoneOfMember);
                    // 姓名
                    replaceData.Add("{MemberName}", printerData.MemberName);
                }

                // 备注
                if (string.IsNullOrEmpty(printerData.Note))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][2]["IsHide"] = true;
                else
                    replaceData.Add("{Note}", printerData.Note);
            }

            #endregion

            // 注入
            var jsonStr2 = JsonConvert.SerializeObject(jsonObj, new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
            });
            // {Freight} and the delivery details are escaped and substituted here, in one pass
            // over the serialized page.
            jsonStr = RegexHelper.Replace(jsonStr2, EscapeJson(replaceData), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

            #endregion

            return JsonConvert.DeserializeObject<PageInfo>(jsonStr);
        }

        /// <summary>
        /// 转换为配送单的页面数据
        /// </summary>
        /// <param name="printerData"></param>
        /// <param name="isDefault"></param>
        /// <returns></returns>
        public static PageInfo ToTemplateOfDistributionFk(PrinterTemplateData printerData, bool isDefault = false)
        {
            // 获取模板
            string jsonStr = null;
            // Delivery templates are stored under the code DistributionFk, apart from the takeout
            // ones.
            if (!isDefault)
            {
                using (var dataBase = new DataBase())
                {
                    var list = dataBase.Set<PrintTemplate>().Where(q => "DistributionFk".Equals(q.Code, StringComparison.Ordinal)
                        && q.UserId.Equals(Global.Setting.UserInfo.user_id)).ToList();
                    if (list.Count > 0)
                        jsonStr = list[0].Template;
                }
            }
            if (string.IsNullOrEmpty(jsonStr))
            {
                // The bundled delivery file must put the customer block at index 3 and the header
                // at 4 to match the positions below.
                var info = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/配送单.json", UriKind.Relative));
                using (var sr = new StreamReader(info.Stream, Encoding.UTF8))
                {
                    jsonStr = sr.ReadToEnd();
                }
            }

            #region 填充数据

            // The delivery receipt puts its customer block at index 3, before the header at index
            // 4. These positions differ from the takeout layout and must match the bundled
            // delivery template.
            int headBlockIndex = 4;         // 单据头部容器位置
            int goodsBlockIndex = 5;        // 商品列表容器位置
            // Freight sits between goods and statistics at index 6, one place later than on the
            // takeout receipt, because the customer block comes first.
            int freightBlockIndex = 6;      // 运费容器位置
            int goodsSatBlockIndex = 7;     // 统计区域容器位置
            // The customer lines sit three levels down, at Blocks[0].Blocks[0] of this block.
            // Children 0 to 3 there are name, phone, address and note.
            int retMemberContainerIndex = 3;// 客户区域容器位置

            Dictionary<string, string> replaceData = new Dictionary<string, string>();

            // 解析json数据
            var jsonObj = JObject.Parse(jsonStr);

            #region 标题头
            // Shop name, title and payment method occupy top-level children 0, 1 and 2, as on the
            // takeout receipt.
            if (string.IsNullOrEmpty(printerData.Title))
                jsonObj["Blocks"][1]["IsHide"] = true;
            else
                replaceData.Add("{Title}", printerData.Title);

            // 店名
            if (string.IsNullOrEmpty(printerData.ShopName))
                jsonObj["Blocks"][0]["IsHide"] = true;
            else
                replaceData.Add("{ShopName}", printerData.ShopName);

            // 支付方式
            if (string.IsNullOrEmpty(printerData.PaymentMethod))
                jsonObj["Blocks"][2]["IsHide"] = true;
            else
                replaceData.Add("{PaymentMethod}", printerData.PaymentMethod);
            #endregion

            #region 单据信息
            // 单号
            var no = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;

            // Only the order number and order time decide this header. There is no cashier or
            // guest line on delivery receipts.
            if (string.IsNullOrEmpty(no)
                && (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue))
            {
                // 单据信息
                jsonObj["Blocks"][headBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 单号
                if (string.IsNullOrEmpty(no))
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                    replaceData.Add("{OrderNo}", no);

                // 结账时间
                if (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue)
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));
            }
            #endregion

            #region 商品信息

            // 商品列表
            if (printerData.GoodsList.Count == 0)
                jsonObj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 移除原模板中的数据
                var JArray = jsonObj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                // Goods are at index 5 here, so string.Format builds the prototype path
                // Blocks[5].Blocks[3].
                var itemStr = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(jsonObj, string.Format("Blocks[{0}].Blocks[3]", goodsBlockIndex)));
                JArray.RemoveAt(3);
                foreach (var goods in printerData.GoodsList)
                {
                    var replaceGoodsData = new Dictionary<string, string>();

                    // 商品名
                    replaceGoodsData.Add("{GoodsName}", EscapeJson(goods.Name));
                    // A counted item with Count 2 gives "x2", and a weighed item with Count 0.5
                    // gives "0.5kg".
                    if (goods.Count > 0)
                    {
                        // 商品数量
                        if (goods.PricingMethod == EnumPricingMethod.Count)
                            replaceGoodsData.Add("{GoodsCount}", "x" + goods.Count.ToString("0.##"));
                        else
                            replaceGoodsData.Add("{GoodsCount}", goods.Count.ToString("0.###kg"));
                    }
                    if (goods.UnitPrice > 0)
                        // 商品单价
                        replaceGoodsData.Add("{GoodsUnitPrice}", goods.UnitPrice.ToString("0.##"));
                    if (goods.TotalPrice > 0)
                        // 商品总价
                        replaceGoodsData.Add("{GoodsTotalPrice}", goods.TotalPrice.ToString("0.##"));
                    var jsonItemStr = RegexHelper.Replace(itemStr, replaceGoodsData, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

                    JArray.Add(JObject.Parse(jsonItemStr));
                }
            }
            #endregion

            #region 运费
            // Freight is hidden when it is zero or negative, the same as on takeout receipts.
            if (printerData.Freight <= 0)
                jsonObj["Blocks"][freightBlockIndex]["IsHide"] = true;
            else
                replaceData.Add("{Freight}", printerData.Freight.ToString("0.##"));
            #endregion

            #region 统计区域

            // 统计区域
            if (printerData.GoodsTatolCount <= 0
                && printerData.OriginalPrice <= 0
                && printerData.Coupon <= 0
                && printerData.PaidIn <= 0)
            {
                // Statistics use the same four-value rule as the takeout receipt.
                jsonObj["Blocks"][goodsSatBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 统计数值部分
                if (printerData.GoodsTatolCount <= 0 && printerData.OriginalPrice <= 0)
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                {
                    // 商品总数量
                    replaceData.Add("{GoodsTatolCount}", printerData.GoodsTatolCount.ToString("0.##"));
                    // 原金额
                    replaceData.Add("{OriginalPrice}", printerData.OriginalPrice.ToString("0.##"));
                }
                // 统计金币部分
                if (printerData.Coupon <= 0 && printerData.PaidIn <= 0)
                    jsonObj["Blocks"][goodsSatBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    // 优惠金额
                    replaceData.Add("{Coupon}", printerData.Coupon.ToString("0.##"));
                    // 已付
                    replaceData.Add("{PaidIn}", printerData.PaidIn.ToString("0.##"));
                }
            }
            #endregion

            #region 客户区域
            // The customer block is hidden only when name, phone, address and note are all empty.
            // Its individual lines are then checked against the member's own phone and address
            // fields.
            if (string.IsNullOrEmpty(printerData.MemberName)
                && string.IsNullOrEmpty(printerData.Phone)
                && string.IsNullOrEmpty(printerData.Address)
                && string.IsNullOrEmpty(printerData.Note))
            {
                // The block shows if any of MemberName, Phone, Address or Note is set. Each line
                // is then checked on its own, so a set Phone with an empty PhoneOfMember shows the
                // block but hides the phone line.
                jsonObj["Blocks"][retMemberContainerIndex]["IsHide"] = true;
            }
            else
            {
                // 会员姓名
                if (string.IsNullOrEmpty(printerData.MemberName))
                    jsonObj["Blocks"][retMemberContainerIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["IsHide"] = true;
                else
                    replaceData.Add("{MemberName}", printerData.MemberName);

                // 电话号码
                if (string.IsNullOrEmpty(printerData.PhoneOfMember))
                    jsonObj["Blocks"][retMemberContainerIndex]["Blocks"][0]["Blocks"][0]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{PhoneOfMember}", printerData.PhoneOfMember);

                // 地址
                if (string.IsNullOrEmpty(printerData.AddressOfMember))
                    jsonObj["Blocks"][retMemberContainerIndex]["Blocks"][0]["Blocks"][0]["Blocks"][2]["IsHide"] = true;
                else
                    replaceData.Add("{AddressOfMember}", printerData.AddressOfMember);

                // 备注
                if (string.IsNullOrEmpty(printerData.Note))
                    jsonObj["Blocks"][retMemberContainerIndex]["Blocks"][0]["Blocks"][0]["Blocks"][3]["IsHide"] = true;
                else
                    replaceData.Add("{Note}", printerData.Note);
            }

            #endregion

            // 注入
            var jsonStr2 = JsonConvert.SerializeObject(jsonObj, new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
            });
            // All page keys, customer details included, are escaped and substituted after
            // serialization, in one pass.
            jsonStr = RegexHelper.Replace(jsonStr2, EscapeJson(replaceData), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

            #endregion

            return JsonConvert.DeserializeObject<PageInfo>(jsonStr);
        }

        /// <summary>
        /// 转换为厨打单的页面数据
        /// </summary>
        /// <param name="printerData"></param>
        /// <param name="isDefault"></param>
        /// <returns></returns>
        private static PageInfo ToTemplateOfAddFood(PrinterTemplateData printerData, bool isDefault)
        {
            // 获取模板
            string jsonStr = null;
            // All six kitchen-style receipt types read the one stored template under the code
            // AddFood.
            if (!isDefault)
            {
                using (var dataBase = new DataBase())
                {
                    var list = dataBase.Set<PrintTemplate>().Where(q => "AddFood".Equals(q.Code, StringComparison.Ordinal)
                        && q.UserId.Equals(Global.Setting.UserInfo.user_id)).ToList();
                    if (list.Count > 0)
                        jsonStr = list[0].Template;
                }
            }
            if (string.IsNullOrEmpty(jsonStr))
            {
                // The bundled kitchen file must have title, header, goods and footer at top-level
                // children 0 to 3.
                var info = Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/厨打单.json", UriKind.Relative));
                using (var sr = new StreamReader(info.Stream, Encoding.UTF8))
                {
                    jsonStr = sr.ReadToEnd();
                }
            }

            #region 填充数据

            // The kitchen ticket layout has only a title, header, goods and footer, at positions 0
            // to 3.
            int headBlockIndex = 1;         // 单据头部容器位置
            // With goods at index 2, the prototype path becomes Blocks[2].Blocks[3].
            int goodsBlockIndex = 2;        // 商品列表容器位置
            int footBlockIndex = 3;         // 尾部容器位置

            Dictionary<string, string> replaceData = new Dictionary<string, string>();

            // 解析json数据
            var jsonObj = JObject.Parse(jsonStr);

            #region 标题头
            // The kitchen title is top-level child 0, and this layout has no shop-name block.
            if (string.IsNullOrEmpty(printerData.Title))
                jsonObj["Blocks"][0]["IsHide"] = true;
            else
                replaceData.Add("{Title}", printerData.Title);
            #endregion

            #region 单据信息
            // 单号
            var no = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;
            // The table number lives inside the kitchen header block. The whole header is hidden
            // only when the table number, order number and order time are all absent.
            if (string.IsNullOrEmpty(printerData.TableNo)
                && string.IsNullOrEmpty(no)
                && (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue))
            {
                // 单据信息
                jsonObj["Blocks"][headBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 桌号信息
                if (string.IsNullOrEmpty(printerData.TableNo))
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                {
                    // Header child 0 holds the table label and number, child 1 the order number
                    // and child 2 the order time.
                    replaceData.Add("{LebelOfTableNo}", Global.Setting.IsDinner ? "桌号" : "牌号");
                    replaceData.Add("{TableNo}", printerData.TableNo);
                }
                // 单号
                if (string.IsNullOrEmpty(no))
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{OrderNo}", no);

                // 开单时间
                if (!printerData.OrderTime.HasValue || printerData.OrderTime == DateTime.MinValue)
                    jsonObj["Blocks"][headBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    replaceData.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));
            }
            #endregion

            #region 商品信息

            // 商品列表
            if (printerData.GoodsList.Count == 0)
                jsonObj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 移除原模板中的数据
                var JArray = jsonObj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                var itemStr = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(jsonObj, string.Format("Blocks[{0}].Blocks[3]", goodsBlockIndex)));
                JArray.RemoveAt(3);
                // Kitchen rows receive only name and quantity. No price keys are ever added, so
                // price placeholders in a stored kitchen template get no values from this
                // dictionary.
                foreach (var goods in printerData.GoodsList)
                {
                    var replaceGoodsData = new Dictionary<string, string>();

                    // 商品名
                    replaceGoodsData.Add("{GoodsName}", EscapeJson(goods.Name));
                    // Counted goods use the literal suffix 份 after the count, so 2 gives "2份" and
                    // 1.5 gives "1.5份". Weighed goods still use kilograms.
                    if (goods.Count > 0)
                    {
                        // 商品数量
                        if (goods.PricingMethod == EnumPricingMethod.Count)
                            replaceGoodsData.Add("{GoodsCount}", goods.Count.ToString("0.##份"));
                        else
                            replaceGoodsData.Add("{GoodsCount}", goods.Count.ToString("0.###kg"));
                    }
                    
                    var jsonItemStr = RegexHelper.Replace(itemStr, replaceGoodsData, @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

                    JArray.Add(JObject.Parse(jsonItemStr));
                }
            }
            #endregion

            #region 统计区域

            // The kitchen footer carries the dish count as text, plus the note. It is hidden when
            // both are empty.
            if (string.IsNullOrEmpty(printerData.NumberOfDishes)
                && string.IsNullOrEmpty(printerData.Note))
            {
                // NumberOfDishes is text, so any non-empty value, even "0", shows its line.
                jsonObj["Blocks"][footBlockIndex]["IsHide"] = true;
            }
            else
            {
                // 就餐人数
                if (string.IsNullOrEmpty(printerData.NumberOfDishes))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    replaceData.Add("{NumberOfDishes}", printerData.NumberOfDishes);

                // 厨打备注
                if (string.IsNullOrEmpty(printerData.Note))
                    jsonObj["Blocks"][footBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    replaceData.Add("{Note}", printerData.Note);
            }

            #endregion

            // 注入
            var jsonStr2 = JsonConvert.SerializeObject(jsonObj, new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
            });
            // Page-level placeholders are filled only after every hide flag has been set.
            jsonStr = RegexHelper.Replace(jsonStr2, EscapeJson(replaceData), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");

            #endregion

            // Returns the kitchen page, which is shared by all six kitchen-style receipt types.
            return JsonConvert.DeserializeObject<PageInfo>(jsonStr);
        }

        /// <summary>
        /// Returns the JSON-escaped body of a string without its surrounding quotes, so it can be
        /// pasted between quotes in template text. For example, a"b becomes a\"b, and a line break
        /// becomes \n.
        /// </summary>
        private static string EscapeJson(string value)
        {
            // A null value is returned unchanged, before JsonConvert.ToString is ever called.
            if (value == null)
                return null;
            // The quoted form starts and ends with a double quote, so removing one character at
            // each end leaves only the escaped body.
            var quoted = JsonConvert.ToString(value);
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// Builds a new dictionary with the same keys and escaped values. The input dictionary is
        /// not changed, and null values stay null.
        /// </summary>
        private static Dictionary<string, string> EscapeJson(Dictionary<string, string> data)
        {
            return data.ToDictionary(p => p.Key, p => EscapeJson(p.Value));
        }
    }
}
