/*
 * Turns a finished order into the data a receipt template prints: header fields, a discount label,
 * a payment label, and one line per product followed by lines for its add-ons. Paid product prices
 * and add-on prices are summed into an original price while the loop runs. The gap between that
 * sum and the amount received becomes the coupon amount. A null order gives null, and an order
 * with no product list gives a receipt without goods or totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selvania.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Selvania.Common
{
    /// <summary>
    /// 订单相关扩展
    /// </summary>
    public static class OrderModelEx
    {


        /// <summary>
        /// 创建小票模板数据
        /// </summary>
        /// <param name="order"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static PrinterTemplateData ToPrinterTemplateData(this OrderModel order, sv_userinfo user)
        {
            // A null order yields null rather than an empty receipt, so callers must check the
            // result.
            if (order == null)
                return null;

            // The user argument must be an sv_usershop at run time, because phone and address are
            // read through casts to that type.
            var ptd = new PrinterTemplateData
            {
                OrderNo = order.order_running_id,
                SerialNo = order.order_serial_number,
                MemberName = string.IsNullOrEmpty(order.sv_mr_name) ? "散客" : order.sv_mr_name,
                Change = order.sv_give_change,
                SettleTime = order.order_datetime,
                OrderTime = order.order_datetime,
                ShopName = order.consumeusername,
                Cashier = order.order_operator,
                PersonNum = order.sv_person_num,
                PaidIn = order.order_receivable,
                Note = order.sv_remarks,
                Phone= ((sv_usershop)user).sv_us_phone,
                Address = ((sv_usershop)user).address,
                TableNo = order.sv_catering_grade
            };

            // The card number is copied only when it is present and is not the literal "0".
            if (!String.IsNullOrEmpty(order.sv_mr_cardno) && order.sv_mr_cardno != "0")
                ptd.MemberCardNo = order.sv_mr_cardno;

            var Discount = new List<string>();


            // Discounts are stored as fractions and printed as tenths, so a member discount of
            // 0.85 prints as "8.5" with the member suffix. Only values strictly between 0 and 1
            // add a label.
            if (order.sv_member_discount > 0 && order.sv_member_discount < 1)
            {
                Discount.Add((order.sv_member_discount * 10).ToString("0.#") + "折(会员)");
            }
            // The order discount keeps two decimals, so 0.885 prints as "8.85". When both
            // discounts apply, their labels are joined with "+".
            if (order.order_discount > 0 && order.order_discount < 1)
                Discount.Add((order.order_discount * 10).ToString("0.##") + "折");

            if (Discount.Count > 0)
                ptd.DiscountType = String.Join("+", Discount);

            var payList = new List<string>();
            // With two payments, for example 30 by the first method and 20 by the second, the
            // label reads "first(30)+second(20)". A single first payment prints without an amount,
            // and with no amounts the label is empty.
            if (order.order_money > 0)
            {
                var pay = order.order_payment;
                if (order.order_money2 > 0)
                    pay += string.Format("({0})", order.order_money.ToString("0.##"));
                payList.Add(pay);
            }
            if (order.order_money2 > 0)
                payList.Add(string.Format("{0}({1})", order.order_payment2, order.order_money2.ToString("0.##")));
            ptd.PaymentMethod = string.Join("+", payList);

            // When the operator equals the account's user id, a fixed administrator label replaces
            // the operator name.
            if (order.order_operator == order.user_id)
                ptd.Cashier = "管理员";


            // Without products, GoodsList, the piece count, OriginalPrice and Coupon are left
            // unset.
            if (order.prlist == null)
                return ptd;

            var goodslist = new List<GoodsInfo>();

            decimal originalPrice = 0;
            int goodsCount = 0;

            foreach (var prod in order.prlist)
            {
                GoodsInfo gi = new GoodsInfo
                {
                    UnitPrice = prod.product_unitprice,
                    PricingMethod = prod.sv_pricing_method
                };

                int  intCount=0;

                // Barcode-priced items count by weight but as a single piece. Other items count by
                // quantity, truncated to an int for the piece total and for multiplying add-ons.
                // Status 2 reads the backup weight or quantity.
                if (prod.sv_pricing_method == EnumPricingMethod.Barcode)
                {
                    gi.Count = (prod.order_stutia == 2 ? prod.sv_p_weight_bak: prod.sv_p_weight).ToObject<decimal>();
                    intCount = 1;
                }
                else
                {
                    gi.Count = (prod.order_stutia == 2 ? prod.product_num_bak : prod.product_num).ToObject<decimal>();
                    intCount = (int)gi.Count;
                }

                // Lines without a positive product id are still listed but are left out of the
                // piece total.
                if(prod.product_id>0)
                    goodsCount += intCount;

                var nameBuilder= new StringBuilder(prod.product_name);
                if (prod.sv_product_type == 2)
                    nameBuilder.Insert(0, "[套]");
                if (prod.sv_product_is_give)
                    nameBuilder.Append("[赠]");
                if (prod.order_stutia == 2)
                    nameBuilder.Append("[退]");
                gi.Name = nameBuilder.ToString();


                // Gift lines and status-2 lines get no total and add nothing to the original price
                // at their own price.
                if (!prod.sv_product_is_give && prod.order_stutia != 2)
                {
                    gi.TotalPrice = prod.product_total + prod.product_taste_total_money;
                    originalPrice += prod.product_price * gi.Count;
                }



                goodslist.Add(gi);

                decimal totalMakUp=0;

                //餐饮收费列表
                if (!string.IsNullOrEmpty(prod.cateringchargingjson))
                {


                    // Each catering charge entry becomes its own line after the product, priced by
                    // its taste price. Type 3 entries get a fixed packing label, and other entries
                    // show their name in brackets.
                    var arrCaterings = JArray.Parse(prod.cateringchargingjson);
                    foreach (var jojc in arrCaterings)
                    {
                        gi = new GoodsInfo
                        {
                            UnitPrice = JsonEx.GetValue<decimal>(jojc, "sv_taste_price"),
                            Name =
                                JsonEx.GetValue<int>(jojc, "sv_taste_type") == 3
                                    ? "[打包]"
                                    : "[" + JsonEx.GetString(jojc, "sv_taste_data_name") + "]"
                        };

                        goodslist.Add(gi);
                        totalMakUp += gi.UnitPrice;

                    }
                }

                
                if (!string.IsNullOrEmpty(prod.sv_combination_new))
                {
                    // Package components follow the product, each marked with "--" and priced by
                    // its surcharge, with that component's tastes listed after it.
                    var arr = JsonConvert.DeserializeObject<List<global::Model.Product.sv_combination_barcode>>(prod.sv_combination_new);

                    foreach (var cb in arr)
                    {
                        gi = new GoodsInfo
                        {
                            Name = "--" + cb.sv_p_name,
                            UnitPrice = cb.add_price
                        };

                        goodslist.Add(gi);
                        totalMakUp += gi.UnitPrice;


                        //套餐口味
                        if(cb.listTaste!=null)
                        foreach (var taste in cb.listTaste)
                        {
                            gi = new GoodsInfo
                            {
                                Name = "["+taste.Name+"]",
                                UnitPrice = taste.Price
                            };

                            goodslist.Add(gi);
                            totalMakUp += gi.UnitPrice;
                        }
                       
                    }




                }

                // Add-on prices count once per piece, so tastes of 2 and 3 on a quantity of 2 add
                // 10. This step runs for gift and status-2 lines too.
                originalPrice += totalMakUp* intCount;

            }

            ptd.GoodsList = goodslist;
            ptd.GoodsTatolCount = goodsCount;

            // The coupon is the original price minus the amount received, so 100 original and 85
            // received gives 15.
            ptd.Coupon = originalPrice - ptd.PaidIn;
            ptd.OriginalPrice = originalPrice;

            return ptd;


        }

        
    }

    

    
}
