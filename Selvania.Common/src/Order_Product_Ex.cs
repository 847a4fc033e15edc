/*
 * Turns one stored order line into a settlement line, splitting its recorded unit price into the
 * base product price, the per-unit taste price and the per-unit add-on price, and recovering the
 * discounts and the undiscounted unit price. Product details come from ToProduct in Sv_Product_Ex.
 * The kitchen printer and taste lists come from JSON held on the line. The order passed in
 * supplies the member id and member discount, so ToSettleOfOrder fills these in before it converts
 * any lines. When the line has no taste list, this method builds one and stores it back on the
 * line.
 */
namespace Selvania.Common
{
    using Selvania.Model;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class Order_Product_Ex
    {
        public static SettleOfProduct ToSettleOfProduct(this order_product order_product, SettleOfOrder order)
        {
            JToken token;
            // The product fields are mapped from the line's sv_product view, and the steps below
            // then override or fill in some of them from the line itself.
            Product product = ((sv_product) order_product).ToProduct();
            if (!string.IsNullOrEmpty(order_product.KitchenPrinter))
            {
                // Only the first printer in the array is used; an empty array leaves the printer
                // unset, and invalid JSON throws here.
                JArray printers = JArray.Parse(order_product.KitchenPrinter);
                if (printers.Count > 0)
                {
                    token = printers[0];
                    product.PrinterId = JsonEx.GetValue<long>(token, "sv_printer_id");
                    product.PrinterIp = JsonEx.GetValue<string>(token, "sv_printer_ip");
                    product.PrinterPort = JsonEx.GetValue<string>(token, "sv_printer_port");
                }
            }
            // An empty name or a zero original price from the product falls back to the line's own
            // values.
            if (string.IsNullOrEmpty(product.Name))
            {
                product.Name = order_product.product_name;
            }
            if (product.UnitPriceOfOriginal == 0.0)
            {
                product.UnitPriceOfOriginal = ((sv_product) order_product).product_price;
            }
            // PricingMethod 0 counts pieces, so the quantity is product_num; any other method uses
            // the weight sv_p_weight instead.
            SettleOfProduct settleProduct = new SettleOfProduct
            {
                Product = product,
                MinimumPrice = product.GetMinimumPrice(),
                UnitPriceOfOriginal = product.UnitPriceOfOriginal,
                QuantityOfBuy = (product.PricingMethod == 0) ? order_product.product_num : order_product.sv_p_weight,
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
            // Any sub-products make this a type 2 product, even when the stored type differs, and
            // the taste step below depends on that.
            if (settleProduct.PackageProducts.Count > 0)
            {
                product.ProductType = 2;
            }
            // Add-on prices are per unit: sub-products adding 3 and 2 give 5 per unit, and buying
            // 2 gives a total of 10.
            settleProduct.UnitPriceOfAddPrice = settleProduct.PackageProducts.Sum<SettleOfProduct>(q => q.TotalOfAddPrice);
            settleProduct.TotalOfAddPrice = settleProduct.UnitPriceOfAddPrice * settleProduct.QuantityOfBuy;
            double unitPriceOfTaste = 0.0;
            // A type 2 product takes its taste price from the tastes of its sub-products, and the
            // line's own taste lists are not read.
            if (product.ProductType == 2)
            {
                foreach (SettleOfProduct packageProduct in settleProduct.PackageProducts)
                {
                    unitPriceOfTaste += packageProduct.TotalOfTaste;
                }
            }
            else
            {
                if (order_product.ProductTasteJson != null)
                {
                    settleProduct.TasteJson = order_product.ProductTasteJson.ToString();
                }
                if (order_product.CateringChargingJson != null)
                {
                    settleProduct.ChargingJson = order_product.CateringChargingJson.ToString();
                }
                // The taste list is rebuilt only when it is missing or empty, and the rebuilt list
                // is written back onto order_product.
                if ((order_product.ProductTasteList == null) || (order_product.ProductTasteList.Count == 0))
                {
                    order_product.ProductTasteList = new List<OrderProductTasteModel>();
                    if (!string.IsNullOrEmpty(settleProduct.TasteJson))
                    {
                        foreach (JToken tasteToken in JArray.Parse(settleProduct.TasteJson))
                        {
                            order_product.ProductTasteList.Add(new OrderProductTasteModel
                            {
                                sv_taste_data_name = JsonEx.GetValue<string>(tasteToken, "sv_taste_name"),
                                sv_taste_price = JsonEx.GetValue<double>(tasteToken, "sv_taste_price")
                            });
                        }
                    }
                    if (!string.IsNullOrEmpty(settleProduct.ChargingJson))
                    {
                        // Charging entries get type sv_charging_type + 1, which keeps them apart
                        // from plain taste entries, since those leave the type unset.
                        foreach (JToken chargingToken in JArray.Parse(settleProduct.ChargingJson))
                        {
                            order_product.ProductTasteList.Add(new OrderProductTasteModel
                            {
                                sv_taste_data_type = JsonEx.GetValue<int>(chargingToken, "sv_charging_type") + 1,
                                sv_taste_data_name = JsonEx.GetValue<string>(chargingToken, "sv_charging_name") ?? JsonEx.GetValue<string>(chargingToken, "sv_taste_name"),
                                sv_taste_price = JsonEx.GetValue<double>(chargingToken, "sv_taste_price")
                            });
                        }
                    }
                }
                foreach (OrderProductTasteModel model in order_product.ProductTasteList)
                {
                    Taste item = new Taste
                    {
                        OnlineId = model.sv_taste_id,
                        Name = model.sv_taste_data_name,
                        Price = model.sv_taste_price,
                        Type = model.sv_taste_data_type
                    };
                    settleProduct.Tastes.Add(item);
                    // Taste prices are summed per unit and multiplied by the quantity only later,
                    // when the totals are set.
                    unitPriceOfTaste += item.Price;
                }
            }
            settleProduct.UnitPriceOfTaste = unitPriceOfTaste;
            // The line's unit price is taken to include tastes and add-ons, so both are
            // subtracted: 30 - 4 - 6 gives 20. A line with return status 2 starts from the
            // original price instead.
            settleProduct.UnitPriceOfProduct = ((settleProduct.StatusOfReturn != 2) ? order_product.product_unitprice : settleProduct.UnitPriceOfOriginal) - settleProduct.UnitPriceOfTaste;
            settleProduct.UnitPriceOfProduct -= settleProduct.UnitPriceOfAddPrice;
            // product_discount is on a scale of ten, so 8 means 0.8. When a member is present, the
            // member discount is divided out: 0.8 / 0.9 is about 0.889, and the two factors
            // multiply back to 0.8.
            if (order_product.product_discount > 0.0)
            {
                if (order.MemberId == 0L)
                {
                    settleProduct.DiscountOfProduct = order_product.product_discount / 10.0;
                }
                else if (!product.UnitPriceOfMember.HasValue || (product.UnitPriceOfMember.Value != settleProduct.UnitPriceOfProduct))
                {
                    settleProduct.DiscountOfMember = order.DiscountOfMember;
                    settleProduct.DiscountOfProduct = (order_product.product_discount / 10.0) / order.DiscountOfMember;
                }
            }
            // The undiscounted price is worked back by dividing out both discounts: 20 / 0.8 / 1.0
            // gives 25.
            settleProduct.UnitPriceOfOriginal = (settleProduct.UnitPriceOfProduct / settleProduct.DiscountOfProduct) / settleProduct.DiscountOfMember;
            // Gift lines skip this step, so their taste and product totals are not set from the
            // unit prices.
            if (!settleProduct.IsGift)
            {
                settleProduct.TotalOfTaste = unitPriceOfTaste * settleProduct.QuantityOfBuy;
                settleProduct.TotalOfProduct = settleProduct.UnitPriceOfProduct * settleProduct.QuantityOfBuy;
            }
            // The order time is taken from order_datetime, then from the creation date. If both
            // are DateTime.MinValue it stays unset, and ToSettleOfOrder fills it from the order.
            if (order_product.order_datetime != DateTime.MinValue)
            {
                settleProduct.OrderTime = new DateTime?(order_product.order_datetime);
            }
            else if (order_product.sv_creation_date != DateTime.MinValue)
            {
                settleProduct.OrderTime = new DateTime?(order_product.sv_creation_date);
            }
            return settleProduct;
        }
    }
}
