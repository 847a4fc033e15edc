/*
 * Turns one order_product line into a SettleOfProduct for settlement, copying kitchen printer
 * data, quantity, status flags and set-meal components onto it. Next it works out the per-unit
 * taste and add-price amounts. For a set meal these come from its components; otherwise they come
 * from taste and charging records, and the taste list is rebuilt from JSON when it is empty. From
 * those amounts it derives the bare product unit price and the product and member discount rates,
 * and back-computes the original unit price. Last it fills line totals and the order time. The
 * call modifies order_product's taste list and the Product's type in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selvania.Model;
using Newtonsoft.Json.Linq;

namespace Selvania.Common.Extension
{
    public static class Order_Product_Ex
    {
        /// <summary>
        ///  to settleProduct.
        /// </summary>
        /// <param name="order_product"></param>
        /// <param name="order"></param>
        /// <param name="is_without_list"> 是不是外卖套餐.</param>
        public static SettleOfProduct ToSettleOfProduct(this order_product order_product, SettleOfOrder order, bool is_without_list)
        {
            Product product = Sv_Product_Ex.ToProduct(order_product);
            //打印机、标签信息
            if (!string.IsNullOrEmpty(order_product.KitchenPrinter))
            {
                // Only the first printer entry in the JSON array is used; an empty array leaves
                // the printer unset.
                JArray printers = JArray.Parse(order_product.KitchenPrinter);
                if (printers.Count > 0)
                {
                    JToken t = printers[0];
                    product.PrinterId = t.GetValue<long>("sv_printer_id");
                    product.PrinterIp = t.GetValue<string>("sv_printer_ip");
                    product.PrinterPort = t.GetValue<string>("sv_printer_port");
                }
            }
            // Fallbacks apply only when the converted Product lacks a name or has an original
            // price of zero.
            if (string.IsNullOrEmpty(product.Name))
                product.Name = order_product.product_name;
            if (product.UnitPriceOfOriginal == 0)
                product.UnitPriceOfOriginal = ((sv_product)order_product).product_price;
            var q = new SettleOfProduct
            {
                Product = product,
                OnlineId = order_product.id,
                UnitPriceOfOriginal = product.UnitPriceOfOriginal,
                QuantityOfBuy = product.PricingMethod == 0 ? order_product.product_num ?? 0 : order_product.sv_p_weight,
                IsByBarCode = order_product.isBarCode,
                IsNew = order_product.new_add,
                Status = order_product.order_stutia,
                StatusOfReturn = order_product.sv_return_status,
                StatusOfCallUp = order_product.sv_is_rouse,
                SerialNo = order_product.wt_nober,
                WithoutListProductId = order_product.sv_without_product_id,
                WithoutListId = order_product.sv_without_list_id,
                IsUnpack = order_product.sv_is_packing,
                UnitPriceOfUnpack = order_product.sv_packing_unitprice,
                IsGift = order_product.sv_product_is_give,
                IsCross = order_product.sv_is_cross_food,
                TypeOfServiceFee = order_product.sv_service_fee_type,
                PackageProducts = product.GetPackageProducts(true),
                Remarks = order_product.sv_remark
            };
            //该菜品有套菜，必须设置ProductType=2
            if (product.ProductType == 0 && q.PackageProducts.Count > 0)
                product.ProductType = 2;
            //套菜加价
            q.UnitPriceOfAddPrice = q.PackageProducts.Sum(p => p.TotalOfAddPrice);
            // Example: components adding 3 and 2 give 5 per unit, so buying 2 gives 10.
            q.TotalOfAddPrice = q.UnitPriceOfAddPrice * q.QuantityOfBuy;

            // For the is_without_list case the stored discount is divided by 10, so 8.5 becomes
            // 0.85; otherwise it is used as a rate directly.
            double actualDiscount = is_without_list ? order_product.product_discount / 10 : order_product.product_discount;
            double unitPriceOfTaste = 0;

            // A set meal takes its taste price from its components' taste totals and records no
            // tastes of its own.
            if (product.ProductType == 2)
            {
                foreach (SettleOfProduct t in q.PackageProducts)
                {
                    unitPriceOfTaste += t.TotalOfTaste;
                }
            }
            else
            {
                #region '做法记录，差价记录

                if (order_product.ProductTasteJson != null)
                {
                    q.TasteJson = order_product.ProductTasteJson.ToString();
                }

                if (order_product.CateringChargingJson != null)
                {
                    q.ChargingJson = order_product.CateringChargingJson.ToString();
                }

                // The taste list is rebuilt only when it is empty, adding taste entries first and
                // then charging entries, so existing records are never duplicated. JArray.Parse
                // throws on malformed JSON.
                if (order_product.ProductTasteList == null || order_product.ProductTasteList.Count == 0)
                {
                    order_product.ProductTasteList = new List<OrderProductTasteModel>();
                    if (string.IsNullOrEmpty(q.TasteJson) == false)
                    {
                        var temp = JArray.Parse(q.TasteJson);
                        foreach (var item in temp)
                        {
                            order_product.ProductTasteList.Add(new OrderProductTasteModel
                            {
                                sv_taste_data_name = item.GetValue<string>("sv_taste_name"),
                                sv_taste_price = item.GetValue<double>("sv_taste_price")
                            });
                        }
                    }
                    if (string.IsNullOrEmpty(q.ChargingJson) == false)
                    {
                        var temp = JArray.Parse(q.ChargingJson);
                        foreach (var item in temp)
                        {
                            var m = new OrderProductTasteModel
                            {
                                sv_taste_data_type = item.GetValue<int>("sv_charging_type") + 1,
                                sv_taste_data_name = item.GetValue<string>("sv_charging_name")
                                            ?? item.GetValue<string>("sv_taste_name"),
                                sv_taste_price = item.GetValue<double>("sv_taste_price"),
                                new_cateringtaste = item.GetString("sv_newspec_algorithm").ToObject<int>()
                            };
                            order_product.ProductTasteList.Add(m);
                        }
                    }
                }
                foreach (OrderProductTasteModel R in order_product.ProductTasteList)
                {
                    var taste = new Taste
                    {
                        OnlineId = R.sv_taste_id,
                        Name = R.sv_taste_data_name,
                        Price = R.sv_taste_price,
                        Type = R.sv_taste_data_type,
                        PricingMethod = R.new_cateringtaste
                    };
                    q.Tastes.Add(taste);
                    // Only tastes with pricing method 0 add to the per-unit taste price; the
                    // others are kept in Tastes but not summed.
                    if (taste.PricingMethod == 0)
                        unitPriceOfTaste += taste.Price;
                }

                #endregion '做法记录，差价记录

                // The first type-2 taste is reclassified when keeping it would push the unit price
                // over the line total. Example: add-price 0, taste 5, original 20 and discount 1
                // give 25, which is above a total of 22. The taste therefore switches to method 1
                // and the taste sum drops by 5.
                Taste m3 = q.Tastes.FirstOrDefault(p => p.Type == 2);
                if (m3 != null && m3.PricingMethod == 0)
                {
                    if ((q.UnitPriceOfAddPrice + unitPriceOfTaste + q.UnitPriceOfOriginal * actualDiscount) > order_product.product_total)
                    {
                        m3.PricingMethod = 1;
                        unitPriceOfTaste -= m3.Price;
                    }
                }
            }

            //原料单价
            q.OriginalPriceOfProduct = q.GetOriginalPrice();
            //最底价
            q.MinimumPrice = q.GetMinimumPrice();
            q.UnitPriceOfTaste = unitPriceOfTaste;
            // A line with return status 2 keeps the original price. Otherwise the order unit price
            // is stripped of tastes and add-price, so 30 - 5 - 3 = 22.
            q.UnitPriceOfProduct = q.StatusOfReturn == 2 ?
                q.UnitPriceOfOriginal : order_product.product_unitprice - q.UnitPriceOfTaste - q.UnitPriceOfAddPrice;
            //会员价
            if (actualDiscount > 0)
            {
                #region "判断会员妹任，仅适用餐厅"

                // Without a member the stored discount is the product discount. With a member, and
                // no member price equal to the unit price, the lower of the member and coupon
                // rates becomes the member discount and is factored out: 0.8 / 0.9 ≈ 0.889. When
                // the member price equals the unit price, neither discount is set here.
                if (order.MemberId == 0)
                    q.DiscountOfProduct = actualDiscount;
                else if (!product.UnitPriceOfMember.HasValue || product.UnitPriceOfMember.Value != q.UnitPriceOfProduct)
                {
                    var rate = Math.Min(order.DiscountOfMember, order.DiscountOfCoupon);
                    q.DiscountOfMember = rate;
                    q.DiscountOfProduct = actualDiscount / rate;
                }

                #endregion "判断会员妹任，仅适用餐厅"

            }

            // Undoes both discounts. With a unit price of 18, a product discount of 1 and a member
            // discount of 0.9, the original price is 20.
            q.UnitPriceOfOriginal = q.UnitPriceOfProduct / q.DiscountOfProduct / q.DiscountOfMember;

            // Gift lines keep their product and taste totals unset; only a set meal's add-price
            // above is still charged for them.
            if (!q.IsGift)
            {
                // Totals use the per-unit taste sum after any type-2 reclassification above.
                q.TotalOfTaste = unitPriceOfTaste * q.QuantityOfBuy;
                q.TotalOfProduct = q.UnitPriceOfProduct * q.QuantityOfBuy;
            }
            // Order time prefers order_datetime, then the creation date; if both are
            // DateTime.MinValue, OrderTime is left unchanged.
            if (order_product.order_datetime != DateTime.MinValue)
                q.OrderTime = order_product.order_datetime;
            else if (order_product.sv_creation_date != DateTime.MinValue)
                q.OrderTime = order_product.sv_creation_date;
            return q;
        }
    }
}
