/*
 * Turns an order record and the shop user's contact details into two print models: one receipt
 * model holding every line of the order, and a list of labels, each paired with how many copies to
 * print. Both methods walk the order's product list, and set-meal parts come from JSON text on
 * each product. The receipt method fills the product list from its JSON text when it is missing
 * and writes rebuilt taste lists back onto the products, so it changes the order it is given. The
 * label method neither parses that JSON nor rebuilds tastes; it uses whatever the order already
 * holds, including what an earlier receipt call left there. A product with status 2 stays on the
 * receipt with a marker and no price, but gets no label.
 */
using Model;
using Model.Product;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selvania.Model;
using Selvania.Model.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selvania.Common
{
    /// <summary>
    /// 点餐记录-超市 扩展类
    /// </summary>
    public static class without_list_ex
    {
        /// <summary>
        /// 用于小票打印的数据
        /// </summary>
        public static PrinterTemplateData ToPrinterTemplateData(this without_list without_List, sv_userinfo user)
        {
            // A null order gives null, not an empty model, so callers must check the result; user
            // is read below without a check.
            if (without_List == null) return null;
            // Coupon is the gap between the receivable and actual amounts. When both amounts are
            // zero, all three header totals are replaced at the end by totals computed from the
            // lines.
            PrinterTemplateData result = new PrinterTemplateData()
            {
                OrderNo = without_List.wt_nober,
                OrderTime = without_List.wt_datetime,
                SettleTime = without_List.wt_datetime,
                DeliveryMethod = "商家配送",
                ShopName = without_List.ThisShopName,
                MemberName = without_List.sv_receipt_name,
                PhoneOfMember = without_List.sv_receipt_phone,
                AddressOfMember = without_List.sv_receipt_address,
                Phone = user.sv_us_phone,
                Address = user.address,
                Note = without_List.sv_remark,
                PersonNum = without_List.sv_person_num,
                OriginalPrice = without_List.sv_order_receivable,
                PaidIn = without_List.sv_order_actual_money,
                Coupon = without_List.sv_order_receivable - without_List.sv_order_actual_money,
                TableNo = without_List.sv_catering_grade,
                Cashier = without_List.wt_operator
            };
            // Only these three payment types get a label; any other value leaves PaymentMethod
            // unset.
            switch (without_List.sv_payment_type)
            {
                case EnumWithOrderPaymentType.WXPAY:
                    result.PaymentMethod = "微信支付";
                    break;
                case EnumWithOrderPaymentType.STOREDCARD:
                    result.PaymentMethod = "储值卡支付";
                    break;
                case EnumWithOrderPaymentType.OTHERS:
                    result.PaymentMethod = "其它方式支付";
                    break;
            }
            // As with the payment type, a status outside these three leaves PaymentStatus unset.
            switch (without_List.sv_shop_payment_status)
            {
                case EnumShopPaymentStatus.NoPaid:
                    result.PaymentStatus = "待付款";
                    break;
                case EnumShopPaymentStatus.Payed:
                    result.PaymentStatus = "已付款";
                    break;
                case EnumShopPaymentStatus.Cancel:
                    result.PaymentStatus = "已取消";
                    break;
            }
            // The parsed list is stored back on the order, so later calls on the same object see
            // it without parsing again. A null or empty JSON string leaves prlist null.
            if (without_List.prlist == null && !string.IsNullOrEmpty(without_List.order_product_json_str))
                without_List.prlist = JsonConvert.DeserializeObject<List<order_product>>(without_List.order_product_json_str);
            // With no products the receipt carries only the header fields, with no goods list,
            // dish count or computed totals.
            if (without_List.prlist == null) return result;
            List<GoodsInfo> goodsInfos = new List<GoodsInfo>();
            decimal allOrder_price = 0;
            decimal allTotal = 0;
            int goods_count = 0;
            //解析商品部分
            foreach (var item in without_List.prlist)
            {
                //整份计价
                GoodsInfo gi = new GoodsInfo()
                {
                    UnitPrice = item.product_unitprice,
                    PricingMethod = item.sv_pricing_method,
                    Count = item.product_num.ToObject<decimal>()
                };
                // Keeps a reference to the dish line, because gi is reused below for part and
                // taste lines and the dish's unit price is adjusted after them.
                GoodsInfo returnGoodInfo = gi;
                int returnGoodCount = 0;
                // returnGoodCount is the number the per-copy extras are multiplied by. A product
                // priced by ALLfavors counts as one copy; otherwise the count is cast to int,
                // which truncates, so 2.5 becomes 2.
                if (item.sv_pricing_method == EnumPricingMethod.ALLfavors)
                {
                    returnGoodCount = 1;
                }
                else
                {
                    returnGoodCount = (int)gi.Count;
                }
                // Lines with product_id zero or less still print but are left out of the total
                // dish count.
                if (item.product_id > 0)
                    goods_count += returnGoodCount;
                // Set meals (type 2) get a prefix, and the gift, status-2 and sv_is_rouse markers
                // are appended in that order, so a gift with status 2 reads "name[赠][退]".
                StringBuilder name = new StringBuilder(item.product_name);
                if (item.sv_product_type == 2)
                    name.Insert(0, "[套]");
                if (item.sv_product_is_give)
                    name.Append("[赠]");
                if (item.order_stutia == 2)
                    name.Append("[退]");
                if (item.sv_is_rouse==1)
                    name.Append("[等叫]");    
                gi.Name = name.ToString();
                // Gift and status-2 lines keep no total and add nothing to the line sums. For the
                // other lines, a price of 10 with count 2 adds 20 to the original-price sum, and a
                // product_total of 18 adds 18 to the paid sum.
                if (!item.sv_product_is_give && !(item.order_stutia == 2))
                {
                    gi.TotalPrice = item.product_total;
                    allTotal += item.product_total;
                    allOrder_price += (item.product_price * gi.Count);

                }
                goodsInfos.Add(gi);
                //解析套餐部分
                decimal combination_total = 0;
                // Each part and each of its tastes prints as its own line, and their prices feed
                // combination_total. If deserialization yields null, the pattern test fails and
                // nothing is added.
                if (item.combination_new != null && !string.IsNullOrEmpty(item.combination_new.ToString()))
                {

                    if (JsonConvert.DeserializeObject<List<sv_combination_barcode>>(item.combination_new.ToString()) is IEnumerable<dynamic> barcode_list)
                    {
                        foreach (var t in barcode_list)
                        {
                            gi = new GoodsInfo
                            {
                                Name = "--" + t.sv_p_name,
                                UnitPrice = t.add_price
                            };
                            goodsInfos.Add(gi);
                            combination_total += gi.UnitPrice;
                            if (t.listTaste != null)
                            {
                                foreach (var item1 in t.listTaste)
                                {
                                    gi = new GoodsInfo
                                    {
                                        Name = $"[{item1.Name}]",
                                        UnitPrice = item1.Price
                                    };
                                    goodsInfos.Add(gi);
                                    combination_total += gi.UnitPrice;
                                }
                            }
                        }
                    }
                }
                // An empty taste list is rebuilt from the taste JSON (name and price) and the
                // charging JSON (type 2, name only, with no price set), then written back onto the
                // product.
                if (item.ProductTasteList == null || item.ProductTasteList.Count == 0)
                {
                    item.ProductTasteList = new List<OrderProductTasteModel>();
                    if (item.ProductTasteJson is JArray arr1)
                    {
                        foreach (var jt in arr1)
                        {
                            item.ProductTasteList.Add(new OrderProductTasteModel()
                            {
                                sv_taste_data_name = jt.GetValue<string>("sv_taste_name"),
                                sv_taste_price = jt.GetValue<double>("sv_taste_price"),
                            });
                        }
                    }
                    if (item.CateringChargingJson is JArray arr2)
                    {
                        foreach (var jt in arr2)
                        {
                            item.ProductTasteList.Add(new OrderProductTasteModel()
                            {
                                sv_taste_data_type = 2,
                                sv_taste_data_name = jt.GetValue<string>("sv_charging_name"),
                            });
                        }
                    }
                }
                // Type-3 tastes print under a fixed label instead of their name, and every taste
                // price adds to the per-copy extras.
                foreach (var tasteModel in item.ProductTasteList)
                {
                    gi = new GoodsInfo()
                    {
                        UnitPrice = tasteModel.sv_taste_price.ToObject<decimal>()
                    };
                    if (tasteModel.sv_taste_data_type == 3)
                    {
                        gi.Name = "[打包]";
                    }
                    else
                    {
                        gi.Name = "[" + tasteModel.sv_taste_data_name + "]";
                    }
                    goodsInfos.Add(gi);
                    combination_total += gi.UnitPrice;
                }
                // The dish's own unit price is reduced by the set-meal parts and tastes of one
                // copy, so the printed lines add back up to the dish. For example, unit price 30
                // with 4 of taste and 2 copies: the dish line shows 30 - 4 = 26, and the tastes
                // add 8 to the order price.
                returnGoodInfo.UnitPrice -= combination_total;
                // After the per-copy subtraction from the dish line, the extras are scaled by the
                // copy count before being added to the original-price sum; the paid sum is left as
                // it is.
                combination_total *= returnGoodCount;
                allOrder_price += combination_total;
            }
            result.GoodsList = goodsInfos;
            result.GoodsTatolCount = goods_count;
            result.NumberOfDishes = $"合计：{goods_count.ToString()}份";
            // The computed totals are used only when both header amounts are zero. For example, an
            // original sum of 20 and a paid sum of 18 give a coupon of 2.
            if (result.OriginalPrice == 0 && result.PaidIn == 0)
            {
                result.OriginalPrice = allOrder_price;
                result.PaidIn = allTotal;
                result.Coupon = allOrder_price - allTotal;
            }
            return result;
        }
        /// <summary>
        /// 用于标签打印的数据
        /// </summary>
        public static List<KeyValuePair<LabelTemplateData, int>> ToLabelTemplateData(this without_list without_List, sv_userinfo user)
        {
            // Each pair is a label and the number of copies to print. A missing order or an empty
            // product list gives an empty list, and the product JSON text is not parsed here.
            List<KeyValuePair<LabelTemplateData, int>> result = new List<KeyValuePair<LabelTemplateData, int>>();
            if (without_List == null || without_List.prlist == null || without_List.prlist.Count == 0) return result;
            // j numbers the dishes that produce labels. It is the "j+1" shown on each label and,
            // at the end, the total that replaces the "a" placeholder.
            int j = 0;
            foreach (var item in without_List.prlist)
            {
                // Status-2 products get no label and take no number.
                if (item.order_stutia == 2) continue;
                LabelTemplateData data;
                // Set meals print one label per part. A set meal with an empty combination_new or
                // no parts is skipped and takes no number.
                if (item.sv_product_type == 2)
                {
                    string str = item.combination_new + string.Empty;
                    if (!string.IsNullOrEmpty(str))
                    {
                        List<sv_combination_barcode> barcode_list = JsonConvert.DeserializeObject<List<sv_combination_barcode>>(str);
                        if (barcode_list.Count == 0) continue;
                        // All parts of one set meal share the dish number j+1 and add their own
                        // index out of the part count. For the first of three dishes with two
                        // parts, this gives "1/a-(套)1/2" and "1/a-(套)2/2".
                        for (int barcode_index = 0; barcode_index < barcode_list.Count; barcode_index++)
                        {
                            sv_combination_barcode item1 = barcode_list[barcode_index];
                            data = new LabelTemplateData
                            {
                                ShopName = without_List.ThisShopName,
                                OrderNo = without_List.wt_nober,
                                Title = $"套-{item1.sv_p_name}",
                                OrderTime = without_List.wt_datetime,
                                Phone = user.sv_us_phone,
                                Address = user.address,
                                TableNo = without_List.sv_catering_grade,
                                NumberOfDishes = $"{(j + 1).ToString()}/a-(套){(barcode_index + 1).ToString()}/{barcode_list.Count.ToString()}"//Des"第j+1份/总份数a-(套)第t份/?份"
                            };
                            if (item.sv_product_is_give)
                                data.Title = "赠-" + data.Title;
                            if (item1.listTaste != null)
                            {
                                foreach (CashierTasteInfoModel taste in item1.listTaste)
                                {
                                    if (string.IsNullOrEmpty(taste.Name))
                                        continue;
                                    data.Taste.Add(taste.Name);
                                }
                            }
                            // Each part label is printed product_num times, and the cast drops any
                            // fraction. Unlike plain products, the pricing method is not checked
                            // here.
                            result.Add(new KeyValuePair<LabelTemplateData, int>(data, (int)item.product_num));
                        }
                        // j advances once per set meal, after all of its parts.
                        j++;
                    }
                }
                else
                {
                    data = new LabelTemplateData
                    {
                        ShopName = without_List.ThisShopName,
                        OrderNo = without_List.wt_nober,
                        Title = item.product_name,
                        OrderTime = without_List.wt_datetime,
                        UnitPrice = item.product_unitprice,
                        UnitPriceOfMember = item.sv_p_memberprice,
                        Phone = user.sv_us_phone,
                        Address = user.address,
                        TableNo = without_List.sv_catering_grade,
                        Barcode = item.sv_p_barcode,
                        NumberOfDishes = $"{(j + 1).ToString()}/a"//Des"第j+1份/总份数a"
                    };
                    // Gift labels show no total price; other labels show the product total plus
                    // sv_taste_total_money.
                    if (item.sv_product_is_give)
                        data.Title = "赠-" + data.Title;
                    else
                        data.TotalPrice = item.product_total + item.sv_taste_total_money;
                    // Reads ProductTasteList as it stands, without rebuilding it from JSON as the
                    // receipt method does.
                    foreach (var taste in item.ProductTasteList)
                    {
                        if (string.IsNullOrEmpty(taste.sv_taste_data_name))
                            continue;
                        data.Taste.Add(taste.sv_taste_data_name);
                    }
                    // The copy count follows the receipt's rule: one for ALLfavors pricing,
                    // otherwise product_num truncated to int.
                    int count = 1;
                    if (item.sv_pricing_method != EnumPricingMethod.ALLfavors)
                    {
                        count = (int)item.product_num;
                    }
                    result.Add(new KeyValuePair<LabelTemplateData, int>(data, count));
                    j++;
                }
            }
            // Fills in the total now that j is known, so with three numbered dishes "2/a" becomes
            // "2/3". Replace swaps every "a", and each pattern built above holds exactly one.
            foreach (var item in result)
            {
                item.Key.NumberOfDishes = item.Key.NumberOfDishes.Replace("a", j.ToString());
            }
            return result;
        }
    }
}
