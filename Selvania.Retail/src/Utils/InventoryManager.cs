/*
 * Checks and updates product stock held in the shared `Global.Setting.Products` list.
 * `CanInventory` decides whether a product's stock is tracked at all. Sale and return entry points
 * send a settled line through `SetInventory`, which splits a package into its children before the
 * private `SetInventoryOfSettle` subtracts from `QuantityOfStock`. `CanBuy` adds the quantity
 * already in the current counter order to the requested amount and compares the total with stock,
 * falling back to auto-unboxing where that is enabled. The package overload of `CanBuy` runs the
 * same check on each child.
 */
using System.Linq;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Common;
using Selvania.Common.Extension;

namespace Selvania.Retail.Utils
{
    public sealed class InventoryManager : IInventoryManager
    {
        public bool CanInventory(long productId)
        {
            // A false result here also makes `CanBuy` succeed with no `Data`, so such products are
            // never limited by stock.
            if (productId <= 0 || Global.Setting.IgnoreStock) return false;
            var s_product = Global.Setting.Products.FirstOrDefault(p => p.OnlineId == productId);
            // Only products found in the list with `CategoryType` 0 are tracked.
            if (s_product == null || s_product.CategoryType != 0) return false;
            if (s_product.ProductType == (int)ProductType.PACKAGE)
            {
                var packageProducts = s_product.GetPackageProducts();
                if (packageProducts.Count == 0) return false;
                foreach (var product in packageProducts)
                {
                    // A package is tracked if any child is tracked; the child carrying the
                    // package's own id is skipped so it cannot recurse into itself.
                    if (product.Product.OnlineId == productId) continue;
                    if (CanInventory(product.Product.OnlineId)) return true;
                }
                return false;
            }
            return true;
        }

        public void SetInventoryOfSettle(SettleOfProduct product)
        {
            if (!(product != null && product.Product != null) || !(product.Product.OnlineId > 0)) return;
            // The bought quantity is passed as a positive count, which is later subtracted, so a
            // sale lowers stock.
            SetInventory(product, product.QuantityOfBuy);
        }

        public void SetInventoryOfReturn(SettleOfProduct product, bool isCancel = false)
        {
            if (!(product != null && product.Product != null) || !(product.Product.OnlineId > 0)) return;
            // A return passes a negative count, so returning 3 adds 3 to stock; with `isCancel`
            // the count stays positive, so undoing a return removes that stock again.
            double amount = product.QuantityOfBuy * (isCancel ? 1 : -1);
            SetInventory(product, amount);
        }

        private void SetInventory(SettleOfProduct product, double count)
        {            
            if (!(product != null && product.Product != null) || !(product.Product.OnlineId > 0)) return;
            var s_product = product.Product;
            if (s_product.ProductType == (int)ProductType.PACKAGE)
            {
                // Only the children's stock changes, never the package's own, and each child
                // amount is scaled: 2 packages of 6 units take 12 from the child.
                foreach (var product_child in product.PackageProducts)
                {
                    var s_product_child = Global.Setting.Products.FirstOrDefault(q => q.OnlineId == product_child.Product.OnlineId);
                    if (s_product_child == null) continue;
                    var amount_ = product_child.QuantityOfBuy * count;
                    SetInventoryOfSettle(s_product_child.OnlineId, amount_);
                }
                return;
            }
            SetInventoryOfSettle(s_product.OnlineId, count);
        }

        private void SetInventoryOfSettle(long productId, double count)
        {
            // A zero count is a no-op. Ids that are missing from the list, or whose `CategoryType`
            // is not 0, are ignored like in `CanInventory`.
            if (count == 0) return;
            var s_product = Global.Setting.Products.FirstOrDefault(q => q.OnlineId == productId);
            if (s_product == null || s_product.CategoryType != 0) return;
            s_product.QuantityOfStock -= count;
        }

        /// <summary>
        /// 可卖商品总量
        /// </summary>
        public ResultInfo<double?> CanBuy(long productId, double num = 0)
        {
            // `IsSucc` starts false, so every return below that doesn't set it reports a failure.
            var ret = new ResultInfo<double?>();
            if (!CanInventory(productId))
            {
                ret.IsSucc = true;
                return ret;
            }
            // `CanInventory` returned true, so this lookup cannot be null.
            var s_product = Global.Setting.Products.FirstOrDefault(q => q.OnlineId == productId);

            // 当前订单中购买商品数量+包装商品数量
            var order_count = num;
            var order = Global.Ioc<ICounter>().Order;
            if (order != null)
            {
                foreach (var product in order.Products)
                {
                    var s_product_buy = product.Product;
                    // product 本身一致
                    if (s_product_buy.OnlineId == productId)
                        order_count += product.QuantityOfBuy;
                    else if (s_product_buy.ProductType == (int)ProductType.PACKAGE)
                    {
                        foreach (var product_child in product.PackageProducts)
                        {
                            if (product_child.Product.OnlineId == productId)
                                order_count += product_child.QuantityOfBuy * product.QuantityOfBuy;
                        }
                    }
                }
            }

            if (s_product.QuantityOfStock < order_count)
            {
                var is_toolow = false;
                if (s_product.ProductType == (int)ProductType.NORMAL)
                {
                    is_toolow = true;
                }
                else if (!Global.Setting.IsAutoUnbox || string.IsNullOrEmpty(s_product.PackageProductsJson))
                {
                    is_toolow = true;
                }
                else
                {
                    var packageProducts = s_product.GetPackageProducts();
                    if (packageProducts.Count == 0)
                    {
                        is_toolow = true;
                    }
                    else
                    {
                        // 一般一个商品被包装在同一个包装下
                        var product_child = packageProducts[0];
                        // Only the first package entry is used, and a container whose id equals
                        // this product is excluded.
                        var s_product_child = Global.Setting.Products.FirstOrDefault(q => q.OnlineId == product_child.Product.OnlineId && q.OnlineId != productId);
                        if (s_product_child == null)
                        {
                            is_toolow = true;
                        }
                        else
                        {
                            // [拆箱商品库存 * 拆箱入库数量] + 商品自身库存
                            var total = s_product_child.QuantityOfStock * product_child.QuantityOfBuy + s_product.QuantityOfStock;
                            if (total < order_count)
                            {
                                ret.Msg = "不能大于库存数量：" + total;
                                ret.Data = total;
                                return ret;
                            }
                            else
                            {
                                ret.Msg = "自动拆箱";
                                is_toolow = false;
                            }
                        }
                    }
                }
                if (is_toolow)
                {
                    // The failure reports the current stock as the limit.
                    ret.Msg = "不能大于库存数量：" + s_product.QuantityOfStock;
                    ret.Data = s_product.QuantityOfStock;
                    return ret;
                }
            }
            else
            {
                // `Data` is the raw stock, not stock minus the order count.
                ret.Data = s_product.QuantityOfStock;
            }
            ret.IsSucc = true;
            return ret;
        }

        /// <summary>
        /// 可卖出数量
        /// </summary>
        public ResultInfo<double?> CanBuy(SettleOfProduct product, double num = 0)
        {
            var s_product = product.Product;
            // Non-package products delegate directly to the id-based check.
            if (s_product.ProductType != (int)ProductType.PACKAGE) return CanBuy(s_product.OnlineId, num);
            var ret = new ResultInfo<double?>();
            foreach (var subproduct in product.PackageProducts)
            {
                var s_subproduct = subproduct.Product;
                // Each child is checked for num times its per-package quantity; the first failing
                // child's result is returned unchanged.
                var rst = CanBuy(s_subproduct.OnlineId, num * subproduct.QuantityOfBuy);
                if (!rst.IsSucc) return rst;
                // `Data` keeps the smallest child figure. A null child `Data` never replaces a
                // value, so the result is null only if every child returned null.
                if (!ret.Data.HasValue || (rst.Data.HasValue && rst.Data.Value < ret.Data.Value))
                    ret.Data = rst.Data;
            }
            ret.IsSucc = true;
            return ret;
        }
    }
}
