/*
 * Extension methods on SettleOfProduct for pricing a line, deep-copying it, building its display
 * labels, and turning it into an order_product for remote storage. CalculatePrice derives the unit
 * and total amounts from UnitPriceOfOriginal, Discount and QuantityOfBuy. ToOrderProduct does not
 * recompute prices: it reads UnitPriceOfSales, TotalOfSales and TotalOfTaste as they stand on the
 * line. CopyProduct recurses into package products, and GetLabels and ToOrderProduct read the same
 * Tastes and PackageProducts collections, splitting tastes by their Type code.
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
    /// 明细商品拓展方法。
    /// </summary>
    public static class SettleOfProductEx
    {
        /// <summary>
        /// 计算商品相关价格。
        /// </summary>
        /// <param name="product">明细商品。</param>
        public static void CalculatePrice(this SettleOfProduct product)
        {
            // Discount is used as a multiplier, so an original price of 20 with a discount of 0.8
            // gives a unit price of 16.
            product.UnitPriceOfProduct = product.UnitPriceOfOriginal * product.Discount;
            // A gift line costs nothing, while a normal line multiplies: 16 × 3 gives 48.
            product.TotalOfProduct = (product.IsGift ? decimal.Zero : product.UnitPriceOfProduct) * product.QuantityOfBuy;
            // Taste and add-price totals are not zeroed for gifts, so a gift line can still carry
            // these charges.
            product.TotalOfTaste = product.UnitPriceOfTaste * product.QuantityOfBuy;
            product.TotalOfAddPrice = product.UnitPriceOfAddPrice * product.QuantityOfBuy;
        }

        /// <summary>
        /// 复制明细商品。
        /// 该方法会复制所有子成员，包括[口味][配置商品][套餐商品]。
        /// </summary>
        /// <param name="product">明细商品。</param>
        /// <returns>返回复制后的明细商品。</returns>
        public static SettleOfProduct CopyProduct(this SettleOfProduct product)
        {
            // The new Tastes list holds the same taste objects as the source line; only the list
            // itself is new.
            var r = product.Copy();
            r.Tastes = product.Tastes.ToList();

            // Maps each original package member to its clone, so a product that sits both in a
            // group and in PackageProducts becomes one shared clone in the copy, not two.
            var cloneProducts = new Dictionary<SettleOfProduct, SettleOfProduct>();

            #region 套餐商品

            r.PackageProductGroups = new List<PackageProductGroup>();
            foreach (var group in product.PackageProductGroups)
            {
                var cloneGroup = group.Copy();
                cloneGroup.PackageProducts = new List<SettleOfProduct>();

                foreach (var p in group.PackageProducts)
                {
                    // Recursive, so nested package products are copied all the way down.
                    var cloneProduct = p.CopyProduct();
                    cloneGroup.PackageProducts.Add(cloneProduct);
                    // Dictionary.Add throws ArgumentException if the same key turns up again in
                    // another group.
                    cloneProducts.Add(p, cloneProduct);
                }

                r.PackageProductGroups.Add(cloneGroup);
            }

            #endregion

            #region 配置商品

            r.PackageProducts = new List<SettleOfProduct>();
            foreach (var p in product.PackageProducts)
            {
                // Entries already cloned through a group are reused; only products found in no
                // group get a fresh copy.
                if (cloneProducts.ContainsKey(p))
                    r.PackageProducts.Add(cloneProducts[p]);
                else
                    r.PackageProducts.Add(p.CopyProduct());
            }

            #endregion

            return r;
        }

        /// <summary>
        /// 获取标签要显示的内容集合。
        /// </summary>
        /// <param name="product"></param>
        /// <returns>返回一个标签要显示内容的集合。</returns>
        public static List<string> GetLabels(this SettleOfProduct product)
        {
            var result = new List<string>();
            // Null input, or a line with no Product, yields an empty list rather than an
            // exception.
            if (product == null)
                return result;

            var p = product.Product;
            if (p == null)
                return result;

            #region 规格

            if (!string.IsNullOrEmpty(p.Specs))
                result.Add(p.Specs);

            #endregion

            #region 口味

            foreach (var taste in product.Tastes)
            {
                if (string.IsNullOrEmpty(taste.Name))
                    continue;

                // A taste with a positive price gets it as a suffix; a taste "Spicy" at 2.5
                // becomes "Spicy￥2.5", and a free taste shows only its name.
                var sb = new StringBuilder(taste.Name);
                if (taste.Price > 0)
                    sb.Append(taste.Price.ToString("￥0.##"));

                result.Add(sb.ToString());
            }

            #endregion

            #region 商品推荐价

            // Each reference price is added only when it is set and positive; "0.##" keeps at most
            // two decimals, so 12.5 prints as "12.5".
            if (p.UnitPriceOfMinimum.HasValue && p.UnitPriceOfMinimum.Value > 0)
                result.Add("最低价：￥" + p.UnitPriceOfMinimum.Value.ToString("0.##"));
            if (p.DiscountOfMinimum.HasValue && p.DiscountOfMinimum.Value > 0)
                result.Add("最低折：" + p.DiscountOfMinimum.Value.ToString("0.###折"));
            if (p.UnitPriceOfMember.HasValue && p.UnitPriceOfMember.Value > 0)
                result.Add("会员价：￥" + p.UnitPriceOfMember.Value.ToString("0.##"));

            #endregion

            #region 套餐商品

            // Only products of type 2 list their package members, and empty member names are
            // skipped.
            if (p.ProductType == 2)
            {
                var names = from q in product.PackageProducts
                            select q.Product.Name;
                foreach (var name in names)
                {
                    if (string.IsNullOrEmpty(name))
                        continue;
                    result.Add(name);
                }
            }

            #endregion

            return result;
        }

        /// <summary>
        /// 转换为远程存储格式的数据。
        /// </summary>
        /// <param name="product">明细商品。</param>
        /// <returns>返回远程存储格式。</returns>
        public static order_product ToOrderProduct(this SettleOfProduct product, SettleOfOrder order, bool isPlaceOrder = false, decimal factor = 1)
        {
            var p = product.Product;

            // The base fields come from ToSvProduct; the sections below then overwrite or add the
            // line-specific values.
            var op = p.ToSvProduct().Copy<sv_product, order_product>();

            #region 套餐商品

            // Each package member becomes a JSON object carrying its printer, category, required
            // flag, quantity, add-on price and group id, plus the member's own taste list.
            var weakList = new JArray();
            foreach (var ip in product.PackageProducts)
            {
                var dp = ip.Product;

                var item = new JObject
                {
                    { "product_list_id", dp.OnlineId },
                    { "sv_p_name", dp.Name },
                    { "sv_printer_ip", dp.PrinterIp },
                    { "sv_printer_port", dp.PrinterPort },
                    { "productcategory_id", dp.CategoryIdOfFirst },
                    { "is_required", ip.IsRequired },
                    { "product_number", ip.QuantityOfBuy.ToString("0") },
                    { "add_price", ip.UnitPriceOfAddPrice },
                    { "groupingid", ip.GroupId }
                };

                var tasteWeakList = new JArray();
                // Member tastes are written out whatever their Type, unlike the top-level split
                // below.
                foreach (var taste in ip.Tastes)
                {
                    tasteWeakList.Add(new JObject
                    {
                        { "sv_taste_id", taste.OnlineId },
                        { "Name", taste.Name },
                        { "Price", taste.Price },
                        { "sv_taste_data_type", taste.Type },
                    });
                }
                item.Add("listTaste", tasteWeakList);

                weakList.Add(item);
            }
            ((sv_product)op).combination_new = JsonConvert.SerializeObject(weakList);

            #endregion

            #region 厨房打印机

            // KitchenPrinter is set only when the product has a printer id or a printer IP;
            // otherwise whatever value ToSvProduct gave it is kept.
            if (
                p.PrinterId != default(long) ||
                !string.IsNullOrEmpty(p.PrinterIp))
            {
                var printers =
                    new JArray
                        {
                            new JObject
                                {
                                    {"sv_printer_id", p.PrinterId},
                                    {"sv_printer_ip", p.PrinterIp},
                                    {"sv_printer_port", p.PrinterPort}
                                }
                        };
                op.KitchenPrinter = JsonConvert.SerializeObject(printers);
            }

            #endregion

            #region 口味

            var tastes = new JArray();
            // Type 0 tastes go to ProductTasteJson.
            foreach (var taste in product.Tastes.Where(q => q.Type == 0))
            {
                tastes.Add(new JObject
                {
                    { "sv_taste_id", taste.OnlineId },
                    { "Name", taste.Name },
                    { "Price", taste.Price },
                    { "sv_taste_data_type", taste.Type }
                });
            }
            op.ProductTasteJson = JsonConvert.SerializeObject(tastes);

            #endregion

            #region 加价

            var chargings = new JArray();
            // Types 1 and 2 go together to CateringChargingJson, so a type 3 entry appears in
            // neither JSON string.
            foreach (var taste in product.Tastes.Where(q => q.Type == 1 || q.Type == 2))
            {
                chargings.Add(new JObject
                {
                    { "sv_taste_id", taste.OnlineId },
                    { "Name", taste.Name },
                    { "Price", taste.Price },
                    { "sv_taste_data_type", taste.Type }
                });
            }
            op.CateringChargingJson = JsonConvert.SerializeObject(chargings);

            #endregion

            #region 口味2

            op.ProductTasteList = new List<OrderProductTasteModel>();
            // Unlike the two JSON strings, this list takes every taste regardless of Type.
            foreach (var taste in product.Tastes)
            {
                op.ProductTasteList.Add(new OrderProductTasteModel
                {
                    sv_taste_id = (int)taste.OnlineId,
                    sv_taste_price = taste.Price.ToObject<double>(),
                    sv_taste_data_name = taste.Name,
                    sv_taste_data_type = taste.Type,
                    product_id = (int)p.OnlineId,
                });
            }

            #endregion

            #region 只可拓展在远程服务端

            op.sv_catering_grade = order.TableName;     // 远程服务端无[桌台]变量。

            #endregion

            #region 基本属性

            op.product_name = p.Name;
            ((sv_product)op).product_price = p.UnitPriceOfOriginal;
            // When placing an order the discount is scaled by 10, so 0.85 becomes 8.5; both
            // discount fields get the same value, rounded to four places.
            op.product_discount_new = op.product_discount = Math.Round(isPlaceOrder ? (product.Discount * 10) : product.Discount, 4);
            // The quantity is written into both the count field and the weight field.
            op.product_num = op.sv_p_weight = product.QuantityOfBuy.ToObject<double>();

            op.isBarCode = product.IsByBarCode;
            op.new_add = product.IsNew;
            op.order_stutia = product.Status;
            op.sv_return_status = product.StatusOfReturn;
            op.order_stutia = product.StatusOfReturn;
            op.sv_is_rouse = product.StatusOfCallUp;

            op.wt_nober = product.SerialNo;

            op.sv_without_product_id = product.WithoutListProductId;
            op.sv_without_list_id = product.WithoutListId;

            op.sv_is_packing = product.IsUnpack;
            op.sv_packing_unitprice = product.UnitPriceOfUnpack;
            op.sv_product_is_give = product.IsGift;
            op.sv_is_cross_food = product.IsCross;

            op.sv_service_fee_type = product.TypeOfServiceFee;
            op.sv_remark = product.Remarks;
            // A line with no OrderTime is stamped with the current local time.
            op.order_datetime = product.OrderTime.HasValue ? product.OrderTime.Value : DateTime.Now;

            op.product_unitprice = Math.Round(product.UnitPriceOfSales, 4);
            // factor scales the total except for gifts and lines whose StatusOfReturn is 2; with
            // TotalOfSales 100 and factor 0.9 the stored total is 90.
            op.product_total = Math.Round((product.IsGift || product.StatusOfReturn == 2) ? product.TotalOfSales : (product.TotalOfSales * factor), 4);
            op.sv_taste_total_money = op.sv_product_tasteprice = product.TotalOfTaste;
            op.sv_taste_single_money = product.UnitPriceOfTaste;

            #endregion

            #region 只有本地库有这些列

            // Per-type totals are the summed prices times the quantity; two type 1 entries at 1
            // and 2 with quantity 3 give a charging total of 9.
            op.ProductTasteTotalMoney = product.Tastes.Where(q => q.Type == 0).Sum(q => q.Price) * product.QuantityOfBuy;
            op.ProductChargingTotalMoney = product.Tastes.Where(q => q.Type == 1).Sum(q => q.Price) * product.QuantityOfBuy;
            op.ProductSpecTotalMoney = product.Tastes.Where(q => q.Type == 2).Sum(q => q.Price) * product.QuantityOfBuy;
            op.ProductPackTotalMoney = product.Tastes.Where(q => q.Type == 3).Sum(q => q.Price) * product.QuantityOfBuy;

            #endregion

            return op;
        }
    }
}
