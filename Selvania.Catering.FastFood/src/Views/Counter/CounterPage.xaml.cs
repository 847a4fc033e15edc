/*
 * Fast-food ordering page that implements ICounter without a table. A CounterPageController holds
 * the current SettleOfOrder, and the page keeps the cart (main_left), an optional secondary screen
 * and the ISettle panel in step with it. The two category bars drive the product panel's filter. A
 * clicked or searched product becomes a SettleOfProduct, which is sent by type (package, weighed
 * or plain) through a dialog, a barcode or a scale reading. Except for packages, it ends in
 * PrevAddProduct, which checks stock before adding it to Order. Search also handles no-hit input,
 * either as an ad-hoc priced item or as a barcode for a new product.
 */
namespace Selvania.Catering.FastFood.Views.Counter
{
    using Selvania.Catering.FastFood.ViewModels.Counter;
    using Selvania.Common;
    using Selvania.Common.Extension;
    using Selvania.DAL;
    using Selvania.Interfaces;
    using Selvania.Interfaces.Enum;
    using Selvania.Model;
    using Selvania.WPF.Controls;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Text.RegularExpressions;

    /// <summary>
    /// CounterPage.xaml 的交互逻辑
    /// 快餐点餐
    /// </summary>
    public sealed partial class CounterPage : UserControl, ICounter
    {
        private CounterPageController controller;
        /// <summary>
        /// The scale reader is resolved once in Init; SelectProduct reads its status and weight for
        /// weighed items.
        /// </summary>
        private IScalesReader scalesReader;
        private ISettle settle;

        public CounterPage(ISettle settle)
        {
            this.InitializeComponent();
            this.settle = settle;
            controller = new CounterPageController();
            controller.Attach(this);

            // Init runs after Attach, so the controller exists before any handler or the Search
            // callback can reach Order.
            Init();
        }

        #region Database
        /// <summary>
        /// 快餐没有桌台
        /// </summary>
        public CateringTable Table { get { return null; } }

        /// <summary>
        /// 操作对象
        /// </summary>
        public SettleOfOrder Order { get { return controller.Order; } }

        #endregion

        #region 订单
        /// <summary>
        /// 加载订单，为空时新开一单
        /// </summary>
        public void LoadOrder(SettleOfOrder order = null)
        {
            // Every load starts from a full reset of the controller, cart, secondary screen and
            // settle panel. Only after that is the new order pushed to each of them, in that
            // order.
            Reset();

            controller.LoadOrder(order);

            //购物车
            main_left.LoadOrder(Order);
            if (Global.Setting.HasSecondaryScreen) Global.Ioc<ISecondaryScreen>().LoadOrder(Order);

            //结算：取回的单直接结算
            settle.LoadOrder(Order);
            // Without an order, the settle panel stays closed, leaving the page ready for
            // ordering.
            if (order == null) settle.Close();
            else settle.Show();
        }

        public void Reset()
        {
            controller.Reset();
            //购物车
            main_left.Reset();
            if (Global.Setting.HasSecondaryScreen) Global.Ioc<ISecondaryScreen>().Reset();

            //结算
            settle.Reset();
            // Reset always leaves the settle panel closed; LoadOrder reopens it only for a
            // passed-in order.
            settle.Close();
        }

        /// <summary>
        /// 结账完成后新开一单
        /// </summary>
        public void Settled()
        {
            // Passing null here goes through the same reset path, so the settled order is cleared
            // everywhere before the next one starts.
            LoadOrder(null);
        }
        #endregion

        /// <summary>
        /// 初始化一些绑定
        /// </summary>
        private void Init()
        {
            // OnLoaded runs on first load and again each time the page becomes visible, so the
            // switches and first-level categories are re-read whenever the user comes back.
            this.ExecuteWhenLoaded(OnLoaded);

            this.IsVisibleChanged += OnIsVisibleChanged;

            // The cart's search box calls this page's Search, so a scanned or typed code from the
            // cart ends up in SelectProduct.
            main_left.Search = Search;

            category_first.Selected += OnCategorySelectedOfFirst;
            category_first.SelectedAll += OnCategorySelectedAllOfFirst;
            category_first.Add += OnCategoryAddOfFirst;
            category_second.Add += OnCategoryAddOfSecond;
            category_second.Selected += OnCategorySelectedOfSecond;

            // Each switch change goes through the returned result of its store call: the receipt
            // switch is saved in local config, and the kitchen switch is saved on the server using
            // the session token.
            switch_print.OnIsCheckChanging = flag =>
            {
                return Global.Ioc<ILocalConfigManager>().UpdateIsEnabled("Print", "PrintWhenSettle", flag);
            };
            switch_kitchen_print.OnIsCheckChanging = flag =>
            {
                return LoginService.UpdateUserConfigIsEnable(Global.Setting.Token, "PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", flag);
            };

            scalesReader = Global.Ioc<IScalesReader>();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue) OnLoaded();
        }

        private void OnLoaded()
        {
            ILocalConfigManager manage = Global.Ioc<ILocalConfigManager>();
            switch_print.IsChecked = manage.IsEnabled("Print", "PrintWhenSettle", true);
            switch_kitchen_print.IsChecked = Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);

            // The multi-line bool setting is converted to int and given to both category bars, so
            // they always share one layout mode.
            category_first.Mode = category_second.Mode
                = manage.IsEnabled("ReceptionCashierSet", "ProductCategoryIsMoreLine", false).ToObject<int>();

            // Only top-level (ParentId 0) enabled categories are shown here. The refresh after
            // adding a category also excludes deleted ones.
            category_first.Categorys = Global.Setting.ProductCategories
                .Where(q => q.ParentId == 0 && q.IsEnabled).ToList();
        }

        /// <summary>
        /// 点击分类
        /// </summary>
        private void OnCategorySelectedAllOfFirst()
        {
            // Selecting "all" empties the second bar and resets its id to -1. The panel then
            // receives both ids.
            category_second.Categorys = new List<ProductCategory>();
            category_second.CategoryId = -1;
            panel.CategoryIdOfFirst = category_first.CategoryId;
            panel.CategoryIdOfSecond = category_second.CategoryId;
        }

        /// <summary>
        /// 点击分类
        /// </summary>
        private void OnCategorySelectedOfFirst(ProductCategory category)
        {
            // The second bar lists the children of the chosen category that are not deleted;
            // IsEnabled is not checked here. Its selection is reset to -1 so that the panel
            // filters only by the first-level id.
            category_second.Categorys = Global.Setting.ProductCategories
                .Where(q => q.ParentId == category.OnlineId && !q.IsDeleted).ToList();
            category_second.CategoryId = -1;
            panel.CategoryIdOfFirst = category_first.CategoryId;
            panel.CategoryIdOfSecond = category_second.CategoryId;
        }

        /// <summary>
        /// 点击分类
        /// </summary>
        private void OnCategorySelectedOfSecond(ProductCategory category)
        {
            panel.CategoryIdOfFirst = category_first.CategoryId;
            panel.CategoryIdOfSecond = category_second.CategoryId;
        }

        /// <summary>
        /// 添加一栏分类
        /// </summary>
        private void OnCategoryAddOfFirst()
        {
            // Adding a category needs the commodity permission; without it, no dialog opens.
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfCommodity.CanAddCategory)
            {
                PromptHelper.Show("没有添加栏目权限！", 1000);
                return;
            }
            INewCategory newWindow = Global.Ioc<INewCategory>();
            newWindow.Confirmed = (a) =>
            {
                category_first.Categorys = Global.Setting.ProductCategories
                    .Where(q => q.ParentId == 0 && q.IsEnabled && !q.IsDeleted).ToList();
            };
            newWindow.Show();
        }

        /// <summary>
        /// 添加二级栏目
        /// </summary>
        private void OnCategoryAddOfSecond()
        {
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfCommodity.CanAddCategory)
            {
                PromptHelper.Show("没有添加栏目权限！", 1000);
                return;
            }
            INewCategory newWindow = Global.Ioc<INewCategory>();
            // The new category is created at depth 2 under the first bar's current id, and the
            // confirm callback reloads that parent's children.
            newWindow.Depth = 2;
            newWindow.ParentId = category_first.CategoryId;
            newWindow.Confirmed = (a) =>
            {
                category_second.Categorys = Global.Setting.ProductCategories
                    .Where(q => q.ParentId == category_first.CategoryId && !q.IsDeleted).ToList();
            };
            newWindow.Show();
        }

        private void ProductSelected_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter that is not a Product becomes null, which SelectProduct handles by
            // opening the new-product dialog.
            Product product = e.Parameter as Product;

            SelectProduct(product);
        }

        private void SelectProduct(Product _product, string search = null)
        {
            #region 检查是否已经数据库中存在
            // A null product, or one with OnlineId 0, opens the new-product dialog with CanNoSave.
            // A result with OnlineId -1 (the same id Search gives ad-hoc items) re-enters
            // SelectProduct and is added; any other result only refreshes the panel.
            if (_product == null || _product.OnlineId == 0)
            {
                INewProduct add = Global.Ioc<INewProduct>();
                add.CanNoSave = true;
                add.Completed = n =>
                {
                    if (n.OnlineId == -1)
                    {
                        SelectProduct(n);
                    }
                    else panel.Refresh();
                };
                add.Show();
                return;
            }
            #endregion

            if (_product.IsDeleted)
            {
                PromptHelper.Show("商品不存在！", 1000);
                panel.Refresh();
                return;
            }

            //将商品转换成订单里的商品
            double? discount = _product.GetDiscount(settle.Member);
            // The line starts at quantity 1 with the member discount, or 1 when GetDiscount
            // returns null.
            SettleOfProduct product = _product.ToSettleOfProduct(1, discount ?? 1);
            product.IsNew = true;
            product.IsByBarCode = !string.IsNullOrEmpty(search);
            // A search counts as a scale label only when it is 13 characters long and characters
            // 2–6 equal ProductNo.
            bool isPackage = !string.IsNullOrEmpty(search) && search.Length == 13 && search.Substring(2, 5) == _product.ProductNo;

            // For packages, required children are pre-selected and added first. Stock is checked
            // for the whole package before the selector opens. The selector's Confirmed adds the
            // result directly, without PrevAddProduct.
            if (_product.ProductType == 2)
            {
                foreach (PackageProductGroup group in product.PackageProductGroups)
                {
                    foreach (SettleOfProduct child in group.PackageProducts)
                    {
                        if (child.IsRequired)
                        {
                            child.IsSelected = true;
                            product.PackageProducts.Add(child);
                        }
                    }
                }

                ResultInfo<double?> check = Global.Ioc<IInventoryManager>().CanBuy(product, product.QuantityOfBuy);
                if (!check.IsSucc)
                {
                    PromptHelper.Show(check.Msg, 1000);
                    return;
                }

                //选择具体套餐构成
                IProductPackageSelector dialog = Global.Ioc<IProductPackageSelector>();
                dialog.Product = product;
                dialog.IsInCart = false;
                dialog.Confirmed = p =>
                {
                    Order.Products.Add(p);
                };
                dialog.Show();
            }
            else if (_product.PricingMethod == 1)//计重商品
            {
                if (isPackage)
                {
                    // Characters 7–9 and 10–11 are joined with a dot. Example: "012" and "34" give
                    // 12.34, and with a unit price of 6.17 the quantity is 12.34 / 6.17 = 2.00,
                    // rounded to two places.
                    double weight = string.Join(".", search.Substring(7, 3), search.Substring(10, 2)).ToObject<double>();
                    if (weight > 0)
                    {
                        product.QuantityOfBuy = Math.Round(weight / _product.UnitPriceOfOriginal, 2);
                        product.CalculatePrice();
                        PrevAddProduct(product);
                    }
                }
                else if (scalesReader.Status == ReadingStatus.START && scalesReader.Weight > 0)
                {
                    product.QuantityOfBuy = scalesReader.Weight;
                    product.CalculatePrice();
                    PrevAddProduct(product);
                }
                else
                {
                    IProductWeighting dialog = Global.Ioc<IProductWeighting>();
                    dialog.Product = product;
                    dialog.Verify = (w) => Global.Ioc<IInventoryManager>().CanBuy(product.Product.OnlineId, w);
                    dialog.Confirmed = PrevAddProduct;
                    dialog.Show();
                }
            }
            else//默认商品
            {
                // Items with specs go through the detail window, whose Confirmed leads to the same
                // stock check; all others are added at once.
                if (_product.CanChooseSpec)
                {
                    //口味
                    IProductDetail detailsWindow = Global.Ioc<IProductDetail>();
                    detailsWindow.Product = product;
                    detailsWindow.Confirmed = PrevAddProduct;
                    detailsWindow.Show();
                    return;
                }
                else PrevAddProduct(product);
            }
        }

        private void PrevAddProduct(SettleOfProduct product)
        {
            // This is the single stock gate for plain, weighed and spec items: a failed check
            // shows its message and nothing is added.
            ResultInfo<double?> check = Global.Ioc<IInventoryManager>().CanBuy(product, product.QuantityOfBuy);
            if (!check.IsSucc)
            {
                PromptHelper.Show(check.Msg, 1000);
                return;
            }
            Order.Products.Add(product);
        }

        private void Search(string search)
        {
            // An empty search resets the first bar to -1 and shows all categories again.
            if (string.IsNullOrEmpty(search))
            {
                category_first.CategoryId = -1;
                OnCategorySelectedAllOfFirst();
            }
            else
            {
                List<Product> products = Global.Ioc<IProductManager>().SearchFromGlobal(-1, -1, search);
                if (products.Count == 0)
                {
                    double price;
                    // With no hits, a number in (0, 100], such as "12.5", becomes an ad-hoc item
                    // at that price with OnlineId -1.
                    if (double.TryParse(search, out price) && price > 0 && price <= 100)
                    {
                        Product temp = new Product { OnlineId = -1, Name = "无码商品", UnitPriceOfOriginal = price };
                        SelectProduct(temp);
                        return;
                    }
                    // Otherwise, 8–21 letters, digits, spaces or hyphens are treated as a barcode.
                    // For example, "6901234567890" fails the price test (it is over 100) and opens
                    // the new-product dialog filled by a barcode lookup.
                    if (Regex.IsMatch(search, @"^[a-zA-Z\d\s-]{8,21}$"))
                    {
                        INewProduct add = Global.Ioc<INewProduct>();
                        add.CanNoSave = true;
                        add.GetProductInfoByBarCode(search);
                        add.Completed = n =>
                        {
                            if (n.OnlineId == -1)
                            {
                                SelectProduct(n);
                            }
                            else panel.Refresh();
                        };
                        add.Show();
                        return;
                    }
                    PromptHelper.Show("未找到商品", 1000);
                }
                else
                {
                    foreach (Product p in products)
                    {
                        // Search results get CanChooseSpec from the global taste table: it is true
                        // only if the product has at least one Type 2 taste.
                        if (Global.Setting.Tastes.ContainsKey(p.OnlineId))
                        {
                            List<Taste> tastes = Global.Setting.Tastes[p.OnlineId];
                            p.CanChooseSpec = tastes.Any(q => q.Type == 2);
                        }
                    }

                    // A single hit is added right away, with the search text passed on for the
                    // barcode and scale-label checks. Several hits are shown in the panel, with
                    // both category bars set to -2.
                    if (products.Count == 1) SelectProduct(products[0], search);
                    else
                    {
                        category_first.CategoryId = -2;
                        category_second.CategoryId = -2;
                        panel.Products = products;
                        panel.RenderProduct();
                    }
                }
            }
        }
    }
}
