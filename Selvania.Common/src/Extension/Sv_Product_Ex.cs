/*
 * Maps an sv_product record onto the Product model field by field for ToProduct. Most values are
 * assigned directly, sv_pricing_method is cast to int, and the image and combination values are
 * converted to strings.
 */
using Selvania.Model;

namespace Selvania.Common.Extension
{
    public static class Sv_Product_Ex
    {
        /// <summary>
        /// 转换为产品
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static Product ToProduct(this sv_product product)
        {
            // A null Images or combination_new stays null through the null-conditional ToString
            // calls instead of throwing.
            return new Product
            {
                UserId = product.user_id,
                Name = product.sv_p_name,
                TotalWeightOfStock = product.sv_p_total_weight,
                QuantityOfStock = product.sv_p_storage,
                ProductNo = product.sv_p_artno,
                BarCode = product.sv_p_barcode,
                UnitPriceOfOriginal = product.sv_p_unitprice,
                PurchasePrice = product.sv_purchaseprice,
                DeliveryPrice = product.sv_distributionprice,
                CategoryIdOfFirst = product.productcategory_id,
                CategoryNameOfFirst = product.sv_pc_name,
                CategoryIdOfSecond = product.productsubcategory_id,
                CategoryNameOfSecond = product.sv_psc_name,
                Specs = product.sv_p_specs,
                ProductType = product.sv_product_type,
                UnitPriceOfMinimum = product.sv_p_minunitprice,
                DiscountOfMinimum = product.sv_p_mindiscount,
                UnitPriceOfMember = product.sv_p_memberprice,
                Images = product.sv_p_images?.ToString(),
                PrinterId = product.sv_printer_id,
                PrinterIp = product.sv_printer_ip,
                PrinterPort = product.sv_printer_port,
                ProductIntegral = product.sv_product_integral,
                PricingMethod = (int)product.sv_pricing_method,
                UnitPriceOfPack = product.sv_packing_charges,
                IsMinqing = product.sv_is_select,
                QuantityOfMinqing = product.sv_select_remaining,
                NameOfUnit = product.sv_p_unit,
                OnlineId = product.product_id,
                CategoryType = product.producttype_id,
                PackageGroupJson = product.sv_groupjson,
                PackageProductsJson = product.combination_new?.ToString()
            };
        }
    }
}
