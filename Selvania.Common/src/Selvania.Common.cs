/*
 * These extension methods turn a restaurant order (order_list and its prlist items) into three
 * other shapes: a receipt template model, a list of label templates each paired with a print
 * count, and a without_list package. Each method reads the order on its own, and none needs
 * another to run first. Set-meal components and extra charges are stored as JSON strings on each
 * item and parsed with Newtonsoft.Json. ToWithoutList writes back into the order's own item
 * objects, so the order itself changes after it is called.
 */
using Selvania.Model;
using Model.Product;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace Selvania.Common
{
    public static class order_list_ex
    {
        /// <summary>
        /// 订单信息转小票模板模型
        /// </summary>
        /// <param name="order">订单基本信息</param>
        /// <param name="user">门店信息</param>
        /// <param name="member">会员卡信息</param>
        public static PrinterTemplateData ToPrinterTemplateData(this Model.order_list order, sv_userinfo user, MemberRegisterModel member = null)
        {
            // A null order gives null, but user is read with no null check, so callers must always
            // pass one.
            if (order == null) return null;
            // MemberName falls back to "散客" when the order has no member name. PaidIn takes
            // order_receivable, which is later used to work out Coupon.
            PrinterTemplateData data = new PrinterTemplateData
                {
                    OrderNo = order.order_running_id,
                    SerialNo = order.everyday_serialnumber,
                    MemberName = string.IsNullOrEmpty(order.sv_mr_name) ? "散客" : order.sv_mr_name,
                    Change = order.sv_give_change,
                    SettleTime = order.order_datetime,
                    OrderTime = order.sv_creation_date,
                    ShopName = order.consumeusername,
                    Cashier = order.order_operator,
                    PersonNum = order.sv_person_num,
                    PaidIn = order.order_receivable,
                    Note = order.sv_remarks,
                    Phone = user.sv_us_phone,
                    Address = user.address,
                    PhoneOfMember = order.recipient_phone,
                    AddressOfMember = order.recipient_address,
                    TableNo = order.sv_catering_grade
                };
            // 会员卡优惠信息
            if (!string.IsNullOrEmpty(order.user_cardno) && order.user_cardno != "0")
            {
                // Card details are filled only when user_cardno is non-empty and not "0". Balance
                // fields also need a member model.
                data.Integral = order.order_integral;
                if (member != null)
                {
                    data.MemberCardNo = member.sv_mr_cardno;
                    // The running points total includes the points earned by this order.
                    data.IntegralSum = member.sv_mw_sumpoint + order.order_integral;
                    decimal available = member.sv_mw_availableamount;
                    decimal comsume = default(decimal);
                    // Only one payment leg is taken from the balance: if both legs are "储值卡", only
                    // order_money counts. Example: available 100 and order_money 30 paid by "储值卡"
                    // give AvailableAmount 70 and MemberConsumption 30.
                    if (order.order_money > 0 && order.order_payment == "储值卡")
                    {
                        available -= order.order_money;
                        comsume += order.order_money;
                    }
                    else if (order.order_money2 > 0 && order.order_payment2 == "储值卡")
                    {
                        available -= order.order_money2;
                        comsume += order.order_money2;
                    }
                    data.AvailableAmount = available;
                    data.MemberConsumption = comsume;
                }
            }
            // 折扣信息
            List<string> discount = new List<string>();
            // 会员折扣
            if (order.sv_member_discount > 0 && order.sv_member_discount < 1)
            {
                // A rate of 0.85 becomes 8.5 and prints as "8.5折(会员)". Only rates strictly between
                // 0 and 1 are shown.
                discount.Add((order.sv_member_discount * 10).ToString("0.#") + "折(会员)");
            }
            // 整单折扣
            if (order.order_discount > 0 && order.order_discount < 1) discount.Add((order.order_discount * 10).ToString("0.##") + "折");
            // DiscountType stays unset when neither discount applies, and both are joined with
            // "+".
            if (discount.Count > 0) data.DiscountType = string.Join("+", discount);
            // 支付方式
            List<string> payments = new List<string>();
            if (order.order_money > 0)
            {
                var position = order.order_payment;
                // The first method shows its amount only when a second leg exists. Example: 50 and
                // 20 give "A(50)+B(20)", while 50 alone gives just "A".
                if (order.order_money2 > 0) position += string.Format("({0})", order.order_money.ToString("0.##"));
                payments.Add(position);
            }
            if (order.order_money2 > 0) payments.Add(string.Format("{0}({1})", order.order_payment2, order.order_money2.ToString("0.##")));
            data.PaymentMethod = string.Join("+", payments);
            // When the operator is the store account itself, the cashier shown is replaced by
            // "管理员".
            if (order.order_operator == order.user_id) data.Cashier = "管理员";

            // Without items, the goods list, dish count, OriginalPrice and Coupon are left unset.
            if (order.prlist == null) return data;
            // 菜品信息
            var list = new List<GoodsInfo>();
            decimal total = default(decimal);
            int quantity = 0;

            foreach (var item in order.prlist)
            {
                GoodsInfo goods = new GoodsInfo
                {
                    UnitPrice = item.product_unitprice,
                    PricingMethod = item.sv_pricing_method,
                    Count = item.product_num.ToObject<decimal>()
                };
                // q is the number of units counted for this line: 1 for the Num pricing method,
                // otherwise Count cut down to a whole number (2.7 gives 2). It also scales the
                // add-on prices at the end of the loop.
                int q = 0;
                if (item.sv_pricing_method == Model.EnumPricingMethod.Num) q = 1;
                else q = (int)goods.Count;
                // Lines with product_id of 0 or less still print but are left out of the dish
                // count.
                if (item.product_id > 0) quantity += q;
                // "[套]" goes before set-meal names (type 2). Gift, returned (order_stutia 2) and
                // wait-to-call markers go after the name.
                StringBuilder sb = new StringBuilder(item.product_name);
                if (item.sv_product_type == 2) sb.Insert(0, "[套]");
                if (item.sv_product_is_give) sb.Append("[赠]");
                if (item.order_stutia == 2) sb.Append("[退]");
                if (item.sv_is_rouse == 1) sb.Append("[等叫]");
                goods.Name = sb.ToString();
                // Gift and returned lines get no TotalPrice and add nothing to the base total.
                // Their add-on lines below are still added through add_price.
                if (!item.sv_product_is_give && item.order_stutia != 2)
                {
                    goods.TotalPrice = item.product_total + item.sv_taste_total_money;
                    // The base total uses the list price times count rather than product_total, so
                    // it is the amount before discounts. Example: price 20 and count 2 add 40.
                    total += item.product_price * goods.Count;
                }
                list.Add(goods);
                decimal add_price = 0;
                // Joining with string.Empty gives a string even when the field is null.
                var combination_new = item.combination_new + string.Empty;
                if (!string.IsNullOrEmpty(combination_new))
                {
                    // Each set component becomes a "--name" line priced at its add_price, and each
                    // of its tastes becomes a "[name]" line. All of these add to add_price.
                    var combination_quick_add = JsonConvert.DeserializeObject<List<sv_combination_barcode>>(combination_new);
                    foreach (var sp in combination_quick_add)
                    {
                        goods = new GoodsInfo();
                        goods.Name = "--" + sp.sv_p_name;
                        goods.UnitPrice = sp.add_price;
                        list.Add(goods);
                        add_price += goods.UnitPrice;
                        if (sp.listTaste != null)
                        {
                            foreach (var taste in sp.listTaste)
                            {
                                goods = new GoodsInfo();
                                goods.Name = string.Format("[{0}]", taste.Name);
                                goods.UnitPrice = taste.Price;
                                list.Add(goods);
                                add_price += goods.UnitPrice;
                            }
                        }
                    }
                }
                // ProductTasteList is looped without a null check. Taste type 3 prints as "[打包]".
                foreach (var taste in item.ProductTasteList)
                {
                    goods = new GoodsInfo
                    {
                        UnitPrice = taste.sv_taste_price.ToObject<decimal>(),
                        Name = taste.sv_taste_data_type == 3 ? "[打包]" : "[" + taste.sv_taste_data_name + "]"
                    };
                    list.Add(goods);
                    add_price += goods.UnitPrice;
                }
                // Add-ons are charged per counted unit. Example: add-ons of 3 and q of 2 add 6.
                total += add_price * q;
            }
            data.GoodsList = list;
            data.GoodsTatolCount = quantity;
            data.NumberOfDishes = string.Format("合计：{0}份", quantity.ToString());
            // Coupon is whatever the pre-discount total exceeds the receivable by. Example: total
            // 100 and receivable 85 give Coupon 15.
            data.Coupon = total - data.PaidIn;
            data.OriginalPrice = total;
            return data;
        }

        /// <summary>
        /// 订单信息转标签模板模型
        /// </summary>
        /// <param name="order"></param>
        /// <param name="user"></param>
        public static List<KeyValuePair<LabelTemplateData, int>> ToLabelTemplateData(this Model.order_list order, sv_userinfo user)
        {
            // Each label is paired with the number of copies to print.
            var list = new List<KeyValuePair<LabelTemplateData, int>>();
            // Empty or missing input gives an empty list, never null.
            if (order == null || order.prlist == null || order.prlist.Count == 0) return list;
            int index = 0;
            foreach (var item in order.prlist)
            {
                if (item.order_stutia == 2)  // 忽略已退菜
                {
                    continue;
                }
                // A set meal prints one label per component, and all of them share one dish index.
                // Empty or "[]" component JSON gives no label and does not advance the index.
                if (item.sv_product_type == 2)  // 套
                {
                    var combination_quick_add = item.combination_new + string.Empty;
                    if (!string.IsNullOrEmpty(combination_quick_add))
                    {
                        List<sv_combination_barcode> types = JsonConvert.DeserializeObject<List<sv_combination_barcode>>(combination_quick_add);
                        if (types.Count == 0)
                        {
                            continue;
                        }
                        for (int i = 0; i < types.Count; i++)
                        {
                            var sp = types[i];
                            // NumberOfDishes holds "a" as a placeholder for the total dish count,
                            // filled in after the loop. Example: dish 2, component 1 of 3 gives
                            // "2/a-(套)1/3".
                            LabelTemplateData data = new LabelTemplateData
                            {
                                ShopName = order.consumeusername,
                                OrderNo = order.order_running_id,
                                Title = "套-" + sp.sv_p_name,
                                SerialNo = order.everyday_serialnumber,
                                OrderTime = order.order_datetime,
                                Phone = user.sv_us_phone,
                                Address = user.address,
                                TableNo = order.sv_catering_grade,
                                NumberOfDishes = string.Format("{0}/a-(套){1}/{2}",
                                (index + 1).ToString(), (i + 1).ToString(), types.Count.ToString())
                            };
                            // Gift lines are marked with a "赠-" prefix.
                            if (item.sv_product_is_give) data.Title = "赠-" + data.Title;
                            if (sp.listTaste != null)
                            {
                                foreach (var taste in sp.listTaste)
                                {
                                    // Blank taste names are skipped so no empty entries print.
                                    if (string.IsNullOrEmpty(taste.Name)) continue;
                                    data.Taste.Add(taste.Name);
                                }
                            }
                            // Every component label is printed product_num times, cut down to a
                            // whole number.
                            list.Add(new KeyValuePair<LabelTemplateData, int>(data, (int)item.product_num));
                        }
                        index++;
                    }
                }
                else
                {
                    LabelTemplateData data = new LabelTemplateData
                    {
                        ShopName = order.consumeusername,
                        OrderNo = order.order_running_id,
                        Title = item.product_name,
                        SerialNo = order.everyday_serialnumber,
                        OrderTime = order.order_datetime,
                        UnitPrice = item.product_unitprice,
                        UnitPriceOfMember = item.sv_p_memberprice,
                        Phone = user.sv_us_phone,
                        Address = user.address,
                        TableNo = order.sv_catering_grade,
                        Barcode = item.sv_p_barcode,
                        NumberOfDishes = string.Format("{0}/a", (index + 1))
                    };
                    if (item.sv_product_is_give) data.Title = "赠-" + data.Title;
                    else data.TotalPrice = item.product_total + item.sv_taste_total_money;
                    foreach (var taste in item.ProductTasteList)
                    {
                        if (string.IsNullOrEmpty(taste.sv_taste_data_name)) continue;
                        data.Taste.Add(taste.sv_taste_data_name);
                    }

                    // Num-priced items print one label; others print one per whole unit of
                    // quantity.
                    int i = 1;
                    if (item.sv_pricing_method != EnumPricingMethod.Num) i = (int)item.product_num;
                    list.Add(new KeyValuePair<LabelTemplateData, int>(data, i));
                    index++;
                }
            }
            // index now holds the total number of dishes labelled, and it replaces every "a" in
            // each string. Example: with 4 dishes, "2/a-(套)1/3" becomes "2/4-(套)1/3".
            foreach (var item in list)
            {
                item.Key.NumberOfDishes = item.Key.NumberOfDishes.Replace("a", index.ToString());
            }
            return list;
        }

        /// <summary>
        /// 订单信息转成一单清数据包
        /// </summary>
        public static Model.without_list ToWithoutList(this Model.order_list order)
        {
            // A null order gives null.
            if (order == null) return null;
            // The package is always marked active and open for adding more food.
            without_list without_list = new without_list
                {
                    sv_remark = order.sv_remarks,
                    sv_table_id = order.sv_table_id,
                    sv_catering_grade = order.sv_catering_grade,
                    sv_person_num = order.sv_person_num,
                    sv_sys_ordernumber = order.sv_sys_ordernumber,
                    sv_table_opendate = order.order_datetime,
                    wt_datetime = order.order_datetime,
                    wt_nober = order.order_running_id,
                    sv_order_list_id = order.order_id,
                    sv_without_list_id = order.sv_without_list_id,
                    ContinueToAddFood = true,
                    sv_is_active = true
                };
            if (order.prlist == null) return without_list;
            // The package shares the order's item list, so every change below also shows on the
            // order.
            without_list.prlist = order.prlist;
            foreach (var product in without_list.prlist)
            {
                // The unit price folds in the taste charges. Example: price 15 and taste total 3
                // give 18.
                product.product_unitprice = product.product_price + product.sv_taste_total_money;
                // The discount is scaled by ten (0.8 becomes 8). A second call on the same order
                // scales it again.
                product.product_discount = product.product_discount * 10;
                product.sv_catering_grade = order.sv_catering_grade;
                product.wt_nober = order.order_running_id;
                product.sv_without_list_id = order.sv_without_list_id;
                product.sv_return_status = product.order_stutia;
                // The taste list is rebuilt only from CateringChargingJson. When that JSON is
                // empty, the list stays empty and product_total is not recomputed.
                product.ProductTasteList = new List<OrderProductTasteModel>();
                if (!string.IsNullOrEmpty(product.CateringChargingJson))
                {
                    List<CateringTasteModel> tastes = JsonConvert.DeserializeObject<List<CateringTasteModel>>(product.CateringChargingJson);
                    foreach (var taste in tastes)
                    {
                        // Packaging entries set the packing flag and charges instead of adding a
                        // taste row. A later packaging entry overwrites an earlier one.
                        if (taste.sv_taste_type == EnumTasteRelationTypeModel.PackagingCost)
                        {
                            product.sv_is_packing = true;
                            product.sv_packing_unitprice = product.sv_packing_charges = Convert.ToDecimal(taste.sv_taste_price);
                        }
                        else
                        {
                            product.ProductTasteList.Add(new OrderProductTasteModel
                            {
                                product_id = product.product_id,
                                sv_taste_data_name = taste.sv_taste_name,
                                sv_taste_id = taste.sv_taste_id,
                                sv_taste_price = taste.sv_taste_price,
                                sv_taste_data_type = (int)taste.sv_taste_type
                            });
                        }
                    }
                    // Gift and returned items are zeroed before the total is taken. Example: unit
                    // price 18 and quantity 2 give product_total 36.
                    if (product.sv_product_is_give || product.sv_return_status == 2) product.product_unitprice = 0;
                    product.product_total = product.product_unitprice * product.product_num.ToObject<decimal>();
                }
            }
            return without_list;
        }
    }
}
