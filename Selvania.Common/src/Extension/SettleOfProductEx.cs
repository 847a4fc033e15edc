/*
 * Extension methods that price a sale line (SettleOfProduct), copy it deeply, build its display
 * labels and turn it into an order_product for an order. The price of a line comes from its
 * tastes: SetTastes stores them, takes the base unit price from GetOriginalPrice and sums the
 * taste surcharges. CalculatePriceOfPackage adds the child add-prices, and both then call
 * CalculatePrice to refresh the totals. CopyProduct recurses through package groups and package
 * products so that the copy keeps its shared child references. ToOrderProduct reads tastes,
 * package children, printer data and the computed totals, so a line should be priced before it is
 * converted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selvania.Model;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Selvania.Common.Extension
{
    public static class SettleOfProductEx
    {
        /// <summary>
        /// 获取最初单价,如果是中餐，返回开台价格
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static double GetOriginalPrice(this SettleOfProduct product)
        {
            // A taste of Type 2 with PricingMethod 1 replaces the product's own unit price; the
            // first such taste wins and its Price becomes the original price, otherwise the
            // product's UnitPriceOfOriginal is used.
            var table = product.Tastes.FirstOrDefault(q => q.Type == 2 && q.PricingMethod == 1);
            if (table == null) return product.Product.UnitPriceOfOriginal;
            return table.Price;
        }

        /// <summary>
        /// 获取最低价
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static double GetMinimumPrice(this SettleOfProduct product)
        {
            var temp = product.Product;
            double price = 0;
            // Starts at 0, so a missing or non-positive minimum price and minimum discount give a
            // minimum of 0.
            if (temp.UnitPriceOfMinimum.HasValue && temp.UnitPriceOfMinimum.Value > price)
                price = temp.UnitPriceOfMinimum.Value;
            double price0;
            // DiscountOfMinimum is on a ten-point scale: with DiscountOfMinimum 8 and
            // OriginalPriceOfProduct 50 the floor is 8 / 10 * 50 = 40. The larger of this floor
            // and UnitPriceOfMinimum is returned.
            if (temp.DiscountOfMinimum.HasValue && temp.DiscountOfMinimum.Value > 0 &&
                (price0 = temp.DiscountOfMinimum.Value / 10 * product.OriginalPriceOfProduct) > price)
                price = price0;
            return price;
        }

        /// <summary>
        /// 计算价格及总价（根据数量自动处理）
        /// </summary>
        public static void CalculatePrice(this SettleOfProduct product)
        {
            // Discount is a fraction here: with UnitPriceOfOriginal 20, Discount 0.8 and
            // QuantityOfBuy 3, the unit price is 16 and the product total is 48.
            product.UnitPriceOfProduct = product.UnitPriceOfOriginal * product.Discount;
            // A gift zeroes only the product total; the taste and add-price totals below are still
            // charged by quantity.
            product.TotalOfProduct = product.IsGift ? 0 : product.UnitPriceOfProduct * product.QuantityOfBuy;
            product.TotalOfTaste = product.UnitPriceOfTaste * product.QuantityOfBuy;
            product.TotalOfAddPrice = product.UnitPriceOfAddPrice * product.QuantityOfBuy;
        }

        /// <summary>
        /// 选定口味、规格后计算价格：替换价格的规格（PricingMethod 1）作为单价，其余口味、规格加价
        /// </summary>
        public static void SetTastes(this SettleOfProduct product, List<Taste> tastes)
        {
            // Tastes must be stored first, because GetOriginalPrice reads product.Tastes to find a
            // price-replacing taste.
            product.Tastes = tastes;
            product.UnitPriceOfOriginal = product.OriginalPriceOfProduct = product.GetOriginalPrice();
            // Only PricingMethod 0 tastes are surcharges; PricingMethod 1 tastes take effect
            // through the original price above and are not added again.
            product.UnitPriceOfTaste = tastes.Where(q => q.PricingMethod == 0).Sum(q => q.Price);
            product.CalculatePrice();
        }

        /// <summary>
        /// 选定套餐子商品后计算价格：加价为所选子商品的加价之和
        /// </summary>
        public static void CalculatePriceOfPackage(this SettleOfProduct product)
        {
            // Each child's TotalOfAddPrice is already multiplied by that child's quantity, so a
            // child with add-price 2 and quantity 3 adds 6 to this line's unit add-price.
            product.UnitPriceOfAddPrice = product.PackageProducts.Sum(q => q.TotalOfAddPrice);
            product.CalculatePrice();
        }

        /// <summary>
        /// 复制产品(为了让PackageProductGroups和PackageProducts引用的是同一元素）
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static SettleOfProduct CopyProduct(this SettleOfProduct product)
        {
            // The copy gets fresh lists below, so adding to or removing from the copy's lists
            // leaves the source product's lists unchanged.
            var target = ObjectEx.Copy(product);
            target.Tastes = product.Tastes.ToList();
            // Maps each source package product to its copy, so an item listed both in a group and
            // in PackageProducts ends up as one shared copy on the target.
            Dictionary<SettleOfProduct, SettleOfProduct> map = new Dictionary<SettleOfProduct, SettleOfProduct>();
            target.PackageProductGroups = new List<PackageProductGroup>();
            foreach (var item in product.PackageProductGroups)
            {
                var group = ObjectEx.Copy(item);
                group.PackageProducts = new List<SettleOfProduct>();
                foreach (var product1 in item.PackageProducts)
                {
                    // Recursive: nested packages are copied to any depth.
                    var newProduct = product1.CopyProduct();
                    group.PackageProducts.Add(newProduct);
                    // Dictionary.Add throws if the same source product appears in more than one
                    // group or twice in one group.
                    map.Add(product1, newProduct);
                }
                target.PackageProductGroups.Add(group);
            }
            target.PackageProducts = new List<SettleOfProduct>();
            foreach (var item in product.PackageProducts)
            {
                // Items found only in PackageProducts and not in any group get an independent
                // copy.
                if (map.ContainsKey(item))
                    target.PackageProducts.Add(map[item]);
                else
                    target.PackageProducts.Add(item.CopyProduct());
            }
            return target;
        }

        /// <summary>
        /// 获取标签内容
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static List<string> GetLabels(this SettleOfProduct product)
        {
            List<string> result = new List<string>();
            // A null product or a null Product yields an empty list rather than an exception.
            if (product == null) return result;
            var temp = product.Product;
            if (temp == null) return result;

            // Specs appear as a label only outside catering mode.
            if (!Global.Setting.IsCatering && !string.IsNullOrEmpty(temp.Specs)) result.Add(temp.Specs);
            foreach (var item in product.Tastes)
            {
                if (string.IsNullOrEmpty(item.Name)) continue;
                StringBuilder strbuilder = new StringBuilder(item.Name);
                // A taste priced above zero gets its price appended, e.g. Price 2.5 gives the name
                // followed by "￥2.5"; free tastes show the name alone.
                if (item.Price > 0) strbuilder.Append(item.Price.ToString("￥0.##"));
                result.Add(strbuilder.ToString());
            }
            if (temp.UnitPriceOfMinimum.HasValue && temp.UnitPriceOfMinimum.Value > 0)
                result.Add("最低价：￥" + temp.UnitPriceOfMinimum.Value.ToString("0.##"));
            if (temp.DiscountOfMinimum.HasValue && temp.DiscountOfMinimum.Value > 0)
                result.Add("最低折：" + temp.DiscountOfMinimum.Value.ToString("0.###折"));
            if (temp.UnitPriceOfMember.HasValue && temp.UnitPriceOfMember.Value > 0)
                result.Add("会员价：￥" + temp.UnitPriceOfMember.Value.ToString("0.##"));
            if (temp.ProductType == 2)//组合套餐
            {
                foreach (var pkproduct in product.PackageProducts)
                {
                    var tempPkProduct = pkproduct.Product;
                    if (string.IsNullOrEmpty(tempPkProduct.Name)) continue;
                    // A quantity of 1 or less shows the bare name, while a larger quantity such as
                    // 2 shows "Namex2".
                    if (pkproduct.QuantityOfBuy <= 1) result.Add(tempPkProduct.Name);
                    else result.Add(string.Format("{0}x{1}", tempPkProduct.Name, pkproduct.QuantityOfBuy));
                }
            }
            return result;
        }

        public static order_product ToOrderProduct(this SettleOfProduct product, SettleOfOrder order,
            bool isPlaceOrder = false, double factor = 1)
        {
            var temp = product.Product;
            // A price-replacing taste (Type 2, PricingMethod 1) is written onto the sv_product
            // before copying, so the order_product inherits sv_new_Cateringtastetype 1 and that
            // taste's price as the single unit price.
            var product0 = temp.ToSvProduct();
            var trueTable = product.Tastes.FirstOrDefault(q => q.Type == 2 && q.PricingMethod == 1);
            if (trueTable != null)
            {
                product0.sv_new_Cateringtastetype = 1;
                product0.product_single_untprice = trueTable.Price;
            }
            order_product result = product0.Copy<sv_product, order_product>();

            //-----------------组合菜相关-------------
            JArray combination = new JArray();
            // Each package child is serialized with its own tastes into combination_new; quantity
            // is written as a whole-number string.
            foreach (var p in product.PackageProducts)
            {
                var tempProduct = p.Product;
                var obj = new JObject
                {
                    {"product_list_id", tempProduct.OnlineId},
                    { "sv_p_name", tempProduct.Name},
                    {"sv_printer_ip", tempProduct.PrinterIp},
                    {"sv_printer_port", tempProduct.PrinterPort},
                    {"productcategory_id", tempProduct.CategoryIdOfFirst},
                    {"is_required", p.IsRequired},
                    {"product_number", p.QuantityOfBuy.ToString("0")},
                    {"add_price", p.UnitPriceOfAddPrice},
                    {"groupingid", p.GroupId}
                };
                var arr = new JArray();
                foreach (var t in p.Tastes)
                {
                    arr.Add(new JObject
                    {
                        {"sv_taste_id", t.OnlineId},
                        {"Name", t.Name},
                        {"Price", t.Price},
                        {"sv_taste_data_type",t.Type}
                    });
                }
                obj.Add("listTaste", arr);
                combination.Add(obj);
            }
            ((sv_product)result).combination_new = JsonConvert.SerializeObject(combination);


            //-----------------厨打-------------
            if (temp.PrinterId != 0 || !string.IsNullOrEmpty(temp.PrinterIp))
            {
                // Kitchen printer data is set only when the product has a printer id or a printer
                // IP; otherwise KitchenPrinter is left as the copy set it.
                JArray arrPrinter = new JArray
                {
                    new JObject
                    {
                        {"sv_printer_id", temp.PrinterId},
                        {"sv_printer_ip", temp.PrinterIp},
                        { "sv_printer_port", temp.PrinterPort}
                    }
                };
                result.KitchenPrinter = JsonConvert.SerializeObject(arrPrinter);
            }

            //-----------------口味-------------
            JArray product_taste_json = new JArray();
            // Tastes are split by Type: Type 0 goes to ProductTasteJson, Types 1 and 2 go to
            // CateringChargingJson, and Type 3 appears only in ProductTasteList.
            foreach (var t in product.Tastes.Where(q => q.Type == 0))
            {
                product_taste_json.Add(new JObject
                {
                    {"sv_taste_id", t.OnlineId},
                    {"Name", t.Name},
                    {"Price", t.Price},
                    {"sv_taste_data_type",t.Type},
                    {"new_cateringtaste",t.PricingMethod}
                });
            }
            result.ProductTasteJson = JsonConvert.SerializeObject(product_taste_json);

            JArray cateringCharing = new JArray();
            foreach (var t in product.Tastes.Where(q => q.Type == 1 || q.Type == 2))
            {
                cateringCharing.Add(new JObject
                {
                    {"sv_taste_id", t.OnlineId},
                    {"Name", t.Name},
                    {"Price", t.Price},
                    {"sv_taste_data_type",t.Type},
                    {"new_cateringtaste",t.PricingMethod}
                });
            }
            result.CateringChargingJson = JsonConvert.SerializeObject(cateringCharing);

            result.ProductTasteList = new List<OrderProductTasteModel>();
            // ProductTasteList holds every taste regardless of Type or PricingMethod.
            foreach (var t in product.Tastes)
            {
                result.ProductTasteList.Add(new OrderProductTasteModel
                {
                    sv_taste_id = (int)t.OnlineId,
                    sv_taste_price = t.Price.ToObject<double>(),
                    sv_taste_data_name = t.Name,
                    sv_taste_data_type = t.Type,
                    new_cateringtaste = t.PricingMethod,
                    product_id = (int)temp.OnlineId
                });
            }
            ((sv_product)result).product_price = temp.UnitPriceOfOriginal;
            result.sv_catering_grade = order.TableName;
            result.product_name = temp.Name;
            // With isPlaceOrder the fractional discount is sent on a ten-point scale, e.g. 0.85
            // becomes 8.5; otherwise 0.85 is sent as is.
            result.product_discount_new = result.product_discount = Math.Round(isPlaceOrder ? product.Discount * 10 : product.Discount, 4);
            result.product_num = result.sv_p_weight = product.QuantityOfBuy.ToObject<Double>();
            result.isBarCode = product.IsByBarCode;
            result.new_add = product.IsNew;
            result.order_stutia = product.Status;
            result.sv_return_status = product.StatusOfReturn;
            result.order_stutia = product.StatusOfReturn;
            result.sv_is_rouse = product.StatusOfCallUp;
            result.wt_nober = product.SerialNo;
            result.sv_without_product_id = product.WithoutListProductId;
            result.sv_without_list_id = product.WithoutListId;
            result.sv_is_packing = product.IsUnpack;
            result.sv_packing_unitprice = product.UnitPriceOfUnpack;
            result.sv_product_is_give = product.IsGift;
            result.sv_is_cross_food = product.IsCross;
            result.sv_service_fee_type = product.TypeOfServiceFee;
            result.sv_remark = product.Remarks;
            // An order time that is not set falls back to the current local time.
            result.order_datetime = product.OrderTime.HasValue ? product.OrderTime.Value : DateTime.Now;

            result.product_unitprice = Math.Round(product.UnitPriceOfSales, 4);
            // factor scales the total except for gifts and lines with StatusOfReturn 2, which keep
            // TotalOfSales unchanged; e.g. total 40 with factor 0.9 gives 36.
            result.product_total = Math.Round(product.IsGift || product.StatusOfReturn == 2 ? product.TotalOfSales : product.TotalOfSales * factor, 4);
            result.sv_taste_total_money = result.sv_product_tasteprice = product.TotalOfTaste;
            result.sv_taste_single_money = product.UnitPriceOfTaste;
            // Only surcharge tastes (PricingMethod 0) count toward the per-type money below; each
            // type sum is multiplied by the quantity bought.
            var tastes = product.Tastes.Where(q => q.PricingMethod == 0);
            result.ProductTasteTotalMoney = tastes.Where(q => q.Type == 0).Sum(q => q.Price) * product.QuantityOfBuy;
            result.ProductChargingTotalMoney = tastes.Where(q => q.Type == 1).Sum(q => q.Price) * product.QuantityOfBuy;
            result.ProductSpecTotalMoney = tastes.Where(q => q.Type == 2).Sum(q => q.Price) * product.QuantityOfBuy;
            result.ProductPackTotalMoney = tastes.Where(q => q.Type == 3).Sum(q => q.Price) * product.QuantityOfBuy;
            return result;
        }
    }
}
