/*
 * Converts a sales record into the Product and SettleOfProduct models used at checkout. ToProduct
 * copies catalog fields onto a new Product, and ToSettleOfProduct builds on it. It picks the
 * quantity by pricing method, then splits the record's unit price into add-price, taste and
 * product parts, and applies the order's member discount. Add-prices and tastes must be summed
 * first, because the product unit price is whatever remains after both are subtracted.
 */
using Selvania.Model;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Selvania.Common
{
    /// <summary>
    /// 销售扩展方法
    /// </summary>
    public static class SalesModelEx
    {
        /// <summary>
        /// 转换为商品对象
        /// </summary>
        /// <param name="sales"></param>
        /// <returns></returns>
        public static Product ToProduct(this SalesModel sales)
        {
            // Only the listed fields are copied. The pricing method is cast to int, so a
            // PricingMethod of 0 later selects count-based quantity.
            var product = new Product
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
                PricingMethod = (int)sales.sv_pricing_method
            };
            return product;
        }

        /// <summary>
        /// 转换为结账商品模型
        /// </summary>
        /// <param name="sales"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public static SettleOfProduct ToSettleOfProduct(this SalesModel sales, SettleOfOrder order)
        {
            var product = sales.ToProduct();
            // When PricingMethod is 0 the quantity is product_num, otherwise sv_p_weight; either
            // one is converted to decimal.
            var pro = new SettleOfProduct
            {
                Product = product,
                MinimumPrice = product.GetMinimumPrice(),
                UnitPriceOfOriginal = product.UnitPriceOfOriginal,
                QuantityOfBuy = (product.PricingMethod == 0 ? sales.product_num : sales.sv_p_weight).ToObject<decimal>(),
                Status = sales.order_stutia,
                SerialNo = sales.order_running_id,
                IsGift = sales.sv_product_is_give,
                PackageProducts = product.GetPackageProducts(true),
                Remarks = sales.sv_remark
            };
            // The per-unit add-price is the sum of every package item's add-price total, for
            // example 2 + 1.5 = 3.5, and 3.5 × a quantity of 2 gives 7.
            pro.UnitPriceOfAddPrice = pro.PackageProducts.Sum(q => q.TotalOfAddPrice);
            pro.TotalOfAddPrice = pro.UnitPriceOfAddPrice * pro.QuantityOfBuy;
            decimal unitPriceOfTaste = 0;
            // Type 2 products take their per-unit taste price from their package items. Other
            // products parse cateringchargingjson, and each entry adds one Taste and its price.
            if (product.ProductType == 2)
            {
                foreach (var p in pro.PackageProducts)
                {
                    unitPriceOfTaste += p.TotalOfTaste;
                }
            }
            else if (string.IsNullOrEmpty(sales.cateringchargingjson) == false)
            {
                var chargingJArray = JArray.Parse(sales.cateringchargingjson);
                foreach (var item in chargingJArray)
                {
                    var taste = new Taste { Name = item.GetValue<string>("sv_taste_data_name"), Price = item.GetValue<decimal>("sv_taste_price"), Type = item.GetValue<int>("sv_taste_data_type") };
                    pro.Tastes.Add(taste);
                    unitPriceOfTaste += taste.Price;
                }
            }
            pro.UnitPriceOfTaste = unitPriceOfTaste;
            // The stored unit price includes tastes and add-prices, so removing both gives the
            // product's own price, for example 30 − 3 − 2 = 25.
            pro.UnitPriceOfProduct = sales.product_unitprice - pro.UnitPriceOfTaste - pro.UnitPriceOfAddPrice;
            // Without a member, the stored discount is used as it is. With a member, it is split
            // so the member discount times the product discount equals the stored value, for
            // example 0.8 / 0.9 ≈ 0.889. If the member price equals the computed unit price, no
            // discount is set.
            if (sales.product_discount > 0)
            {
                if (order.MemberId == 0) pro.DiscountOfProduct = sales.product_discount;
                else if (product.UnitPriceOfMember == null || product.UnitPriceOfMember != pro.UnitPriceOfProduct)
                {
                    pro.DiscountOfMember = order.DiscountOfMember;
                    pro.DiscountOfProduct = sales.product_discount / order.DiscountOfMember;
                }
            }
            // Totals are assigned only for non-gift lines, so gift lines get no taste or product
            // total here.
            if (pro.IsGift == false)
            {
                pro.TotalOfTaste = unitPriceOfTaste * pro.QuantityOfBuy;
                pro.TotalOfProduct = pro.UnitPriceOfProduct * pro.QuantityOfBuy;
            }
            return pro;
        }
    }
}
