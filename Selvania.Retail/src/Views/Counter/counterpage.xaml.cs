/*
 * Checkout screen for retail sales. Products arrive from the product panel command or from the
 * cart search box. SelectProduct decides how each becomes a SettleOfProduct: a new-product popup,
 * a package selection popup, a weight from a barcode, the scale or a weighting popup, a spec
 * popup, or a direct add. PrevAddProduct then merges the product into the current order or appends
 * it. LoadOrder and Reset keep the controller, the cart, the optional secondary screen and the
 * settle panel in step; hiding the page resets it and showing it reloads settings and top-level
 * categories.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Retail.ViewModels.Counter;
using Selvania.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Selvania.Retail.Views.Counter
{
    public sealed partial class CounterPage : UserControl, ICounter
    {
        CounterPageController controller;
        /// <summary>
        /// Obtained in Init, which the constructor calls, so it is set before any product can be
        /// selected.
        /// </summary>
        IScalesReader scalesReader;
        ISettle settle;

        /// <summary>
        /// settle is the settlement panel that LoadOrder and Reset drive, and its Member supplies
        /// the member discount in SelectProduct.
        /// </summary>
        public CounterPage(ISettle settle)
        {
            InitializeComponent();
            this.settle = settle;
            controller = new CounterPageController();
            controller.Attach(this);
            Init();
        }

        public SettleOfOrder Order
        {
            get { return controller.Order; }
        }

        public CateringTable Table => null;

        public void LoadTable(CateringTable table)
        {
        }

        /// <summary>
        /// 结账完成，开新单
        /// </summary>
        public void Settled()
        {
            // Settled calls LoadOrder with no order, which resets everything and leaves the settle
            // panel closed.
            LoadOrder();
        }

        /// <summary>
        /// 加载订单
        /// </summary>
        /// <param name="order"></param>
        public void LoadOrder(SettleOfOrder order = null)
        {
            // Reset runs first so every view is cleared before the new order is pushed to it. Each
            // view then receives the controller's Order rather than the argument.
            Reset();
            controller.LoadOrder(order);
            main_left.LoadOrder(Order);
            if (Global.Setting.HasSecondaryScreen)
                Global.Ioc<ISecondaryScreen>().LoadOrder(Order);
            settle.LoadOrder(Order);
            // The settle panel opens only when an existing order is passed in; with null it stays
            // closed.
            if (order == null)
                settle.Close();
            else settle.Show();
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            // Reset also closes the settle panel, so hiding the page and every LoadOrder call
            // leave it closed until an order is shown.
            controller.Reset();
            main_left.Reset();
            if (Global.Setting.HasSecondaryScreen)
                Global.Ioc<ISecondaryScreen>().Reset();
            settle.Reset();
            settle.Close();
        }

        #region Event Handler

        void Init()
        {
            this.ExecuteWhenLoaded(OnLoaded);
            IsVisibleChanged += OnIsVisibleChanged;
            // The cart's search callback is routed to Search below, so text entered there goes
            // through product lookup.
            main_left.Search = Search;
            category_first.Selected += OnCategorySelectedOfFirst;
            category_first.SelectedAll += OnCategorySelectedAllOfFirst;
            category_first.Add += OnCategoryAddOfFirst;
            category_second.Add += OnCategoryAddOfSecond;
            category_second.Selected += OnCategorySelectedOfSecond;
            // Toggling the print switch writes the PrintWhenSettle flag to local config at once;
            // OnLoaded reads it back with a default of true.
            switch_print.OnIsCheckChanging = flag =>
            Global.Ioc<ILocalConfigManager>().UpdateIsEnabled("Print", "PrintWhenSettle", flag);
            scalesReader = Global.Ioc<IScalesReader>();
        }

        void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing the page reloads config and categories; hiding it resets the current order
            // and all views.
            if ((bool)e.NewValue)
                OnLoaded();
            else Reset();
        }

        void OnLoaded()
        {
            var config = Global.Ioc<ILocalConfigManager>();
            switch_print.IsChecked = config.IsEnabled("Print", "PrintWhenSettle", true);
            // The boolean ProductCategoryIsMoreLine setting (default false) is converted to an int
            // and used as the Mode of both category bars.
            category_first.Mode = category_second.Mode = config.IsEnabled("ReceptionCashierSet", "ProductCategoryIsMoreLine", false).ToObject<int>();
            // Only enabled top-level categories (ParentId 0) are offered here; the refresh after
            // adding a category also drops deleted ones.
            category_first.Categorys = Global.Setting.ProductCategories.Where(q => q.ParentId == 0 && q.IsEnabled).ToList();
        }

        void OnCategorySelectedAllOfFirst()
        {
            // Choosing all clears the second bar and sets its id to -1, then both bar ids go to
            // the product panel.
            category_second.Categorys = new List<ProductCategory>();
            category_second.CategoryId = -1;
            panel.CategoryIdOfFirst = category_first.CategoryId;
            panel.CategoryIdOfSecond = category_second.CategoryId;
        }

        void OnCategorySelectedOfFirst(ProductCategory category)
        {
            // The second bar gets the non-deleted children of the chosen category. Its id resets
            // to -1 so no stale child id from the previous first-level choice reaches the panel.
            category_second.Categorys = Global.Setting.ProductCategories.Where(q => q.ParentId == category.OnlineId && !q.IsDeleted).ToList();
            category_second.CategoryId = -1;
            panel.CategoryIdOfFirst = category_first.CategoryId;
            panel.CategoryIdOfSecond = category_second.CategoryId;
        }

        void OnCategorySelectedOfSecond(ProductCategory category)
        {
            panel.CategoryIdOfFirst = category_first.CategoryId;
            panel.CategoryIdOfSecond = category_second.CategoryId;
        }

        void OnCategoryAddOfFirst()
        {
            // Both add handlers check the salesclerk's CanAddCategory permission before opening
            // the popup.
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfCommodity.CanAddCategory)
            {
                PromptHelper.Show(Msg.NoPermission);
                return;
            }
            var popup = Global.Ioc<INewCategory>();
            popup.Confirmed = a =>
            {
                category_first.Categorys = Global.Setting.ProductCategories.Where(q => q.ParentId == 0 && q.IsEnabled && !q.IsDeleted).ToList();
            };
            popup.Show();
        }

        void OnCategoryAddOfSecond()
        {
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfCommodity.CanAddCategory)
            {
                PromptHelper.Show(Msg.NoPermission);
                return;
            }
            var popup = Global.Ioc<INewCategory>();
            // Depth 2 with ParentId set to the selected first-level id creates the category under
            // it. After confirmation the second bar is refilled from the current settings.
            popup.Depth = 2;
            popup.ParentId = category_first.CategoryId;
            popup.Confirmed = a =>
            {
                category_second.Categorys = Global.Setting.ProductCategories.Where(q => q.ParentId == category_first.CategoryId && !q.IsDeleted).ToList();
            };
            popup.Show();
        }

        void ProductSelected_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // A parameter that is not a Product becomes null, which SelectProduct treats as a
            // request to create a new product.
            var product = e.Parameter as Product;
            SelectProduct(product);
        }

        #endregion Event Handler

        #region Select Product

        /// <summary>
        /// 选择商品
        /// </summary>
        /// <param name="_product"></param>
        void SelectProduct(Product _product, string search = null)
        {
            // A null product or OnlineId 0 opens the new-product popup with CanNoSave set. A
            // completed product with OnlineId -1 is added by recursing into SelectProduct, while
            // any other id only refreshes the panel.
            if (_product == null || _product.OnlineId == 0)
            {
                var popup = Global.Ioc<INewProduct>();
                popup.CanNoSave = true;
                popup.Completed = n =>
                {
                    if (n.OnlineId == -1)
                    {
                        SelectProduct(n);
                    }
                    else panel.Refresh();
                };
                popup.Show();
                return;
            }
            // A deleted product is refused, and the panel is refreshed so it reloads its products.
            if (_product.IsDeleted)
            {
                PromptHelper.Show(Common.Msg.NotExistedOrDeleted);
                panel.Refresh();
                return;
            }

            // A factor of 1 is passed when GetDiscount returns null for the current member.
            var discount = _product.GetDiscount(settle.Member);
            var product = _product.ToSettleOfProduct(discountOfMember: discount == null ? 1 : discount.Value);
            product.IsNew = true;
            // Any non-empty search marks the line as added by barcode; SelectProduct receives a
            // search string only from Search when exactly one product matches.
            product.IsByBarCode = !string.IsNullOrEmpty(search);
            // A weight barcode is 13 characters long, with characters 2 to 6 equal to the
            // product's ProductNo.
            var isBarCodeOfWeight = !string.IsNullOrEmpty(search) && search.Length == 13 && search.Substring(2, 5) == _product.ProductNo;
            if (_product.ProductType == 2)
            {
                var isNeedChoose = false;
                // The required children of every group are preselected and added. isNeedChoose
                // becomes true when a selectable group's required children fall short of its
                // SelectedCount, for example 1 required child in a group needing 2.
                foreach (var item in product.PackageProductGroups)
                {
                    if (item.Type == 0)
                    {
                        foreach (var subProduct in item.PackageProducts)
                        {
                            if (subProduct.IsRequired)
                            {
                                subProduct.IsSelected = true;
                                product.PackageProducts.Add(subProduct);
                            }
                        }
                    }
                    else
                    {
                        var requiredCount = 0;
                        foreach (var subProduct in item.PackageProducts)
                        {
                            if (subProduct.IsRequired)
                            {
                                subProduct.IsSelected = true;
                                product.PackageProducts.Add(subProduct);
                                requiredCount++;
                            }
                        }
                        if (requiredCount < item.SelectedCount) isNeedChoose = true;
                    }
                }
                // Stock is checked with only the required children before any popup opens.
                var ir = Global.Ioc<IInventoryManager>().CanBuy(product, product.QuantityOfBuy);
                if (!ir.IsSucc)
                {
                    PromptHelper.Show(ir.Msg);
                    return;
                }
                if (isNeedChoose)
                {
                    var detail = Global.Ioc<IProductPackageDetail>();
                    detail.Product = product;
                    detail.IsInCart = false;
                    detail.Confirmed = p =>
                    {
                        // Packages, whether chosen in the popup or added directly, are appended as
                        // their own line and never merged through PrevAddProduct.
                        Order.Products.Add(p);
                    };
                    detail.Show();
                    return;
                }
                Order.Products.Add(product);
                return;
            }
            if (_product.PricingMethod == 1)
            {
                if (isBarCodeOfWeight)
                {
                    // Characters 7-9 and 10-11 form the amount around a decimal point. For
                    // "2012345012340" with ProductNo "12345" the amount is 012.34, and at a unit
                    // price of 6.17 QuantityOfBuy becomes 12.34 / 6.17 = 2.00. An amount of zero
                    // adds nothing.
                    var totalMoney = string.Join(".", search.Substring(7, 3), search.Substring(10, 2)).ToObject<double>();
                    if (totalMoney > 0)
                    {
                        product.QuantityOfBuy = Math.Round(totalMoney / _product.UnitPriceOfOriginal, 2);
                        product.CalculatePrice();
                        PrevAddProduct(product);
                    }
                    return;
                }
                // A scale status of 1 with a positive weight takes the reading as the quantity.
                // Otherwise the weighting popup asks for it and checks stock for each entered
                // weight through Verify.
                if (scalesReader.Status == 1 && scalesReader.Weight > 0)
                {
                    product.QuantityOfBuy = scalesReader.Weight;
                    product.CalculatePrice();
                    PrevAddProduct(product);
                    return;
                }
                var detail = Global.Ioc<IProductWeighting>();
                detail.Product = product;
                detail.Verify = w => Global.Ioc<IInventoryManager>().CanBuy(product.Product.OnlineId, w);
                detail.Confirmed = PrevAddProduct;
                detail.Show();
                return;
            }
            // Search sets CanChooseSpec when the product has a taste of Type 2. Such products open
            // the spec popup; all others go straight to PrevAddProduct.
            if (_product.CanChooseSpec)
            {
                var detail = Global.Ioc<IProductDetail>();
                detail.Product = product;
                detail.Confirmed = PrevAddProduct;
                detail.Show();
                return;
            }
            PrevAddProduct(product);
        }

        void PrevAddProduct(SettleOfProduct product)
        {
            // Lines merge when the OnlineId matches and is positive. For non-positive ids such as
            // the -1 used by unsaved and no-code products, the name and original unit price must
            // also match. Two no-code items at 5.00 merge into one line with quantities added and
            // the price recalculated, while one at 5.00 and one at 6.00 stay apart.
            var p = Order.Products.FirstOrDefault(q => q.Product.OnlineId == product.Product.OnlineId && (q.Product.OnlineId > 0 ||
                (q.Product.Name == product.Product.Name && q.Product.UnitPriceOfOriginal == product.Product.UnitPriceOfOriginal)));
            if (p == null)
                Order.Products.Add(product);
            else
            {
                p.QuantityOfBuy += product.QuantityOfBuy;
                p.CalculatePrice();
            }
        }

        void Search(string search)
        {
            // An empty search sets the first bar to -1 and runs the select-all path.
            if (string.IsNullOrEmpty(search))
            {
                category_first.CategoryId = -1;
                OnCategorySelectedAllOfFirst();
                return;
            }
            var products = Global.Ioc<IProductManager>().SearchFromGlobal(-1, -1, search);
            if (products.Count == 0)
            {
                var price = 0d;
                // With no match, a number above 0 and up to 100 becomes a no-code product at that
                // price. For example "12.5" adds one at 12.50, while "12345678" is over 100 and
                // falls to the barcode check.
                if (double.TryParse(search, out price) && price > 0 && price <= 100)
                {
                    var product = new Product() { OnlineId = -1, Name = "无码商品", UnitPriceOfOriginal = price };
                    SelectProduct(product);
                    return;
                }
                // Otherwise 8 to 21 letters, digits, spaces or hyphens are treated as a barcode
                // and open the new-product popup after GetProductInfoByBarCode; anything else
                // reports not found.
                if (Regex.IsMatch(search, @"^[a-zA-Z\d\s\-]{8,21}$"))
                {
                    var popup = Global.Ioc<INewProduct>();
                    popup.CanNoSave = true;
                    popup.GetProductInfoByBarCode(search);
                    popup.Completed = n =>
                    {
                        if (n.OnlineId == -1)
                        {
                            SelectProduct(n);
                        }
                        else panel.Refresh();
                    };
                    popup.Show();
                    return;
                }
                PromptHelper.Show(Common.Msg.NotExisted);
                return;
            }

            foreach (var item in products)
            {
                // Only products with an entry in the taste settings get CanChooseSpec set here.
                if (Global.Setting.Tastes.ContainsKey(item.OnlineId))
                {
                    var tastes = Global.Setting.Tastes[item.OnlineId];
                    item.CanChooseSpec = tastes.Any(q => q.Type == 2);
                }
            }
            // A single match is selected at once with the search text, which enables the
            // weight-barcode path. Several matches set both category ids to -2 and render the list
            // in the panel.
            if (products.Count == 1) SelectProduct(products[0], search);
            else
            {
                category_first.CategoryId = -2;
                category_second.CategoryId = -2;
                panel.Products = products;
                panel.RenderProduct();
            };
        }

        #endregion Select Product
    }
}
