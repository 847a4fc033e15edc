/*
 * Converts an order_product line into a SettleOfProduct for checkout. It reads kitchen printer
 * details and fills a missing name or price from the sv_product view. It copies order-state flags
 * and rebuilds the taste list from JSON when that list is empty. It then scales the stored
 * discount by a tenth and recomputes the original unit price from both discounts. The taste list
 * is written back into order_product.ProductTasteList, so the input object is changed as a side
 * effect.
 */
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Selvania.Common
{
    /// <summary>
    /// 订单详情扩展类
    /// </summary>
    public static class order_product_ex
    {
        /// <summary>
        /// 转换为结账商品
        /// </summary>
        /// <param name="order_product"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public static SettleOfProduct ToSettleOfProduct(this order_product order_product, SettleOfOrder order)
        {
            var product = order_product.ToProduct();
            if (string.IsNullOrEmpty(order_product.KitchenPrinter) == false)
            {
                // Only the first element of the KitchenPrinter JSON array supplies the printer id,
                // IP and port.
                var jkp = JArray.Parse(order_product.KitchenPrinter)[0];
                product.PrinterId = jkp.GetValue<long>("sv_printer_id");
                product.PrinterIp = jkp.GetValue<string>("sv_printer_ip");
                product.PrinterPort = jkp.GetValue<string>("sv_printer_port");
            }
            if (string.IsNullOrEmpty(product.Name)) product.Name = order_product.product_name;
            // A zero original price counts as missing and is replaced by product_price, read
            // through the sv_product cast.
            if (product.UnitPriceOfOriginal == 0) product.UnitPriceOfOriginal = ((sv_product)order_product).product_price;
            var pro = new SettleOfProduct
            {
                Product = product,
                MinimumPrice = product.GetMinimumPrice(),
                UnitPriceOfOriginal = product.UnitPriceOfOriginal,
                QuantityOfBuy = (product.PricingMethod == 0 ? order_product.product_num : order_product.sv_p_weight).ToObject<decimal>(),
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
            // Having any package item forces product type 2, so the line takes the package branch
            // below whatever type ToProduct set.
            if (pro.PackageProducts.Count > 0) product.ProductType = 2;
            pro.UnitPriceOfAddPrice = pro.PackageProducts.Sum(q => q.TotalOfAddPrice);
            // Per-unit add-price × quantity; for example 3.5 × 2 = 7.
            pro.TotalOfAddPrice = pro.UnitPriceOfAddPrice * pro.QuantityOfBuy;
            decimal unitPriceOfTaste = 0;
            if (product.ProductType == 2)
            {
                foreach (var p in pro.PackageProducts)
                {
                    unitPriceOfTaste += p.TotalOfTaste;
                }
            }
            else
            {
                // The raw taste and charging JSON are kept as strings on the result, and the
                // rebuild below parses those strings.
                if (order_product.ProductTasteJson != null)
                {
                    pro.TasteJson = order_product.ProductTasteJson.ToString();
                }
                if (order_product.CateringChargingJson != null)
                {
                    pro.ChargingJson = order_product.CateringChargingJson.ToString();
                }
                // A non-empty ProductTasteList is used as it is. Only a null or empty list is
                // rebuilt, with tastes added first and chargings after.
                if (order_product.ProductTasteList == null || order_product.ProductTasteList.Count == 0)
                {
                    order_product.ProductTasteList = new List<OrderProductTasteModel>();
                    if (string.IsNullOrEmpty(pro.TasteJson) == false)
                    {
                        var tastes = JArray.Parse(pro.TasteJson);
                        foreach (var taste in tastes)
                        {
                            order_product.ProductTasteList.Add(new OrderProductTasteModel { sv_taste_data_name = taste.GetValue<string>("sv_taste_name"), sv_taste_price = taste.GetValue<double>("sv_taste_price") });
                        }
                    }
                    if (string.IsNullOrEmpty(pro.ChargingJson) == false)
                    {
                        var chargings = JArray.Parse(pro.ChargingJson);
                        foreach (var taste in chargings)
                        {
                            // A charging entry's taste type is its sv_charging_type + 1, so
                            // charging type 0 becomes 1. The name falls back to sv_taste_name when
                            // sv_charging_name gives null.
                            order_product.ProductTasteList.Add(new OrderProductTasteModel { sv_taste_data_type = taste.GetValue<int>("sv_charging_type") + 1, sv_taste_data_name = taste.GetValue<string>("sv_charging_name") ?? taste.GetValue<string>("sv_taste_name"), sv_taste_price = taste.GetValue<double>("sv_taste_price") });
                        }
                    }
                }
                // Each list entry becomes a Taste, and its price, converted from double to
                // decimal, adds to the per-unit taste price.
                foreach (var item in order_product.ProductTasteList)
                {
                    var taste = new Taste { OnlineId = item.sv_taste_id, Name = item.sv_taste_data_name, Price = item.sv_taste_price.ToObject<decimal>(), Type = item.sv_taste_data_type };
                    pro.Tastes.Add(taste);
                    unitPriceOfTaste += taste.Price;
                }
            }
            pro.UnitPriceOfTaste = unitPriceOfTaste;
            // The unit price is what remains after taste and add-price, for example 30 − 3 − 2 =
            // 25.
            pro.UnitPriceOfProduct = order_product.product_unitprice - pro.UnitPriceOfTaste - pro.UnitPriceOfAddPrice;
            if (order_product.product_discount > 0)
            {
                // Here the stored discount is divided by 10, so a stored 8 becomes 0.8. With a
                // member at 0.9, the product discount becomes 0.8 / 0.9 ≈ 0.889.
                if (order.MemberId == 0) pro.DiscountOfProduct = order_product.product_discount / 10;
                else if (product.UnitPriceOfMember == null || product.UnitPriceOfMember != pro.UnitPriceOfProduct)
                {
                    pro.DiscountOfMember = order.DiscountOfMember;
                    pro.DiscountOfProduct = order_product.product_discount / 10 / order.DiscountOfMember;
                }
            }
            // This overwrites the value copied from the product. Both discounts are undone from
            // the unit price, for example 25 / 0.889 / 0.9 ≈ 31.25, which is the same as 25 / 0.8.
            pro.UnitPriceOfOriginal = pro.UnitPriceOfProduct / pro.DiscountOfProduct / pro.DiscountOfMember;
            // Gift lines skip these totals, so nothing is assigned to them here.
            if (pro.IsGift == false)
            {
                pro.TotalOfTaste = unitPriceOfTaste * pro.QuantityOfBuy;
                pro.TotalOfProduct = pro.UnitPriceOfProduct * pro.QuantityOfBuy;
            }
            // Order time prefers order_datetime and then sv_creation_date. If both hold their
            // default value, OrderTime is left unassigned.
            if (order_product.order_datetime != default(DateTime)) pro.OrderTime = order_product.order_datetime;
            else if (order_product.sv_creation_date != default(DateTime)) pro.OrderTime = order_product.sv_creation_date;
            return pro;
        }
    }
}
