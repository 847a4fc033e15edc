/*
 * Keeps stock and sell-out counts for products in the cached product list in
 * Global.Setting.Products. Settling a sale subtracts quantities, and a return adds them back.
 * CanBuy checks a requested quantity, plus what the current order already holds, against those
 * counts. Products with ProductType 2 are packages and are expanded into their child products,
 * each scaled by its quantity. Counts change only in memory.
 */
using System;
using System.Linq;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Catering.Utils
{
    public sealed class InventoryManager : IInventoryManager
    {
        /// <summary>
        /// A product is tracked only if it has a positive id, is in the cache and has CategoryType
        /// 0. Of those, products with IsMinqing are tracked even when IgnoreStock is on. Others are
        /// tracked only while IgnoreStock is off.
        /// </summary>
        public bool CanInventory(long productId)
        {
            if (productId <= 0)
            {
                return false;
            }

            var product = Global.Setting.Products.FirstOrDefault(p => p.OnlineId == productId);

            if (product == null || product.CategoryType != 0)
            {
                return false;
            }

            return product.IsMinqing || !Global.Setting.IgnoreStock;
        }

        /// <summary>
        /// Only lines marked IsNew are deducted, so lines already settled are not deducted twice.
        /// </summary>
        public void SetInventoryOfSettle(SettleOfProduct product)
        {
            if (product == null || !product.IsNew || product.Product == null || product.Product.OnlineId <= 0)
            {
                return;
            }

            SetInventory(product, product.QuantityOfBuy);
        }

        /// <summary>
        /// A plain return passes a negative count, so the subtraction adds stock back. Example:
        /// returning 2 gives a count of −2 and the stock rises by 2. With isCancel, the positive
        /// quantity is deducted instead.
        /// </summary>
        public void SetInventoryOfReturn(SettleOfProduct product, bool isCancel = false)
        {
            if (product == null || product.Product == null || product.Product.OnlineId <= 0)
            {
                return;
            }

            var count = product.QuantityOfBuy * (isCancel ? 1 : -1);
            SetInventory(product, count);
        }

        /// <summary>
        /// 设置库存、沽清
        /// </summary>
        private void SetInventory(SettleOfProduct product, double count)
        {
            if (product == null || product.Product == null || product.Product.OnlineId <= 0)
            {
                return;
            }

            var p = product.Product;

            // A package line adjusts each child by the child quantity times the line count.
            // Example: a line of 3 packages with a child quantity of 2 changes that child by 6.
            // Children missing from the cache are skipped, and the package itself is never
            // adjusted.
            if (p.ProductType == 2)
            {
                foreach (var product_child in product.PackageProducts)
                {
                    var product2 = Global.Setting.Products.FirstOrDefault(q => q.OnlineId == product_child.Product.OnlineId);

                    if (product2 == null)
                    {
                        continue;
                    }

                    var num = product_child.QuantityOfBuy * count;

                    SetInventoryOfSettle(product2.OnlineId, num);
                }
                return;
            }

            SetInventoryOfSettle(p.OnlineId, count);
        }

        // 减库存
        private void SetInventoryOfSettle(Int64 productId, double count)
        {
            // A zero count returns early. Only CategoryType 0 products are changed, and
            // IgnoreStock is not consulted, so stock still falls while stock checks are off.
            if (count == 0)
            {
                return;
            }

            var product = Global.Setting.Products.FirstOrDefault(q => q.OnlineId == productId);

            if (product == null || product.CategoryType != 0)
            {
                return;
            }

            product.QuantityOfStock -= count;

            // Sell-out products lose both counts, so QuantityOfMinqing falls alongside
            // QuantityOfStock.
            if (product.IsMinqing)
            {
                product.QuantityOfMinqing -= count;
            }
        }

        // 目前库存还能下单数量为：
        public ResultInfo<double?> CanBuy(Int64 productId, double num = 0)
        {
            var resultInfo = new ResultInfo<double?>();

            // Untracked products succeed with Data left null, which means no limit.
            if (!CanInventory(productId))
            {
                resultInfo.IsSucc = true;

                return resultInfo;
            }

            var product = Global.Setting.Products.FirstOrDefault(q => q.OnlineId == productId);
            // The total starts from the requested amount and adds what the current order's new
            // lines already take. Example: num 1, a new line of 2 of the product, and a new line
            // of 3 packages each holding 2 of it gives 1 + 2 + 6 = 9.
            var num2 = num;
            var order = Global.Ioc<ICounter>().Order;

            // 遍历菜单记录
            if (order != null)
            {
                foreach (var area in order.Products)
                {
                    if (!area.IsNew)
                    {
                        continue;
                    }

                    var product2 = area.Product;

                    if (product2.OnlineId == productId)
                    {
                        num2 = num2 + area.QuantityOfBuy;
                        continue;
                    }

                    if (product2.ProductType != 2)
                    {
                        continue;
                    }

                    foreach (var p in area.PackageProducts)
                    {
                        if (p.Product.OnlineId == productId)
                        {
                            num2 = num2 + p.QuantityOfBuy * area.QuantityOfBuy;
                        }
                    }
                }
            }

            // The sell-out count takes precedence: when IsMinqing is set, stock is not checked. On
            // failure, IsSucc is not set to true, and Data holds the remaining count.
            if (product.IsMinqing)
            {
                if (product.QuantityOfMinqing < num2)
                {
                    resultInfo.Msg = "不能大于沽清数量：" + product.QuantityOfMinqing;
                    resultInfo.Data = product.QuantityOfMinqing;

                    return resultInfo;
                }

                resultInfo.Msg = "沽清";
                resultInfo.Data = product.QuantityOfMinqing;
            }
            else if (!Global.Setting.IgnoreStock)
            {
                if (product.QuantityOfStock < num2)
                {
                    resultInfo.Msg = "不能大于库存数量：" + product.QuantityOfStock;
                    resultInfo.Data = product.QuantityOfStock;

                    return resultInfo;
                }

                resultInfo.Msg = "库存";
                resultInfo.Data = product.QuantityOfStock;
            }

            resultInfo.IsSucc = true;

            return resultInfo;
        }

        /// <summary>
        /// Non-package lines use the id-based check. For a package, each child is checked with num
        /// times its child quantity, and the first failing child's result is returned.
        /// </summary>
        public ResultInfo<double?> CanBuy(SettleOfProduct product, double num = 0)
        {
            var p = product.Product;

            if (p.ProductType != 2)
            {
                return CanBuy(p.OnlineId, num);
            }

            var resultInfo = new ResultInfo<double?>();

            foreach (var p2 in product.PackageProducts)
            {
                var product2 = p2.Product;

                var tempResult = CanBuy(product2.OnlineId, num * p2.QuantityOfBuy);

                if (!tempResult.IsSucc)
                {
                    return tempResult;
                }

                // Data ends up as the smallest limit among tracked children. It stays null if no
                // child is tracked. The value is a child's own remaining count, not a number of
                // packages.
                if (resultInfo.Data == null || tempResult.Data != null && tempResult.Data < resultInfo.Data)
                {
                    resultInfo.Data = tempResult.Data;
                }
            }

            resultInfo.IsSucc = true;

            return resultInfo;
        }
    }
}
