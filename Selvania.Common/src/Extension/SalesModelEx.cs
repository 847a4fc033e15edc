/*
 * Rebuilds a settlement line from a SalesModel record. ToProduct maps the record to a Product, and
 * ToSettleOfProduct adds package items and tastes from their JSON. It then splits the recorded
 * unit price back into product, taste and add-price parts and recovers the product and member
 * discounts. The order argument supplies the member id and member discount factor.
 */
using System;
using System.Linq;
using System.Text;
using Selvania.Model;
using Newtonsoft.Json.Linq;

namespace Selvania.Common.Extension
{
    public static class SalesModelEx
    {
        public static Product ToProduct(this SalesModel sales)
        {
            var product = new Product()
            {
                ProductType = sales.sv_product_type,
                PackageProductsJson = sales.sv_combination_new,
                Name = sales.product_name,
                UnitPriceOfOriginal = sales.product_price,
                OnlineId = sales.product_id,
                BarCode = sales.sv_p_barcode,
                Images = sales.sv_p_images,
                UserId = sales.user_id,
                NameOfUnit = sales.sv_p_unit,
                UnitPriceOfMinimum = sales.sv_p_minunitprice,
                DiscountOfMinimum = sales.sv_p_mindiscount,
                UnitPriceOfMember = sales.sv_p_memberprice,
                PricingMethod = (int) sales.sv_pricing_method
            };

            return product;
        }

        /// <summary>
        /// Quantity is product_num for pricing method 0 and the recorded weight for any other
        /// method.
        /// </summary>
        public static SettleOfProduct ToSettleOfProduct(this SalesModel sales, SettleOfOrder order)
        {
            var product = sales.ToProduct();
            var settleProduct = new SettleOfProduct()
            {
                Product = product,
                UnitPriceOfOriginal = product.UnitPriceOfOriginal,
                QuantityOfBuy = product.PricingMethod == 0 ? sales.product_num : sales.sv_p_weight,
                Status = sales.order_stutia,
                SerialNo = sales.order_running_id,
                IsGift = sales.sv_product_is_give,
                PackageProducts = product.GetPackageProducts(),
                Remarks = sales.sv_remark
            };
            // Unlike the Product version, this sums TotalOfAddPrice over all package items,
            // required or not, and then multiplies by the bought quantity.
            settleProduct.UnitPriceOfAddPrice = settleProduct.PackageProducts.Sum(q => q.TotalOfAddPrice);
            settleProduct.TotalOfAddPrice = settleProduct.UnitPriceOfAddPrice * settleProduct.QuantityOfBuy;

            double tasteTotal = 0;
            // Packages take the taste total from their items' TotalOfTaste; other products parse
            // cateringchargingjson and count only tastes with PricingMethod 0.
            if (product.ProductType == ProductType.Packaging)
            {
                foreach (var package_product in settleProduct.PackageProducts)
                {
                    tasteTotal += package_product.TotalOfTaste;
                }
            }
            else if (!string.IsNullOrEmpty(sales.cateringchargingjson))
            {
                var json_tastes = JArray.Parse(sales.cateringchargingjson);
                foreach (var json in json_tastes)
                {
                    var taste = new Taste()
                    {
                        Name = json.GetValue<string>("sv_taste_data_name"),
                        Price = json.GetValue<double>("sv_taste_price"),
                        Type = json.GetValue<int>("sv_taste_data_type"),
                        PricingMethod = JsonEx.GetString(json, "new_cateringtaste").ToObject<int>()
                    };
                    settleProduct.Tastes.Add(taste);
                    if (taste.PricingMethod == 0) tasteTotal += taste.Price;
                }
            }

            // Original and minimum price are computed before UnitPriceOfTaste and
            // UnitPriceOfProduct are assigned below.
            settleProduct.OriginalPriceOfProduct = settleProduct.GetOriginalPrice();
            settleProduct.MinimumPrice = settleProduct.GetMinimumPrice();

            settleProduct.UnitPriceOfTaste = tasteTotal;
            // The product's own unit price is what remains after taste and add-price, e.g. 20 − 2
            // − 3 = 15.
            settleProduct.UnitPriceOfProduct = sales.product_unitprice - settleProduct.UnitPriceOfTaste - settleProduct.UnitPriceOfAddPrice;
            // A zero or negative recorded discount leaves both discount fields as they were.
            if (sales.product_discount > 0)
            {
                // Without a member, the whole recorded discount is the product discount.
                if (order.MemberId == 0)
                    settleProduct.DiscountOfProduct = sales.product_discount;
                else
                {
                    // With a member, the member factor is split out of the recorded discount, e.g.
                    // 0.72 / 0.9 = 0.8. If the member price equals the derived unit price, neither
                    // field is set.
                    if (!product.UnitPriceOfMember.HasValue || product.UnitPriceOfMember.Value != settleProduct.UnitPriceOfProduct)
                    {
                        settleProduct.DiscountOfMember = order.DiscountOfMember;
                        settleProduct.DiscountOfProduct = sales.product_discount / order.DiscountOfMember;
                    }
                }
            }

            // Gift lines keep their taste and product totals unset.
            if (!settleProduct.IsGift)
            {
                settleProduct.TotalOfTaste = tasteTotal * settleProduct.QuantityOfBuy;
                settleProduct.TotalOfProduct = settleProduct.UnitPriceOfProduct * settleProduct.QuantityOfBuy;
            }

            return settleProduct;
        }
    }
}
