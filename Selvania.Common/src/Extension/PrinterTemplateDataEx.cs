/*
 * Builds a printable PageInfo for each slip type from a JSON layout. ToTemplate dispatches on
 * PrinterTemplateType to one of seven builders. Unless isDefault is set, each builder first looks
 * for the current user's stored PrintTemplate row under its own code; otherwise it reads a
 * built-in layout resource. List sections are expanded by cloning a row template once per item or
 * tip and filling that row by itself. All other values go into one dictionary that is applied to
 * the whole serialized layout at the end. The class keeps no state between calls; each call reads
 * Global.Setting and may open its own Database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Selvania.Model;
using Selvania.Model.Map;

namespace Selvania.Common.Extension
{
    /// <summary>
    /// Turns a PrinterTemplateData into a PageInfo for one slip type. Each builder loads a JSON
    /// layout, sets IsHide on blocks that have no data, and fills "{Key}" placeholders. It then
    /// deserializes the result. Every builder addresses blocks by fixed position, so a layout whose
    /// block order differs from the index table in that builder will hide or fill the wrong blocks.
    /// </summary>
    public static class PrinterTemplateDataEx
    {
        /// <summary>
        /// Matches a placeholder in braces made of CJK ideographs, ASCII letters, digits or
        /// underscores, such as "{GoodsName}". Dictionary keys must include the braces to match
        /// what this pattern finds.
        /// </summary>
        private const string TemplateKeyPattern = @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}";

        /// <summary>
        /// 转换为打印模板
        /// </summary>
        /// <param name="printerData">打印数据</param>
        /// <param name="printerTemplateType">打印模板类型</param>
        /// <returns>打印模板</returns>
        public static PageInfo ToTemplate(this PrinterTemplateData printerData, PrinterTemplateType printerTemplateType, bool isDefault = false)
        {
            // Maps a slip type to its builder. Several types share one layout, so changing a
            // builder affects every type routed to it.
            switch (printerTemplateType)
            {
                // Pre-bill and bill share the built-in layout but read stored layouts under
                // different codes: "PreOrderSheet" here and "PrintFk3" for the next case. A user
                // can therefore customize the two slips separately.
                case PrinterTemplateType.PreKnot: return ToPreKnotTemplate(printerData, isDefault);

                // Routes to ToBillTemplate, whose body repeats ToPreKnotTemplate step for step;
                // only the stored-template code differs.
                case PrinterTemplateType.PrintFk3: return ToBillTemplate(printerData, isDefault);

                // The guest-slip builder uses seven fixed blocks and never reads member, payment
                // or tip fields.
                case PrinterTemplateType.SingleStation: return ToTemplateOfSingleStation(printerData, isDefault);

                // AlwaysSingle has its own layout. Counts print with up to three decimals, and it
                // has a print-time row stamped at build time.
                case PrinterTemplateType.AlwaysSingle: return ToTemplateOfAlwaysSingle(printerData, isDefault);

                // Takeout and delivery both have payment-method and freight blocks, but they place
                // the customer block at different positions and depths.
                case PrinterTemplateType.TakeOutFk: return ToTemplateOfTakeOutFk(printerData, isDefault);

                // The delivery builder puts its customer block at index 3, before the order info.
                // On takeout it is the last block.
                case PrinterTemplateType.DistributionFk: return ToTemplateOfDistributionFk(printerData, isDefault);

                // Every add-food variant, A4 ones included, goes to the single kitchen builder and
                // reads the stored layout under the code "AddFood". The A4 distinction is not
                // applied here.
                case PrinterTemplateType.IndividualAddFood:
                case PrinterTemplateType.IndividualAddFoodA4:
                case PrinterTemplateType.TakeOutFkAddFood:
                case PrinterTemplateType.TakeOutFkAddFoodA4:
                case PrinterTemplateType.DistributionFkAddFood:
                case PrinterTemplateType.DistributionFkAddFoodA4:
                // Labels without statements share the next return, so a new kitchen-type value
                // joins this group by adding one more label in this run.
                case PrinterTemplateType.AlwaysSingleAddFood:
                case PrinterTemplateType.AlwaysSingleAddFoodA4:
                case PrinterTemplateType.SingleStationAddFood:
                case PrinterTemplateType.SingleStationAddFoodA4:
                // 退菜、催菜的厨房单同样用厨打单的数据与版式，标题由调用方设置
                case PrinterTemplateType.FoodBack:
                // These labels reach the kitchen builder as well. The builder receives only
                // printerData and isDefault, so nothing inside it can tell one of these types from
                // another.
                case PrinterTemplateType.FoodBackAll:
                case PrinterTemplateType.RouseFood:
                case PrinterTemplateType.RouseFoodAll:
                // isDefault is passed on unchanged, so asking for the default layout for any label
                // in this group skips the database read for "AddFood".
                case PrinterTemplateType.AddFood: return ToTemplateOfAddFood(printerData, isDefault);

                // Any type not listed is rejected instead of falling back to another layout, so a
                // new enum value needs a case here before it can print.
                default: throw new KeyNotFoundException("暂不支持该模板！");
            }
        }

        #region 结账单
        /// <summary>
        /// 转换为预结单模板
        /// </summary>
        /// <param name="printerData">打印数据</param>
        /// <returns>预结单模板</returns>
        public static PageInfo ToPreKnotTemplate(PrinterTemplateData printerData, bool isDefault = false)
        {
            // Stays null when isDefault is true or no row is found. An empty stored template is
            // treated the same way, so the built-in resource is used in all three cases.
            string template = null;
            
            // When isDefault is true, no database connection is opened and any stored row is
            // ignored.
            if (!isDefault)
            {
                #region 取用户模板
                // The connection lives only for this lookup and is disposed before any JSON work
                // starts.
                using (var db = new Database())
                {
                    // Takes the first row whose code and user match. If several rows match, which
                    // one wins depends on the order the database returns them in.
                    var dbData = db.Set<PrintTemplate>()
                        .Where(q => "PreOrderSheet".Equals(q.Code, StringComparison.Ordinal)
                            && q.UserId == Global.Setting.User.UserId).ToList();
                    // ToList loads every matching row, but only index 0 is read.
                    if (dbData.Count > 0) template = dbData[0].Template;
                }
                #endregion
            }

            #region 取默认模板
            // The built-in layout is read as UTF-8 from the WPF resource. It must keep the same
            // block order as the indexes below.
            if (string.IsNullOrEmpty(template))
            {
                // The component path names a resource compiled into a separate assembly, given by
                // the segment before ";component". GetResourceStream resolves it at run time.
                var resourceInfo = Application.GetResourceStream(new Uri(
                    "/MelveLor;component/Res/PrintTemplate/结账单.json", UriKind.Relative));
                // Disposing the reader also disposes the resource stream underneath it.
                using (var stream = new StreamReader(resourceInfo.Stream, Encoding.UTF8))
                {
                    // The whole layout is read into one string so that JObject.Parse can take it
                    // below.
                    template = stream.ReadToEnd();
                }
            }
            #endregion

            #region 打印块定义
            // Positions of the top-level blocks in the layout's "Blocks" array. A user layout that
            // reorders or drops blocks makes these indexes point at other content or run out of
            // range.
            int shopNameBlockIndex = 0;
            // Title sits after the shop name in the layout even though it is checked first below.
            // The check order does not matter, because each block is addressed by its own index.
            int titleBlockIndex = 1;
            int tableNoBlockIndex = 2;
            // Order-info block rows: 0 is the order number, 1 the order time, and 2 a nested pair
            // of cashier and head count.
            int extendInfoBlockIndex = 3;
            // The goods block is the only one whose child count changes. Its two row templates are
            // removed and replaced by one or two rows per item.
            int goodsBlockIndex = 4;
            // Totals block: row 1 holds the quantity and amount sums, and row 2 is the tip
            // template.
            int totalBlockIndex = 5;
            // Payment block rows: 1 holds WipeZero with OriginalPrice, 2 holds Coupon with
            // PaymentMethod, and 3 holds Change with PaidIn. Row 0 is never hidden by itself.
            int countBlockIndex = 6;
            // Member block rows: 1 MemberName, 2 MemberCardNo, 3 AvailableAmount with
            // MemberConsumption, 4 Integral with IntegralSum.
            int memberBlockIndex = 7;
            // Other block rows: 1 SettleTime, 2 Phone, 3 Address, 4 Note.
            int otherBlockIndex = 8;
            #endregion

            // Collects document-wide placeholder values. Each key is added at most once per call,
            // because Dictionary.Add throws on a duplicate key.
            var dic = new Dictionary<string, string>();
            // A malformed layout, stored or built-in, makes JObject.Parse throw here, before any
            // block is touched. A broken stored layout does not fall back to the resource.
            var obj = JObject.Parse(template);

            #region 设置打印清单
            // Each section follows the same rule: with no data the block is hidden, otherwise its
            // placeholders get values. A hidden block's placeholders are never added to the
            // dictionary.
            if (string.IsNullOrEmpty(printerData.Title))
                obj["Blocks"][titleBlockIndex]["IsHide"] = true;
            else
                dic.Add("{Title}", printerData.Title);

            // Hiding sets IsHide on the block object and adds the property if the layout lacks it.
            if (string.IsNullOrEmpty(printerData.ShopName))
                obj["Blocks"][shopNameBlockIndex]["IsHide"] = true;
            else
                dic.Add("{ShopName}", printerData.ShopName);

            // TableNo alone decides this block. The label choice depends only on the global
            // setting, not on this order.
            if (string.IsNullOrEmpty(printerData.TableNo))
                obj["Blocks"][tableNoBlockIndex]["IsHide"] = true;
            else
            {
                // The label depends on the dine-in setting, so one layout serves both table
                // numbers and pickup numbers.
                dic.Add("{LebelOfTableNo}", Global.Setting.IsDinner ? "桌号" : "牌号");
                // Both table keys are added together, so the label never prints without its
                // number.
                dic.Add("{TableNo}", printerData.TableNo);
            }

            // 整个订单信息状态
            string orderNo = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;
            // The whole order-info block is hidden only when all four parts are missing. The order
            // number here is SerialNo, or OrderNo when SerialNo is empty. A default DateTime, the
            // all-zero value, counts as no time.
            if ((string.IsNullOrEmpty(orderNo) && (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime()) && printerData.PersonNum <= 0 && string.IsNullOrEmpty(printerData.Cashier)))
                obj["Blocks"][extendInfoBlockIndex]["IsHide"] = true;
            else
            {
                // 小票流水号；条码号
                if (string.IsNullOrEmpty(orderNo))
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                    dic.Add("{OrderNo}", orderNo);

                // Rows inside the block are hidden one by one, so a partly filled block prints
                // only what exists.
                if (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime())
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));

                // Row 2 holds cashier and head count side by side. The row is hidden only when
                // both are missing; otherwise each half is hidden on its own.
                if (printerData.PersonNum <= 0 && string.IsNullOrEmpty(printerData.Cashier))
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    // The half-rows are nested one level deeper, under Blocks[2].Blocks.
                    if (string.IsNullOrEmpty(printerData.Cashier))
                        obj["Blocks"][extendInfoBlockIndex]["Blocks"][2]["Blocks"][0]["IsHide"] = true;
                    else
                        dic.Add("{Cashier}", printerData.Cashier);

                    // A PersonNum of zero or less counts as unknown. ToString("0") prints a whole
                    // number, for example 4 as "4".
                    if (printerData.PersonNum <= 0)
                        obj["Blocks"][extendInfoBlockIndex]["Blocks"][2]["Blocks"][1]["IsHide"] = true;
                    else
                        dic.Add("{PersonNum}", printerData.PersonNum.ToString("0"));
                }
            }

            // 商品信息
            if (printerData.GoodsList.Count == 0)
                obj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 子块
                var goodsList = obj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                // Row templates are serialized before any removal. Row 3 is the plain goods line
                // and row 4 is the discount line shown under an item.
                var goodsModel = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(obj, $"Blocks[{goodsBlockIndex}].Blocks[3]"));
                // This snapshot is taken even when no item shows a discount, so the layout needs a
                // row at index 4 in every case.
                var goodsModelForHaveCoupon = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(obj, $"Blocks[{goodsBlockIndex}].Blocks[4]"));

                // 移除原套餐块
                goodsList.RemoveAt(4);
                // Row 4 is removed first so that index 3 still points at the plain goods row.
                // Removing 3 first would shift the discount row down to index 3 and leave it in
                // place.
                goodsList.RemoveAt(3);

                // Filled rows are appended after the remaining header rows, in GoodsList order. A
                // discount row follows directly after its item.
                foreach (var item in printerData.GoodsList)
                {
                    // A fresh dictionary per item keeps keys from colliding across items; reusing
                    // one would make Add throw on the second item.
                    var d = new Dictionary<string, string>();
                    // Names pass through JsonEx.EscapeJson with the other values before they are
                    // substituted into the row's JSON text.
                    d.Add("{GoodsName}", item.Name);
                    // "f2" always gives two decimals: a count of 2 prints as "2.00" and 12.5
                    // prints as "12.50".
                    d.Add("{GoodsCount}", item.Count.ToString("f2"));
                    // UnitPrice also uses "f2", so 8 prints as "8.00" in every row of this slip.
                    d.Add("{GoodsUnitPrice}", item.UnitPrice.ToString("f2"));
                    // Child items get no total-price value, so "{GoodsTotalPrice}" stays unfilled
                    // in their row. The final pass has no value for that key either.
                    if (!item.IsChild)
                        d.Add("{GoodsTotalPrice}", item.TotalPrice.ToString("f2"));

                    // Row placeholders are filled here with this item's own values before the row
                    // joins the document. The final pass therefore cannot overwrite them with
                    // order-level values of the same name.
                    string model1 = RegexHelper.Replace(goodsModel, JsonEx.EscapeJson(d), TemplateKeyPattern);
                    // Parsing the filled text yields a new object per item. Rows never share state
                    // with each other or with the removed template.
                    goodsList.Add(JObject.Parse(model1));

                    // Items without ShowCoupon get only the plain row.
                    if (!item.ShowCoupon) continue;
                    // The discount row needs a separate dictionary because it has its own set of
                    // keys.
                    var d1 = new Dictionary<string, string>();
                    // "{OriginalPrice}" and "{Coupon}" also exist as order-level keys. Filling
                    // them per item here keeps the item's own figures in its discount row.
                    d1.Add("{OriginalPrice}", item.OriginalPrice.ToString("f2"));
                    // The item's Coupon prints with two decimals, for example 1.5 as "1.50".
                    d1.Add("{Coupon}", item.Coupon.ToString("f2"));
                    string model2 = RegexHelper.Replace(goodsModelForHaveCoupon, JsonEx.EscapeJson(d1), TemplateKeyPattern);
                    goodsList.Add(JObject.Parse(model2));
                }
            }

            // 合计信息
            if (printerData.GoodsList.Count <= 1 && printerData.Tips.Count == 0)
                obj["Blocks"][totalBlockIndex]["IsHide"] = true;
            else
            {
                // With zero or one item, only the tip rows can make this block visible.
                if (printerData.GoodsList.Count <= 1)
                    obj["Blocks"][totalBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                {
                    // The count sum prints with two decimals, for example 3 as "3.00".
                    dic.Add("{GoodsTatolCount}", printerData.GoodsTatolCount.ToString("f2"));
                    dic.Add("{GoodsTatol}", printerData.GoodsTatol.ToString("f2"));
                }

                // Tips is a collection of strings, and each string becomes one printed row.
                if (printerData.Tips.Count == 0)
                    obj["Blocks"][totalBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    // Row 2 of the totals block is a tip template. It is copied out, removed, and
                    // replaced by one row per tip, appended at the end of the block.
                    var tipsList = obj["Blocks"][totalBlockIndex]["Blocks"] as JArray;
                    // The tip template is captured as a string before RemoveAt, the same way as
                    // the goods rows.
                    var tipsModel = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(obj, $"Blocks[{totalBlockIndex}].Blocks[2]"));
                    tipsList.RemoveAt(2);  // 移除原子块
                    // Tips print in list order after the sum row.
                    foreach (var item in printerData.Tips)
                    {
                        // Each tip gets its own dictionary, so it fills only its own row.
                        var d = new Dictionary<string, string>();
                        d.Add("{Tips}", item);
                        string model1 = RegexHelper.Replace(tipsModel, JsonEx.EscapeJson(d), TemplateKeyPattern);
                        // Each parsed copy is independent, so the same template text can be filled
                        // any number of times.
                        tipsList.Add(JObject.Parse(model1));
                    }
                }
            }

            // 优惠信息
            if (printerData.WipeZero <= 0 && printerData.OriginalPrice <= 0
                && printerData.Coupon <= 0 && string.IsNullOrEmpty(printerData.PaymentMethod)
                && printerData.Change <= 0 && printerData.PaidIn <= 0)
                obj["Blocks"][countBlockIndex]["IsHide"] = true;
            else
            {
                // The whole payment block hides only when all six values are empty or
                // non-positive. Each row below checks only its own pair.
                if (printerData.WipeZero <= 0 && printerData.OriginalPrice <= 0)
                    obj["Blocks"][countBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                {
                    // Both values of a row are added even when one is zero, because they share a
                    // printed line.
                    dic.Add("{WipeZero}", printerData.WipeZero.ToString("f2"));
                    // Example: WipeZero 0 and OriginalPrice 58 print as "0.00" and "58.00".
                    dic.Add("{OriginalPrice}", printerData.OriginalPrice.ToString("f2"));
                }

                // A positive Coupon with an empty PaymentMethod still shows the row, and the empty
                // or null method goes into the dictionary as is.
                if (printerData.Coupon <= 0 && string.IsNullOrEmpty(printerData.PaymentMethod))
                    obj["Blocks"][countBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    dic.Add("{Coupon}", printerData.Coupon.ToString("f2"));
                    dic.Add("{PaymentMethod}", printerData.PaymentMethod);
                }

                // Change and PaidIn share row 3. For example, PaidIn 100 with Change 0 still
                // prints "0.00" as the change.
                if (printerData.Change <= 0 && printerData.PaidIn <= 0)
                    obj["Blocks"][countBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                {
                    dic.Add("{Change}", printerData.Change.ToString("f2"));
                    dic.Add("{PaidIn}", printerData.PaidIn.ToString("f2"));
                }
            }

            // 会员信息
            if ((string.IsNullOrEmpty(printerData.MemberName) || printerData.MemberName == "散客")
                    && (string.IsNullOrEmpty(printerData.MemberCardNo)
                    && printerData.AvailableAmount <= 0 && printerData.MemberConsumption <= 0
                    && printerData.Integral <= 0 && printerData.IntegralSum <= 0))
                obj["Blocks"][memberBlockIndex]["IsHide"] = true;
            else
            {
                // The name "散客" is handled like an empty name. Its row hides even when other
                // member data keeps the block visible.
                if (string.IsNullOrEmpty(printerData.MemberName) || printerData.MemberName == "散客")
                    obj["Blocks"][memberBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{MemberName}", printerData.MemberName);

                // The card number is checked by itself, so a card without a name still prints.
                if (string.IsNullOrEmpty(printerData.MemberCardNo))
                    obj["Blocks"][memberBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    dic.Add("{MemberCardNo}", printerData.MemberCardNo);

                // Row 3 shows when either amount is positive. A balance of 0 still prints as "0"
                // beside a positive consumption.
                if (printerData.AvailableAmount <= 0 && printerData.MemberConsumption <= 0)
                    obj["Blocks"][memberBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                {
                    // "0.##" trims trailing zeros: 50 prints as "50", 12.5 as "12.5" and 3.456 as
                    // "3.46".
                    dic.Add("{AvailableAmount}", printerData.AvailableAmount.ToString("0.##"));
                    dic.Add("{MemberConsumption}", printerData.MemberConsumption.ToString("0.##"));
                }

                // The points row follows the same pair rule; for example, 120.5 prints as "120.5".
                if (printerData.Integral <= 0 && printerData.IntegralSum <= 0)
                    obj["Blocks"][memberBlockIndex]["Blocks"][4]["IsHide"] = true;
                else
                {
                    dic.Add("{Integral}", printerData.Integral.ToString("0.##"));
                    dic.Add("{IntegralSum}", printerData.IntegralSum.ToString("0.##"));
                }
            }

            // 其它信息
            if ((!printerData.SettleTime.HasValue || printerData.SettleTime.Value == new DateTime())
                && string.IsNullOrEmpty(printerData.Phone) && string.IsNullOrEmpty(printerData.Address) && string.IsNullOrEmpty(printerData.Note))
                obj["Blocks"][otherBlockIndex]["IsHide"] = true;
            else
            {
                // The slash and colon in the format below are the culture's date and time
                // separators, so the printed settle time follows the machine's regional settings.
                if (printerData.SettleTime == null || printerData.SettleTime.Value == new DateTime())
                    obj["Blocks"][otherBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{SettleTime}", printerData.SettleTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
                // Phone, Address and Note each hide their own row when empty. Row 0 of this block
                // stays visible whenever the block does.
                if (string.IsNullOrEmpty(printerData.Phone))
                    obj["Blocks"][otherBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    dic.Add("{Phone}", printerData.Phone);
                if (string.IsNullOrEmpty(printerData.Address))
                    obj["Blocks"][otherBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                    dic.Add("{Address}", printerData.Address);
                // On this layout Note sits inside the other block. The kitchen layout gives it a
                // separate block.
                if (string.IsNullOrEmpty(printerData.Note))
                    obj["Blocks"][otherBlockIndex]["Blocks"][4]["IsHide"] = true;
                else
                    dic.Add("{Note}", printerData.Note);
            }
            #endregion

            // 整体替换
            string text = RegexHelper.Replace(JsonConvert.SerializeObject(obj,
                new JsonSerializerSettings()
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                }), JsonEx.EscapeJson(dic), TemplateKeyPattern);
            // The result must match PageInfo's shape. A layout with extra or renamed fields may
            // lose them here.
            return JsonConvert.DeserializeObject<PageInfo>(text);
        }

        /// <summary>
        /// 转换为结账单打印模板
        /// </summary>
        /// <param name="printerData">打印数据</param>
        /// <returns>结账单模板</returns>
        public static PageInfo ToBillTemplate(PrinterTemplateData printerData, bool isDefault = false)
        {
            // Same lookup-then-fallback sequence as the pre-bill builder, but it reads rows stored
            // under "PrintFk3".
            string template = null;

            // When isDefault is true the database is skipped and the shared built-in bill layout
            // is used.
            if (!isDefault)
            {
                #region 取用户模板
                using (var db = new Database())
                {
                    // A stored bill layout is independent of a stored pre-bill layout. The two can
                    // diverge while these fixed indexes stay the same, so both must keep the same
                    // block order.
                    var dbData = db.Set<PrintTemplate>()
                        .Where(q => "PrintFk3".Equals(q.Code, StringComparison.Ordinal)
                        && q.UserId == Global.Setting.User.UserId).ToList();
                    // The first matching row wins.
                    if (dbData.Count > 0) template = dbData[0].Template;
                }
                #endregion
            }

            #region 取默认模板
            if (string.IsNullOrEmpty(template))
            {
                // This is the same resource as the pre-bill. Without stored layouts, the two slip
                // types differ only through the data passed in.
                var resourceInfo = Application.GetResourceStream(new Uri(
                    "/MelveLor;component/Res/PrintTemplate/结账单.json", UriKind.Relative));
                using (var stream = new StreamReader(resourceInfo.Stream, Encoding.UTF8))
                {
                    template = stream.ReadToEnd();
                }
            }
            #endregion

            #region 打印块定义
            // Same positions as in the pre-bill builder, because both default to the same
            // resource.
            int shopNameBlockIndex = 0;
            int titleBlockIndex = 1;
            int tableNoBlockIndex = 2;
            int extendInfoBlockIndex = 3;
            // In the goods block, rows 3 and 4 are the row templates; rows 0 to 2 stay as headers.
            int goodsBlockIndex = 4;
            int totalBlockIndex = 5;
            int countBlockIndex = 6;
            int memberBlockIndex = 7;
            int otherBlockIndex = 8;
            #endregion

            // One dictionary per call. Each key below is added at most once, because each Add sits
            // on exactly one branch.
            var dic = new Dictionary<string, string>();
            // A parse error in a stored bill layout surfaces here as an exception, not as a
            // fallback to the resource.
            var obj = JObject.Parse(template);

            #region 设置打印清单
            if (string.IsNullOrEmpty(printerData.Title))
                obj["Blocks"][titleBlockIndex]["IsHide"] = true;
            else
                dic.Add("{Title}", printerData.Title);

            if (string.IsNullOrEmpty(printerData.ShopName))
                obj["Blocks"][shopNameBlockIndex]["IsHide"] = true;
            else
                dic.Add("{ShopName}", printerData.ShopName);

            if (string.IsNullOrEmpty(printerData.TableNo))
                obj["Blocks"][tableNoBlockIndex]["IsHide"] = true;
            else
            {
                // The label is read from Global.Setting at build time, so changing the setting
                // affects the next slip that is built.
                dic.Add("{LebelOfTableNo}", Global.Setting.IsDinner ? "桌号" : "牌号");
                dic.Add("{TableNo}", printerData.TableNo);
            }

            // 整个订单信息状态
            string orderNo = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;
            // Example: SerialNo empty, OrderNo "A12", no time, no cashier and PersonNum 0. The
            // block shows, with only row 0 visible, filled with "A12".
            if ((string.IsNullOrEmpty(orderNo) && (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime()) && printerData.PersonNum <= 0 && string.IsNullOrEmpty(printerData.Cashier)))
                obj["Blocks"][extendInfoBlockIndex]["IsHide"] = true;
            else
            {
                // 小票流水号；条码号
                if (string.IsNullOrEmpty(orderNo))
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                    dic.Add("{OrderNo}", orderNo);

                // The time prints as month-day with no year, then two spaces, then the clock time.
                if (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime())
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));

                // Row 2 is visible when either the cashier or the head count exists.
                if (printerData.PersonNum <= 0 && string.IsNullOrEmpty(printerData.Cashier))
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    // Cashier is the left half, Blocks[0] of row 2.
                    if (string.IsNullOrEmpty(printerData.Cashier))
                        obj["Blocks"][extendInfoBlockIndex]["Blocks"][2]["Blocks"][0]["IsHide"] = true;
                    else
                        dic.Add("{Cashier}", printerData.Cashier);

                    // Head count is the right half, Blocks[1] of row 2.
                    if (printerData.PersonNum <= 0)
                        obj["Blocks"][extendInfoBlockIndex]["Blocks"][2]["Blocks"][1]["IsHide"] = true;
                    else
                        dic.Add("{PersonNum}", printerData.PersonNum.ToString("0"));
                }
            }

            // 商品信息
            if (printerData.GoodsList.Count == 0)
                obj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 子块
                var goodsList = obj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                // Templates are captured before the list changes. Serializing produces a string
                // copy that later RemoveAt calls cannot affect.
                var goodsModel = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(obj, $"Blocks[{goodsBlockIndex}].Blocks[3]"));
                var goodsModelForHaveCoupon = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(obj, $"Blocks[{goodsBlockIndex}].Blocks[4]"));

                // 移除原套餐块
                goodsList.RemoveAt(4);
                // After both removals, header rows 0 to 2 remain, plus any rows that followed
                // index 4 in the layout. New item rows land after all of those.
                goodsList.RemoveAt(3);

                // Rows follow GoodsList order. For example, three items with one discount yield
                // four rows after the headers.
                foreach (var item in printerData.GoodsList)
                {
                    var d = new Dictionary<string, string>();
                    d.Add("{GoodsName}", item.Name);
                    d.Add("{GoodsCount}", item.Count.ToString("f2"));
                    d.Add("{GoodsUnitPrice}", item.UnitPrice.ToString("f2"));
                    // IsChild decides only whether a total is supplied. Child rows otherwise use
                    // the same template as parent rows.
                    if (!item.IsChild)
                        d.Add("{GoodsTotalPrice}", item.TotalPrice.ToString("f2"));

                    // JObject.Parse below rejects text that is not valid JSON, so substitution
                    // must leave the row well-formed.
                    string model1 = RegexHelper.Replace(goodsModel, JsonEx.EscapeJson(d), TemplateKeyPattern);
                    goodsList.Add(JObject.Parse(model1));

                    // ShowCoupon is checked after the item row is added, so a discount row never
                    // appears without its item.
                    if (!item.ShowCoupon) continue;
                    var d1 = new Dictionary<string, string>();
                    d1.Add("{OriginalPrice}", item.OriginalPrice.ToString("f2"));
                    // The item-level Coupon uses "f2", for example 2 as "2.00".
                    d1.Add("{Coupon}", item.Coupon.ToString("f2"));
                    string model2 = RegexHelper.Replace(goodsModelForHaveCoupon, JsonEx.EscapeJson(d1), TemplateKeyPattern);
                    goodsList.Add(JObject.Parse(model2));
                }
            }

            // 合计信息
            if (printerData.GoodsList.Count <= 1 && printerData.Tips.Count == 0)
                obj["Blocks"][totalBlockIndex]["IsHide"] = true;
            else
            {
                // With one item the sum row is hidden but tips may still show. With two or more
                // items the sums print with "f2".
                if (printerData.GoodsList.Count <= 1)
                    obj["Blocks"][totalBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                {
                    // Example: GoodsTatolCount 3 and GoodsTatol 45.5 print as "3.00" and "45.50".
                    dic.Add("{GoodsTatolCount}", printerData.GoodsTatolCount.ToString("f2"));
                    dic.Add("{GoodsTatol}", printerData.GoodsTatol.ToString("f2"));
                }

                // With no tips, the row 2 template stays in place and is only hidden.
                if (printerData.Tips.Count == 0)
                    obj["Blocks"][totalBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    // tipsList is the totals block's own JArray, so every removal and addition
                    // applies directly to the document.
                    var tipsList = obj["Blocks"][totalBlockIndex]["Blocks"] as JArray;
                    var tipsModel = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(obj, $"Blocks[{totalBlockIndex}].Blocks[2]"));
                    tipsList.RemoveAt(2);  // 移除原子块
                    // Tips keep their list order.
                    foreach (var item in printerData.Tips)
                    {
                        var d = new Dictionary<string, string>();
                        d.Add("{Tips}", item);
                        string model1 = RegexHelper.Replace(tipsModel, JsonEx.EscapeJson(d), TemplateKeyPattern);
                        tipsList.Add(JObject.Parse(model1));
                    }
                }
            }

            // 优惠信息
            if (printerData.WipeZero <= 0 && printerData.OriginalPrice <= 0
                && printerData.Coupon <= 0 && string.IsNullOrEmpty(printerData.PaymentMethod)
                && printerData.Change <= 0 && printerData.PaidIn <= 0)
                obj["Blocks"][countBlockIndex]["IsHide"] = true;
            else
            {
                // Row 1 shows when either WipeZero or OriginalPrice is positive.
                if (printerData.WipeZero <= 0 && printerData.OriginalPrice <= 0)
                    obj["Blocks"][countBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                {
                    dic.Add("{WipeZero}", printerData.WipeZero.ToString("f2"));
                    dic.Add("{OriginalPrice}", printerData.OriginalPrice.ToString("f2"));
                }

                // Row 2 shows for a positive Coupon or a non-empty PaymentMethod.
                if (printerData.Coupon <= 0 && string.IsNullOrEmpty(printerData.PaymentMethod))
                    obj["Blocks"][countBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    // This Coupon is the order-level value. Item discount rows already hold their
                    // own filled-in Coupon text.
                    dic.Add("{Coupon}", printerData.Coupon.ToString("f2"));
                    dic.Add("{PaymentMethod}", printerData.PaymentMethod);
                }

                // Row 3 shows for a positive Change or PaidIn.
                if (printerData.Change <= 0 && printerData.PaidIn <= 0)
                    obj["Blocks"][countBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                {
                    dic.Add("{Change}", printerData.Change.ToString("f2"));
                    dic.Add("{PaidIn}", printerData.PaidIn.ToString("f2"));
                }
            }

            // 会员信息
            if ((string.IsNullOrEmpty(printerData.MemberName) || printerData.MemberName == "散客")
                    && (string.IsNullOrEmpty(printerData.MemberCardNo)
                    && printerData.AvailableAmount <= 0 && printerData.MemberConsumption <= 0
                    && printerData.Integral <= 0 && printerData.IntegralSum <= 0))
                obj["Blocks"][memberBlockIndex]["IsHide"] = true;
            else
            {
                // The member name row hides for an empty name or for "散客".
                if (string.IsNullOrEmpty(printerData.MemberName) || printerData.MemberName == "散客")
                    obj["Blocks"][memberBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{MemberName}", printerData.MemberName);

                if (string.IsNullOrEmpty(printerData.MemberCardNo))
                    obj["Blocks"][memberBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    dic.Add("{MemberCardNo}", printerData.MemberCardNo);

                // Balance and consumption use "0.##", unlike the "f2" money fields above. For
                // example, 50 prints as "50", not "50.00".
                if (printerData.AvailableAmount <= 0 && printerData.MemberConsumption <= 0)
                    obj["Blocks"][memberBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                {
                    dic.Add("{AvailableAmount}", printerData.AvailableAmount.ToString("0.##"));
                    dic.Add("{MemberConsumption}", printerData.MemberConsumption.ToString("0.##"));
                }

                // The points row shows if either Integral or IntegralSum is positive.
                if (printerData.Integral <= 0 && printerData.IntegralSum <= 0)
                    obj["Blocks"][memberBlockIndex]["Blocks"][4]["IsHide"] = true;
                else
                {
                    dic.Add("{Integral}", printerData.Integral.ToString("0.##"));
                    dic.Add("{IntegralSum}", printerData.IntegralSum.ToString("0.##"));
                }
            }

            // 其它信息
            if ((!printerData.SettleTime.HasValue || printerData.SettleTime.Value == new DateTime())
                && string.IsNullOrEmpty(printerData.Phone) && string.IsNullOrEmpty(printerData.Address) && string.IsNullOrEmpty(printerData.Note))
                obj["Blocks"][otherBlockIndex]["IsHide"] = true;
            else
            {
                // SettleTime prints with a four-digit year, unlike OrderTime above.
                if (printerData.SettleTime == null || printerData.SettleTime.Value == new DateTime())
                    obj["Blocks"][otherBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{SettleTime}", printerData.SettleTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
                if (string.IsNullOrEmpty(printerData.Phone))
                    obj["Blocks"][otherBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    dic.Add("{Phone}", printerData.Phone);
                if (string.IsNullOrEmpty(printerData.Address))
                    obj["Blocks"][otherBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                    dic.Add("{Address}", printerData.Address);
                // The note row is the last row of this block and hides by itself when Note is
                // empty.
                if (string.IsNullOrEmpty(printerData.Note))
                    obj["Blocks"][otherBlockIndex]["Blocks"][4]["IsHide"] = true;
                else
                    dic.Add("{Note}", printerData.Note);
            }
            #endregion

            // 整体替换
            string text = RegexHelper.Replace(JsonConvert.SerializeObject(obj,
                new JsonSerializerSettings()
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                }), JsonEx.EscapeJson(dic), TemplateKeyPattern);
            // printerData is only read, never changed; the new PageInfo is the only output.
            return JsonConvert.DeserializeObject<PageInfo>(text);;
        }
        #endregion

        /// <summary>
        /// 转换为独立小票模板
        /// </summary>
        /// <param name="printerData">打印数据</param>
        /// <param name="isDefault">是否使用默认模板</param>
        /// <returns>独立小票模板</returns>
        public static PageInfo ToTemplateOfSingleStation(PrinterTemplateData printerData, bool isDefault = false)
        {
            #region 加载打印配置
            // Guest slip. It reads stored code "SingleStation" and falls back to a resource
            // separate from the bill's.
            string template = null;

            if (!isDefault)
            {
                #region 取用户模板
                using (var db = new Database())
                {
                    // Rows are matched on code "SingleStation" and the current user.
                    var dbData = db.Set<PrintTemplate>()
                        .Where(q => "SingleStation".Equals(q.Code, StringComparison.Ordinal)
                        && q.UserId == Global.Setting.User.UserId).ToList();
                    if (dbData.Count > 0) template = dbData[0].Template;
                }
                #endregion
            }

            #region 取默认模板
            if (string.IsNullOrEmpty(template))
            {
                // The guest-slip resource must list its top-level blocks in the seven-index order
                // given below.
                var resourceInfo = Application.GetResourceStream(
                    new Uri("/MelveLor;component/Res/PrintTemplate/宾客单.json", UriKind.Relative));
                using (var stream = new StreamReader(resourceInfo.Stream, Encoding.UTF8))
                {
                    template = stream.ReadToEnd();
                }
            }
            #endregion
            #endregion

            #region 块索引定义
            int shopNameBlockIndex = 0;
            int titleBlockIndex = 1;
            int tableNoBlockIndex = 2;
            // Order-info rows match the bill: number, then time, then the cashier and head-count
            // pair.
            int extendInfoBlockIndex = 3;
            // Goods block: rows 0 to 2 are headers, and row 3 is the only row template.
            int goodsBlockIndex = 4;
            // The totals block here has no tip row, so it is shown or hidden as a whole.
            int totalBlockIndex = 5;
            // This layout has no member or payment blocks, so only seven top-level positions are
            // used.
            int noteBlockIndex = 6;
            #endregion

            var dic = new Dictionary<string, string>();
            // Parsing happens before any check, so a bad layout fails before the dictionary gets
            // any values.
            var obj = JObject.Parse(template);

            #region 设置打印清单
            // Title and shop name follow the same hide-or-fill rule as on the bill.
            if (string.IsNullOrEmpty(printerData.Title))
                obj["Blocks"][titleBlockIndex]["IsHide"] = true;
            else
                dic.Add("{Title}", printerData.Title);

            if (string.IsNullOrEmpty(printerData.ShopName))
                obj["Blocks"][shopNameBlockIndex]["IsHide"] = true;
            else
                dic.Add("{ShopName}", printerData.ShopName);

            // The table block works as on the bill, including the label choice.
            if (string.IsNullOrEmpty(printerData.TableNo))
                obj["Blocks"][tableNoBlockIndex]["IsHide"] = true;
            else
            {
                dic.Add("{LebelOfTableNo}", Global.Setting.IsDinner ? "桌号" : "牌号");
                dic.Add("{TableNo}", printerData.TableNo);
            }

            // 整个订单信息状态
            string orderNo = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;
            // Same four-part check as the bill: the block hides only when the number, time, head
            // count and cashier are all missing.
            if ((string.IsNullOrEmpty(orderNo) && (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime()) && printerData.PersonNum <= 0 && string.IsNullOrEmpty(printerData.Cashier)))
                obj["Blocks"][extendInfoBlockIndex]["IsHide"] = true;
            else
            {
                // 小票流水号；条码号
                if (string.IsNullOrEmpty(orderNo))
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                    dic.Add("{OrderNo}", orderNo);

                if (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime())
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));

                if (printerData.PersonNum <= 0 && string.IsNullOrEmpty(printerData.Cashier))
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    if (string.IsNullOrEmpty(printerData.Cashier))
                        obj["Blocks"][extendInfoBlockIndex]["Blocks"][2]["Blocks"][0]["IsHide"] = true;
                    else
                        dic.Add("{Cashier}", printerData.Cashier);

                    // Example: PersonNum 0 with a cashier set keeps row 2 but hides its head-count
                    // half.
                    if (printerData.PersonNum <= 0)
                        obj["Blocks"][extendInfoBlockIndex]["Blocks"][2]["Blocks"][1]["IsHide"] = true;
                    else
                        dic.Add("{PersonNum}", printerData.PersonNum.ToString("0"));
                }
            }

            // 商品信息
            if (printerData.GoodsList.Count == 0)
                obj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 子块
                var goodsList = obj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                // Only one row template, at row 3, exists in this layout. There is no per-item
                // discount row.
                var goodsModel = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(obj, $"Blocks[{goodsBlockIndex}].Blocks[3]"));

                // 移除原套餐块
                goodsList.RemoveAt(3);

                // Each item adds exactly one row; this builder has no ShowCoupon branch.
                foreach (var item in printerData.GoodsList)
                {
                    var d = new Dictionary<string, string>();
                    d.Add("{GoodsName}", item.Name);
                    d.Add("{GoodsCount}", item.Count.ToString("f2"));
                    // Unit price and total use "f2", so 12 prints as "12.00".
                    d.Add("{GoodsUnitPrice}", item.UnitPrice.ToString("f2"));
                    // Unlike the bill, child items also get a total price here.
                    d.Add("{GoodsTotalPrice}", item.TotalPrice.ToString("f2"));

                    // Each row is filled for its item, then parsed back as a separate row object.
                    string model1 = RegexHelper.Replace(goodsModel, JsonEx.EscapeJson(d), TemplateKeyPattern);
                    // Rows are appended after any rows left in the goods block.
                    goodsList.Add(JObject.Parse(model1));
                }
            }

            // 合计信息
            if (printerData.GoodsList.Count <= 1)
                obj["Blocks"][totalBlockIndex]["IsHide"] = true;
            else
            {
                // Totals show only for two or more items. With one item the block is hidden
                // outright, since this layout has no tips to keep it visible.
                dic.Add("{GoodsTatolCount}", printerData.GoodsTatolCount.ToString("f2"));
                // Example: GoodsTatol 30 prints as "30.00".
                dic.Add("{GoodsTatol}", printerData.GoodsTatol.ToString("f2"));
            }

            // 备注信息
            if (string.IsNullOrEmpty(printerData.Note))
                obj["Blocks"][noteBlockIndex]["IsHide"] = true;
            else { dic.Add("{Note}", printerData.Note); }
            #endregion

            // 整体替换
            string text = RegexHelper.Replace(JsonConvert.SerializeObject(obj,
                new JsonSerializerSettings()
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                }), JsonEx.EscapeJson(dic), TemplateKeyPattern);
            // The guest slip never reads member, payment or tip fields of printerData.
            PageInfo t = JsonConvert.DeserializeObject<PageInfo>(text);
            return t;
        }

        /// <summary>
        /// 转换为点菜单打印模板
        /// </summary>
        /// <param name="printerData">打印数据</param>
        /// <returns>点菜单模板</returns>
        public static PageInfo ToTemplateOfAlwaysSingle(PrinterTemplateData printerData, bool isDefault = false)
        {
            // Uses stored code "AlwaysSingle" and falls back to its own built-in layout.
            string template = null;

            if (!isDefault)
            {
                #region 取用户模板
                // The connection is disposed right after the lookup.
                using (var db = new Database())
                {
                    var dbData = db.Set<PrintTemplate>()
                        .Where(q => "AlwaysSingle".Equals(q.Code, StringComparison.Ordinal)
                        && q.UserId == Global.Setting.User.UserId).ToList();
                    // Only the first matching row is used.
                    if (dbData.Count > 0) template = dbData[0].Template;
                }
                #endregion
            }

            #region 取默认模板
            if (string.IsNullOrEmpty(template))
            {
                // This resource must hold eight top-level blocks, in the order listed below.
                var resourceInfo = Application.GetResourceStream(new Uri(
                    "/MelveLor;component/Res/PrintTemplate/小票总单.json", UriKind.Relative));
                using (var stream = new StreamReader(resourceInfo.Stream, Encoding.UTF8))
                {
                    template = stream.ReadToEnd();
                }
            }
            #endregion

            #region 打印块定义
            int shopNameBlockIndex = 0;
            int titleBlockIndex = 1;
            int tableNoBlockIndex = 2;
            int extendInfoBlockIndex = 3;
            int goodsBlockIndex = 4;
            // This totals block combines count, original price, Coupon and PaidIn, unlike the
            // bill's separate payment block.
            int totalBlockIndex = 5;
            // The member block moves to index 6 because this layout has no separate payment block.
            int memberBlockIndex = 6;
            // Other block rows: 1 print time, 2 Phone, 3 Address, 4 Note.
            int otherBlockIndex = 7;
            #endregion

            var dic = new Dictionary<string, string>();
            var obj = JObject.Parse(template);

            #region 设置打印清单
            // Header blocks follow the bill's rules.
            if (string.IsNullOrEmpty(printerData.Title))
                obj["Blocks"][titleBlockIndex]["IsHide"] = true;
            else
                dic.Add("{Title}", printerData.Title);

            if (string.IsNullOrEmpty(printerData.ShopName))
                obj["Blocks"][shopNameBlockIndex]["IsHide"] = true;
            else
                dic.Add("{ShopName}", printerData.ShopName);

            // The table label comes from Global.Setting, as in the other builders.
            if (string.IsNullOrEmpty(printerData.TableNo))
                obj["Blocks"][tableNoBlockIndex]["IsHide"] = true;
            else
            {
                dic.Add("{LebelOfTableNo}", Global.Setting.IsDinner ? "桌号" : "牌号");
                dic.Add("{TableNo}", printerData.TableNo);
            }

            // 整个订单信息状态
            string orderNo = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;
            // The order-info rules match the bill and the guest slip.
            if ((string.IsNullOrEmpty(orderNo) && (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime()) && printerData.PersonNum <= 0 && string.IsNullOrEmpty(printerData.Cashier)))
                obj["Blocks"][extendInfoBlockIndex]["IsHide"] = true;
            else
            {
                // 小票流水号；条码号
                if (string.IsNullOrEmpty(orderNo))
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                    dic.Add("{OrderNo}", orderNo);

                if (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime())
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));

                // Cashier and head count share row 2, and each half hides by itself.
                if (printerData.PersonNum <= 0 && string.IsNullOrEmpty(printerData.Cashier))
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    if (string.IsNullOrEmpty(printerData.Cashier))
                        obj["Blocks"][extendInfoBlockIndex]["Blocks"][2]["Blocks"][0]["IsHide"] = true;
                    else
                        dic.Add("{Cashier}", printerData.Cashier);

                    if (printerData.PersonNum <= 0)
                        obj["Blocks"][extendInfoBlockIndex]["Blocks"][2]["Blocks"][1]["IsHide"] = true;
                    else
                        dic.Add("{PersonNum}", printerData.PersonNum.ToString("0"));
                }
            }

            // 商品信息
            if (printerData.GoodsList.Count == 0)
                obj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 子块
                var goodsList = obj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                // Only row 3 is a template; this layout has no per-item discount row.
                var goodsModel = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(obj, $"Blocks[{goodsBlockIndex}].Blocks[3]"));

                // 移除原套餐块
                goodsList.RemoveAt(3);

                // One row per item, in GoodsList order.
                foreach (var item in printerData.GoodsList)
                {
                    var d = new Dictionary<string, string>();
                    d.Add("{GoodsName}", item.Name);
                    // Counts keep up to three decimals for weighed goods: 1.25 prints as "1.25"
                    // and 2 as "2".
                    d.Add("{GoodsCount}", item.Count.ToString("0.###"));
                    // Prices use "0.##": 12.50 prints as "12.5" and 8 as "8".
                    d.Add("{GoodsUnitPrice}", item.UnitPrice.ToString("0.##"));
                    // Child items also get a total here, unlike on the bill.
                    d.Add("{GoodsTotalPrice}", item.TotalPrice.ToString("0.##"));

                    string model1 = RegexHelper.Replace(goodsModel, JsonEx.EscapeJson(d), TemplateKeyPattern);
                    goodsList.Add(JObject.Parse(model1));
                }
            }

            // 合计信息
            if (printerData.GoodsTatolCount <= 0 && printerData.OriginalPrice <= 0
                && printerData.Coupon <= 0 && printerData.PaidIn <= 0)
                obj["Blocks"][totalBlockIndex]["IsHide"] = true;
            else
            {
                // Unlike the bill, this block depends on GoodsTatolCount rather than the number of
                // list items. For example, one item with count 2 still shows row 1.
                if (printerData.GoodsTatolCount <= 0 && printerData.OriginalPrice <= 0)
                    obj["Blocks"][totalBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                {
                    // Both values print with "0.##", for example 2.5 as "2.5".
                    dic.Add("{GoodsTatolCount}", printerData.GoodsTatolCount.ToString("0.##"));
                    dic.Add("{OriginalPrice}", printerData.OriginalPrice.ToString("0.##"));
                }

                // Coupon and PaidIn share row 2.
                if (printerData.Coupon <= 0 && printerData.PaidIn <= 0)
                {
                    // Row 2 is hidden when neither value is positive.
                    obj["Blocks"][totalBlockIndex]["Blocks"][2]["IsHide"] = true;
                }
                else
                {
                    // A zero Coupon beside a positive PaidIn prints as "0".
                    dic.Add("{Coupon}", printerData.Coupon.ToString("0.##"));
                    dic.Add("{PaidIn}", printerData.PaidIn.ToString("0.##"));
                }
            }

            // 会员信息
            if ((string.IsNullOrEmpty(printerData.MemberName) || printerData.MemberName == "散客")
                    && (string.IsNullOrEmpty(printerData.MemberCardNo)
                    && printerData.AvailableAmount <= 0 && printerData.MemberConsumption <= 0
                    && printerData.Integral <= 0 && printerData.IntegralSum <= 0))
                obj["Blocks"][memberBlockIndex]["IsHide"] = true;
            else
            {
                // The member rows follow the same rules as on the bill, at block index 6.
                if (string.IsNullOrEmpty(printerData.MemberName) || printerData.MemberName == "散客")
                    obj["Blocks"][memberBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{MemberName}", printerData.MemberName);

                if (string.IsNullOrEmpty(printerData.MemberCardNo))
                    obj["Blocks"][memberBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    dic.Add("{MemberCardNo}", printerData.MemberCardNo);

                // The balance row shows when either AvailableAmount or MemberConsumption is
                // positive.
                if (printerData.AvailableAmount <= 0 && printerData.MemberConsumption <= 0)
                    obj["Blocks"][memberBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                {
                    dic.Add("{AvailableAmount}", printerData.AvailableAmount.ToString("0.##"));
                    dic.Add("{MemberConsumption}", printerData.MemberConsumption.ToString("0.##"));
                }

                // The points row shows when either Integral or IntegralSum is positive.
                if (printerData.Integral <= 0 && printerData.IntegralSum <= 0)
                    obj["Blocks"][memberBlockIndex]["Blocks"][4]["IsHide"] = true;
                else
                {
                    dic.Add("{Integral}", printerData.Integral.ToString("0.##"));
                    dic.Add("{IntegralSum}", printerData.IntegralSum.ToString("0.##"));
                }
            }

            // 其它信息
            if (string.IsNullOrEmpty(printerData.Phone) && string.IsNullOrEmpty(printerData.Address) && string.IsNullOrEmpty(printerData.Note))
                obj["Blocks"][otherBlockIndex]["IsHide"] = true;
            else
            {
                // The print time is taken at build time, not from the order. It is added only when
                // the block is shown. Row 1 is never hidden by this code.
                dic.Add("{PrintTime}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                
                // Rows 2 to 4 each hide by themselves when their text is empty.
                if (string.IsNullOrEmpty(printerData.Phone))
                    obj["Blocks"][otherBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    dic.Add("{Phone}", printerData.Phone);
                if (string.IsNullOrEmpty(printerData.Address))
                    obj["Blocks"][otherBlockIndex]["Blocks"][3]["IsHide"] = true;
                else
                    dic.Add("{Address}", printerData.Address);
                if (string.IsNullOrEmpty(printerData.Note))
                    obj["Blocks"][otherBlockIndex]["Blocks"][4]["IsHide"] = true;
                else
                    dic.Add("{Note}", printerData.Note);
            }
            #endregion

            // 整体替换
            string text = RegexHelper.Replace(JsonConvert.SerializeObject(obj,
                new JsonSerializerSettings()
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                }), JsonEx.EscapeJson(dic), TemplateKeyPattern);
            // When the other block is visible, the result holds the local time from DateTime.Now,
            // so two builds of the same data can differ.
            var t = JsonConvert.DeserializeObject<PageInfo>(text);
            return t;
        }

        #region 打包订单（外卖单）
        /// <summary>
        /// 转换为外卖订单打印模板
        /// </summary>
        /// <param name="printerData">打印数据</param>
        /// <returns>外卖单模板</returns>
        public static PageInfo ToTemplateOfTakeOutFk(PrinterTemplateData printerData, bool isDefault = false)
        {
            // Takeout layout. It reads stored code "TakeOutFk" and otherwise uses its own
            // resource.
            string template = null;

            if (!isDefault)
            {
                #region 取用户模板
                using (var db = new Database())
                {
                    // Rows are matched on code "TakeOutFk" and the current user.
                    var dbData = db.Set<PrintTemplate>()
                        .Where(q => "TakeOutFk".Equals(q.Code, StringComparison.Ordinal)
                        && q.UserId == Global.Setting.User.UserId).ToList();
                    if (dbData.Count > 0) template = dbData[0].Template;
                }
                #endregion
            }

            #region 取默认模板
            if (string.IsNullOrEmpty(template))
            {
                // The resource has eight top-level blocks, ordered as the indexes below.
                var resourceInfo = Application.GetResourceStream(new Uri(
                    "/MelveLor;component/Res/PrintTemplate/外卖单.json", UriKind.Relative));
                // This reader has no explicit encoding argument, unlike the other resource reads.
                using (var stream = new StreamReader(resourceInfo.Stream))
                {
                    // The whole file is read at once, as in the other builders.
                    template = stream.ReadToEnd();
                }
            }
            #endregion

            #region 打印块定义
            int shopNameBlockIndex = 0;
            int titleBlockIndex = 1;
            // The payment-method block takes the position that the table block has on the bill;
            // this builder never reads TableNo.
            int paymentMethodBlockIndex = 2;
            int extendInfoBlockIndex = 3;
            int goodsBlockIndex = 4;
            // Freight is one block filled by a single value; none of its sub-rows are touched.
            int freightBlockIndex = 5;
            // Totals rows: 1 holds GoodsTatolCount with OriginalPrice, 2 holds Coupon with PaidIn.
            int totalBlockIndex = 6;
            // The customer block comes last on this layout. Its rows sit three levels down, under
            // Blocks[1].Blocks[0].
            int noteBlockIndex = 7;
            #endregion

            var dic = new Dictionary<string, string>();
            var obj = JObject.Parse(template);

            #region 设置打印清单
            // Header blocks follow the same hide-or-fill rule as on the other slips.
            if (string.IsNullOrEmpty(printerData.Title))
                obj["Blocks"][titleBlockIndex]["IsHide"] = true;
            else
                dic.Add("{Title}", printerData.Title);

            if (string.IsNullOrEmpty(printerData.ShopName))
                obj["Blocks"][shopNameBlockIndex]["IsHide"] = true;
            else
                dic.Add("{ShopName}", printerData.ShopName);

            // PaymentMethod is a separate block here and is hidden when empty.
            if (string.IsNullOrEmpty(printerData.PaymentMethod))
                obj["Blocks"][paymentMethodBlockIndex]["IsHide"] = true;
            else
                dic.Add("{PaymentMethod}", printerData.PaymentMethod);

            // 整个订单信息状态
            string orderNo = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;
            // Takeout has no cashier or head count, so only the order number and time decide
            // whether this block is shown.
            if (string.IsNullOrEmpty(orderNo) && (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime()))
                obj["Blocks"][extendInfoBlockIndex]["IsHide"] = true;
            else
            {
                // 小票流水号；条码号
                if (string.IsNullOrEmpty(orderNo))
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                    dic.Add("{OrderNo}", orderNo);

                // The time row uses the same format, with two spaces, as the other slips.
                if (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime())
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));
            }

            // 商品信息
            if (printerData.GoodsList.Count == 0)
                obj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 子块
                var goodsList = obj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                // Row 3 of the goods block is the template.
                var goodsModel = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(obj, $"Blocks[{goodsBlockIndex}].Blocks[3]"));

                // 移除原套餐块
                goodsList.RemoveAt(3);

                // One row per item, in list order.
                foreach (var item in printerData.GoodsList)
                {
                    var d = new Dictionary<string, string>();
                    d.Add("{GoodsName}", item.Name);
                    // The count keeps up to three decimals, for example 0.5 as "0.5".
                    d.Add("{GoodsCount}", item.Count.ToString("0.###"));
                    d.Add("{GoodsUnitPrice}", item.UnitPrice.ToString("0.##"));
                    // Every item gets a total, children included.
                    d.Add("{GoodsTotalPrice}", item.TotalPrice.ToString("0.##"));

                    string model1 = RegexHelper.Replace(goodsModel, JsonEx.EscapeJson(d), TemplateKeyPattern);
                    goodsList.Add(JObject.Parse(model1));
                }
            }

            // 配送费
            if (printerData.Freight <= 0)
                obj["Blocks"][freightBlockIndex]["IsHide"] = true;
            else
                dic.Add("{Freight}", printerData.Freight.ToString("0.##"));

            // 合计信息
            if (printerData.GoodsTatolCount <= 0 && printerData.OriginalPrice <= 0
                && printerData.Coupon <= 0 && printerData.PaidIn <= 0)
                obj["Blocks"][totalBlockIndex]["IsHide"] = true;
            else
            {
                // Same totals rule as AlwaysSingle: GoodsTatolCount, not the number of list items,
                // decides row 1.
                if (printerData.GoodsTatolCount <= 0 && printerData.OriginalPrice <= 0)
                    obj["Blocks"][totalBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                {
                    // Example: GoodsTatolCount 4 and OriginalPrice 66.8 print as "4" and "66.8".
                    dic.Add("{GoodsTatolCount}", printerData.GoodsTatolCount.ToString("0.##"));
                    dic.Add("{OriginalPrice}", printerData.OriginalPrice.ToString("0.##"));
                }

                // Coupon and PaidIn share row 2, which is hidden only when neither is positive.
                if (printerData.Coupon <= 0 && printerData.PaidIn <= 0)
                    obj["Blocks"][totalBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    dic.Add("{Coupon}", printerData.Coupon.ToString("0.##"));
                    dic.Add("{PaidIn}", printerData.PaidIn.ToString("0.##"));
                }
            }

            // 配送信息
            if (string.IsNullOrEmpty(printerData.MemberName)
                && string.IsNullOrEmpty(printerData.PhoneOfMember)
                && string.IsNullOrEmpty(printerData.AddressOfMember)
                && string.IsNullOrEmpty(printerData.Note))
                obj["Blocks"][noteBlockIndex]["IsHide"] = true;
            else
            {
                // The address is row 0 of the innermost list; name and phone share row 1, and the
                // note is row 2.
                if (string.IsNullOrEmpty(printerData.AddressOfMember))
                    obj["Blocks"][noteBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["IsHide"] = true;
                else
                    dic.Add("{AddressOfMember}", printerData.AddressOfMember);

                // Name and phone share one row, hidden only when both are empty. If one is empty,
                // its value is still added, as null or empty.
                if (string.IsNullOrEmpty(printerData.PhoneOfMember)
                    && string.IsNullOrEmpty(printerData.MemberName))
                    obj["Blocks"][noteBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][1]["IsHide"] = true;
                else
                {
                    dic.Add("{PhoneOfMember}", printerData.PhoneOfMember);
                    dic.Add("{MemberName}", printerData.MemberName);
                }

                // The note row is the last one here and hides by itself.
                if (string.IsNullOrEmpty(printerData.Note))
                    obj["Blocks"][noteBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][2]["IsHide"] = true;
                else
                    dic.Add("{Note}", printerData.Note);
            }
            #endregion

            // 整体替换
            string text = RegexHelper.Replace(JsonConvert.SerializeObject(obj,
                new JsonSerializerSettings()
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                }), JsonEx.EscapeJson(dic), TemplateKeyPattern);
            // printerData is only read; the PageInfo is the only output.
            var t = JsonConvert.DeserializeObject<PageInfo>(text);
            return t;
        }


        /// <summary>
        /// 转换为配送订单打印模板
        /// </summary>
        /// <param name="printerData">打印数据</param>
        /// <returns>配送单模板</returns>
        public static PageInfo ToTemplateOfDistributionFk(PrinterTemplateData printerData, bool isDefault = false)
        {
            // Delivery layout. It reads stored code "DistributionFk" and otherwise uses its own
            // resource.
            string template = null;

            if (!isDefault)
            {
                #region 取用户模板
                using (var db = new Database())
                {
                    // Rows are matched on code "DistributionFk" and the current user.
                    var dbData = db.Set<PrintTemplate>()
                        .Where(q => "DistributionFk".Equals(q.Code, StringComparison.Ordinal)
                        && q.UserId == Global.Setting.User.UserId).ToList();
                    if (dbData.Count > 0) template = dbData[0].Template;
                }
                #endregion
            }

            #region 取默认模板
            if (string.IsNullOrEmpty(template))
            {
                // The default delivery layout fixes the index order given below.
                var resourceInfo = Application.GetResourceStream(new Uri(
                    "/MelveLor;component/Res/PrintTemplate/配送单.json", UriKind.Relative));
                // The resource is read as UTF-8.
                using (var stream = new StreamReader(resourceInfo.Stream, Encoding.UTF8))
                {
                    template = stream.ReadToEnd();
                }
            }
            #endregion

            #region 打印块定义
            int shopNameBlockIndex = 0;
            int titleBlockIndex = 1;
            // The payment-method block is at 2, as on takeout.
            int paymentMethodBlockIndex = 2;
            // The positions here are not in reading order: the note block is index 3 and the order
            // info follows at 4. This matches the default delivery layout.
            int extendInfoBlockIndex = 4;
            // Goods are at 5 because the customer block occupies 3.
            int goodsBlockIndex = 5;
            int freightBlockIndex = 6;
            // The totals block follows freight, as on takeout.
            int totalBlockIndex = 7;
            int noteBlockIndex = 3;
            #endregion

            var dic = new Dictionary<string, string>();
            var obj = JObject.Parse(template);

            #region 设置打印清单
            // Header blocks follow the same hide-or-fill rule as on the other slips.
            if (string.IsNullOrEmpty(printerData.Title))
                obj["Blocks"][titleBlockIndex]["IsHide"] = true;
            else
                dic.Add("{Title}", printerData.Title);

            if (string.IsNullOrEmpty(printerData.ShopName))
                obj["Blocks"][shopNameBlockIndex]["IsHide"] = true;
            else
                dic.Add("{ShopName}", printerData.ShopName);

            // PaymentMethod is a separate block, hidden when empty.
            if (string.IsNullOrEmpty(printerData.PaymentMethod))
                obj["Blocks"][paymentMethodBlockIndex]["IsHide"] = true;
            else
                dic.Add("{PaymentMethod}", printerData.PaymentMethod);

            // 整个订单信息状态
            string orderNo = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;
            // Only the order number and time decide this block, as on takeout.
            if (string.IsNullOrEmpty(orderNo) && (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime()))
                obj["Blocks"][extendInfoBlockIndex]["IsHide"] = true;
            else
            {
                // 小票流水号；条码号
                if (string.IsNullOrEmpty(orderNo))
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                    dic.Add("{OrderNo}", orderNo);

                // The time row is row 1, with the same two-space format.
                if (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime())
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));
            }

            // 商品信息
            if (printerData.GoodsList.Count == 0)
                obj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 子块
                var goodsList = obj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                // Row 3 of the goods block is the template.
                var goodsModel = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(obj, $"Blocks[{goodsBlockIndex}].Blocks[3]"));

                // 移除原套餐块
                goodsList.RemoveAt(3);

                // One row per item, in list order.
                foreach (var item in printerData.GoodsList)
                {
                    var d = new Dictionary<string, string>();
                    d.Add("{GoodsName}", item.Name);
                    // The count keeps up to three decimals; 2 prints as "2".
                    d.Add("{GoodsCount}", item.Count.ToString("0.###"));
                    d.Add("{GoodsUnitPrice}", item.UnitPrice.ToString("0.##"));
                    d.Add("{GoodsTotalPrice}", item.TotalPrice.ToString("0.##"));

                    string model1 = RegexHelper.Replace(goodsModel, JsonEx.EscapeJson(d), TemplateKeyPattern);
                    goodsList.Add(JObject.Parse(model1));
                }
            }

            // 配送费
            if (printerData.Freight <= 0)
                obj["Blocks"][freightBlockIndex]["IsHide"] = true;
            else
                dic.Add("{Freight}", printerData.Freight.ToString("0.##"));

            // 合计信息
            if (printerData.GoodsTatolCount <= 0 && printerData.OriginalPrice <= 0
                && printerData.Coupon <= 0 && printerData.PaidIn <= 0)
                obj["Blocks"][totalBlockIndex]["IsHide"] = true;
            else
            {
                // The totals rules match takeout: GoodsTatolCount and OriginalPrice decide row 1.
                if (printerData.GoodsTatolCount <= 0 && printerData.OriginalPrice <= 0)
                    obj["Blocks"][totalBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                {
                    // Example: GoodsTatolCount 2 and OriginalPrice 30 print as "2" and "30".
                    dic.Add("{GoodsTatolCount}", printerData.GoodsTatolCount.ToString("0.##"));
                    dic.Add("{OriginalPrice}", printerData.OriginalPrice.ToString("0.##"));
                }

                // Coupon and PaidIn share row 2.
                if (printerData.Coupon <= 0 && printerData.PaidIn <= 0)
                    obj["Blocks"][totalBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                {
                    dic.Add("{Coupon}", printerData.Coupon.ToString("0.##"));
                    dic.Add("{PaidIn}", printerData.PaidIn.ToString("0.##"));
                }
            }

            // 配送信息
            if (string.IsNullOrEmpty(printerData.MemberName)
                && string.IsNullOrEmpty(printerData.PhoneOfMember)
                && string.IsNullOrEmpty(printerData.AddressOfMember)
                && string.IsNullOrEmpty(printerData.Note))
                obj["Blocks"][noteBlockIndex]["IsHide"] = true;
            else
            {
                // Here name, phone, address and note each have their own row under
                // Blocks[0].Blocks[0], unlike takeout, where name and phone share a row.
                if (string.IsNullOrEmpty(printerData.MemberName))
                    obj["Blocks"][noteBlockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["IsHide"] = true;
                else
                    dic.Add("{MemberName}", printerData.MemberName);

                // Phone is row 1, under Blocks[0].Blocks[0] rather than takeout's
                // Blocks[1].Blocks[0].
                if (string.IsNullOrEmpty(printerData.PhoneOfMember))
                    obj["Blocks"][noteBlockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{PhoneOfMember}", printerData.PhoneOfMember);

                // Address is row 2 of the same list.
                if (string.IsNullOrEmpty(printerData.AddressOfMember))
                    obj["Blocks"][noteBlockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][2]["IsHide"] = true;
                else
                    dic.Add("{AddressOfMember}", printerData.AddressOfMember);

                // Note is row 3 and hides by itself.
                if (string.IsNullOrEmpty(printerData.Note))
                    obj["Blocks"][noteBlockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][3]["IsHide"] = true;
                else
                    dic.Add("{Note}", printerData.Note);
            }
            #endregion

            // 整体替换
            string text = RegexHelper.Replace(JsonConvert.SerializeObject(obj,
                new JsonSerializerSettings()
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                }), JsonEx.EscapeJson(dic), TemplateKeyPattern);
            // printerData is only read; the PageInfo is the only output.
            var t = JsonConvert.DeserializeObject<PageInfo>(text);
            return t;
        }
        #endregion

        #region 厨打单
        /// <summary>
        /// 转换为厨打单打印模板
        /// </summary>
        /// <param name="printerData">打印数据</param>
        /// <param name="isDefault">是否使用默认模板</param>
        /// <returns>厨打单模板</returns>
        private static PageInfo ToTemplateOfAddFood(PrinterTemplateData printerData, bool isDefault)
        {
            // Kitchen layout. It reads stored code "AddFood" for every kitchen variant routed
            // here.
            string template = null;

            if (!isDefault)
            {
                #region 取用户模板
                using (var db = new Database())
                {
                    // Rows are matched on code "AddFood" and the current user.
                    var dbData = db.Set<PrintTemplate>()
                        .Where(q => "AddFood".Equals(q.Code, StringComparison.Ordinal)
                        && q.UserId == Global.Setting.User.UserId).ToList();
                    // The first matching row wins.
                    if (dbData.Count > 0) template = dbData[0].Template;
                }
                #endregion
            }

            #region 取默认模板
            if (string.IsNullOrEmpty(template))
            {
                // The built-in kitchen resource has four top-level blocks.
                var resourceInfo = Application.GetResourceStream(new Uri(
                    "/MelveLor;component/Res/PrintTemplate/厨打单.json", UriKind.Relative));
                using (var stream = new StreamReader(resourceInfo.Stream, Encoding.UTF8))
                {
                    // The whole layout is read into one string for parsing.
                    template = stream.ReadToEnd();
                }
            }
            #endregion

            #region 打印块定义
            // Title is block 0 because the kitchen layout has no shop-name block.
            int titleBlockIndex = 0;
            // Order-info rows: 0 table, 1 order number, 2 time. There is no cashier or head-count
            // row.
            int extendInfoBlockIndex = 1;
            // The goods block keeps headers at rows 0 to 2 and the template at row 3.
            int goodsBlockIndex = 2;
            // Note block rows: 1 NumberOfDishes, 2 Note. Row 0 is left alone.
            int noteBlockIndex = 3;
            #endregion

            var dic = new Dictionary<string, string>();
            var obj = JObject.Parse(template);

            #region 设置打印清单
            // An empty Title hides block 0 and leaves the slip without a heading.
            if (string.IsNullOrEmpty(printerData.Title))
                obj["Blocks"][titleBlockIndex]["IsHide"] = true;
            else
                dic.Add("{Title}", printerData.Title);

            // 整个订单信息状态
            string orderNo = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;
            // The table number is part of the order-info block here, not a separate block. The
            // block is hidden only if the table, order number and time are all missing.
            if (string.IsNullOrEmpty(printerData.TableNo) && string.IsNullOrEmpty(orderNo) && (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime()))
                obj["Blocks"][extendInfoBlockIndex]["IsHide"] = true;
            else
            {
                // 小票流水号；条码号
                if (string.IsNullOrEmpty(printerData.TableNo))
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][0]["IsHide"] = true;
                else
                {
                    // The label follows Global.Setting, as on the bill.
                    dic.Add("{LebelOfTableNo}", Global.Setting.IsDinner ? "桌号" : "牌号");
                    dic.Add("{TableNo}", printerData.TableNo);
                }

                // The order number is row 1 here, one below its position on the other slips.
                if (string.IsNullOrEmpty(orderNo))
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{OrderNo}", orderNo);

                // Time is row 2 here.
                if (!printerData.OrderTime.HasValue || printerData.OrderTime.Value == new DateTime())
                    obj["Blocks"][extendInfoBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    dic.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd  HH:mm:ss"));
            }

            // 商品信息
            if (printerData.GoodsList.Count == 0)
                obj["Blocks"][goodsBlockIndex]["IsHide"] = true;
            else
            {
                // 子块
                var goodsList = obj["Blocks"][goodsBlockIndex]["Blocks"] as JArray;
                // Row 3 is captured as a string before removal.
                var goodsModel = JsonConvert.SerializeObject(JsonEx.GetValue<JObject>(obj, $"Blocks[{goodsBlockIndex}].Blocks[3]"));

                // 移除原套餐块
                goodsList.RemoveAt(3);

                // One row per item, in GoodsList order.
                foreach (var item in printerData.GoodsList)
                {
                    var d = new Dictionary<string, string>();
                    d.Add("{GoodsName}", item.Name);
                    // Kitchen rows carry only the name and count, with no price placeholders.
                    d.Add("{GoodsCount}", item.Count.ToString("0.###"));

                    string model1 = RegexHelper.Replace(goodsModel, JsonEx.EscapeJson(d), TemplateKeyPattern);
                    // Rows are appended after any rows that followed index 3.
                    goodsList.Add(JObject.Parse(model1));
                }
            }

            // 备注信息
            if (string.IsNullOrEmpty(printerData.NumberOfDishes) && string.IsNullOrEmpty(printerData.Note))
                obj["Blocks"][noteBlockIndex]["IsHide"] = true;
            else
            {
                // NumberOfDishes is a string; an empty or null value hides row 1.
                if (string.IsNullOrEmpty(printerData.NumberOfDishes))
                    obj["Blocks"][noteBlockIndex]["Blocks"][1]["IsHide"] = true;
                else
                    dic.Add("{NumberOfDishes}", printerData.NumberOfDishes);

                // An empty Note hides row 2; the block stays visible if NumberOfDishes is set.
                if (string.IsNullOrEmpty(printerData.Note))
                    obj["Blocks"][noteBlockIndex]["Blocks"][2]["IsHide"] = true;
                else
                    dic.Add("{Note}", printerData.Note);
            }
            #endregion

            // 整体替换
            string text = RegexHelper.Replace(JsonConvert.SerializeObject(obj,
                new JsonSerializerSettings()
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                }), JsonEx.EscapeJson(dic), TemplateKeyPattern);
            // The kitchen builder reads no money fields of printerData, so the page carries only
            // names, counts and order details.
            PageInfo t = JsonConvert.DeserializeObject<PageInfo>(text);
            return t;
        }
        #endregion
    }
}
