/*
 * Copies a Product's fields one by one onto a new sv_product, covering stock, prices, categories,
 * printer settings, package JSON and the online id. Only the pricing method is converted; every
 * other value is assigned as it stands.
 */
using System;
using Selvania.Model;
using Model.Product;

namespace Selvania.Common
{
    /// <summary>
    ///商品相关扩展
    /// </summary>
    public static class ProductEx
    {
        /// <summary>
        /// 转换为sv_product
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static Selvania.Model.sv_product ToSvProduct(this Product product)
        {
            // A null product throws NullReferenceException at the first field read.
            var vm = new Selvania.Model.sv_product();

            vm.user_id = product.UserId;
            vm.sv_p_name = product.Name;
            vm.sv_p_total_weight = product.TotalWeightOfStock;
            vm.sv_p_storage = product.QuantityOfStock;
            vm.sv_p_artno = product.ProductNo;
            vm.sv_p_barcode = product.BarCode;
            vm.sv_p_unitprice = product.UnitPriceOfOriginal;
            vm.productcategory_id = product.CategoryIdOfFirst;
            vm.sv_pc_name = product.CategoryNameOfFirst;
            vm.productsubcategory_id = product.CategoryIdOfSecond;
            vm.sv_psc_name = product.CategoryNameOfSecond;
            vm.sv_p_specs = product.Specs;
            vm.sv_product_type = product.ProductType;
            vm.sv_p_minunitprice = product.UnitPriceOfMinimum;
            vm.sv_p_mindiscount = product.DiscountOfMinimum;
            vm.sv_p_memberprice = product.UnitPriceOfMember;
            vm.sv_printer_id = product.PrinterId;
            vm.sv_printer_ip = product.PrinterIp;
            vm.sv_printer_port = product.PrinterPort;
            vm.sv_product_integral = product.ProductIntegral;
            // The pricing method crosses enum types through its string form. A name must match a
            // member of EnumPricingMethod or Enum.Parse throws, while a numeric string parses to
            // that number even when no member has it.
            vm.sv_pricing_method = (EnumPricingMethod)Enum.Parse(typeof(EnumPricingMethod), product.PricingMethod.ToString());
            vm.sv_packing_charges = product.UnitPriceOfPack;
            vm.sv_is_select = product.IsMinqing;
            vm.sv_select_remaining = product.QuantityOfMinqing;
            vm.sv_p_unit = product.NameOfUnit;
            vm.product_id = product.OnlineId;
            vm.producttype_id = product.CategoryType;
            vm.sv_p_images = product.Images;
            vm.sv_groupjson = product.PackageGroupJson;
            // Both package JSON strings are passed through as text without being parsed.
            vm.combination_new = product.PackageProductsJson;

            return vm;
        }
    }
}
