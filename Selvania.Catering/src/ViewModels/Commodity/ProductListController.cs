/*
 * Backs a product list screen: the constructor builds a category tree under a synthetic "all
 * categories" root and selects that root, and the view model then tracks the selected category,
 * selected product and search text. Changing the selected category re-expands the tree along the
 * path to the new selection and invokes an optional callback, while product selection and search
 * are forwarded to the associated module. Deleting checks the salesclerk's permission, asks for
 * confirmation, calls the product service on a worker thread, then returns to the dispatcher to
 * report the outcome and remove the product from the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Catering.ViewModels.Commodity
{
    /// <summary>
    /// 商品列表控制器
    /// </summary>
    public sealed class ProductListController : ViewModelBase<IProductListModule>
    {
        #region 构造函数

        public ProductListController()
        {
            // The root is not a stored category; it starts expanded and selected so the whole tree
            // is visible and filtered by nothing.
            var allPc = new TreeItem<ProductCategory> { Data = new ProductCategory { Name = "全部分类" }, Children = new List<TreeItem<ProductCategory>>(), IsExpanded = true, IsSelected = true };

            // Only categories with ParentId 0 become direct children of the root; each is
            // converted with depth 1 and the full category list.
            foreach (var rootPc in Setting.ProductCategories.Where(q => q.ParentId == 0))
                allPc.Children.Add(rootPc.ToTreeItem(1, Setting.ProductCategories));

            ProductCategorys = new List<TreeItem<ProductCategory>> { allPc };
            // This must follow the assignment of ProductCategorys, because the setter walks that
            // list to update expansion. SelectedCategoryChanged is still unset here, so no
            // callback fires.
            SelectedCategory = allPc;
        }

        #endregion

        #region 属性

        /// <summary>
        /// 搜索指令
        /// </summary>
        public ICommand SearchCommand { get; private set; }

        /// <summary>
        /// 删除指令
        /// </summary>
        public ICommand DeleteCommand { get; private set; }

        /// <summary>
        /// 商品分类
        /// </summary>
        public List<TreeItem<ProductCategory>> ProductCategorys { get; private set; }

        private ObservableCollection<Product> _products = new ObservableCollection<Product>();
        /// <summary>
        /// 商品
        /// </summary>
        public ObservableCollection<Product> Products
        {
            get { return _products; }
            set { this.Set(ref _products, value, q => q.Products); }
        }

        private TreeItem<ProductCategory> _selectedCategory;

        /// <summary>
        /// 选中商品分类
        /// </summary>
        public TreeItem<ProductCategory> SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                // The tree update and callback run only when Set reports that the value changed.
                if (this.Set(ref _selectedCategory, value, q => q.SelectedCategory))
                {
                    UpdateProductCategorys(ProductCategorys);

                    if (SelectedCategoryChanged != null) SelectedCategoryChanged(value);
                }
            }
        }

        /// <summary>
        /// 选中分类改变
        /// </summary>
        public Action<TreeItem<ProductCategory>> SelectedCategoryChanged { get; set; }

        private Product _selectedProduct;
        /// <summary>
        /// 选中商品
        /// </summary>
        public Product SelectedProduct
        {
            get { return _selectedProduct; }
            set
            {
                // The module is notified only on an actual change and only when it has a handler
                // attached.
                if (this.Set(ref _selectedProduct, value, q => q.SelectedProduct) && (AssociatedObject.SelectedChanged != null)) AssociatedObject.SelectedChanged(value);
            }
        }

        private string _search;

        /// <summary>
        /// 搜索
        /// </summary>
        public string Search
        {
            get { return _search; }
            set { this.Set(ref _search, value, q => q.Search); }
        }

        #endregion

        #region 方法

        protected override void InitCommand()
        {
            base.InitCommand();

            SearchCommand = new DelegateCommand(SearchExecute);
            DeleteCommand = new DelegateCommand(DeleteExecute);
        }

        private void SearchExecute(object obj)
        {
            AssociatedObject.Search(Search);
        }

        private void DeleteExecute(object obj)
        {
            // Permission is checked before anything else; without it a one-second prompt is shown
            // and nothing is deleted.
            if (!Setting.Salesclerk.Permission.SalesclerkOfCommodity.CanDeleteProduct)
            {
                PromptHelper.Show("无商品删除权限", 1000);
                return;
            }

            // The command parameter is expected to be the product row being deleted.
            var product = obj as Product;

            var confirm = Global.Ioc<IConfirm>();
            confirm.Title = "操作确认";
            confirm.Text = "是否确认删除【" + product.Name + "】？";
            // Deletion starts only if the user confirms the dialog.
            confirm.Confirmed = delegate
            {
                BeginDelete(product);
            };
            confirm.Show();
        }

        private void UpdateProductCategorys(List<TreeItem<ProductCategory>> list)
        {
            foreach (var pc in list)
            {
                // A node stays expanded when it is the selection or contains it, so only the path
                // to the selected category is open and every other branch collapses.
                pc.IsExpanded = pc.IsSelected || pc.Contains(SelectedCategory);

                UpdateProductCategorys(pc.Children);
            }
        }

        private void BeginDelete(Product product)
        {
            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在删除...";
            loading.Show();

            // The service call runs on a separate thread, with the product passed as the thread
            // state.
            ThreadHelper.CreateThread(delegate (Product state)
            {
                // The service takes an array of online ids; here it holds exactly one.
                var result = ProductService.DeleteProducts(Global.Setting.Token, new[] { state.OnlineId });

                // Results are marshalled back to the dispatcher because the loading dialog and the
                // bound collection are UI objects.
                DispatcherHelper.BeginInvoke(delegate (ResultInfo<bool> a, Product b)
                {
                    loading.Close();

                    if (!a.IsSucc)
                    {
                        // A failure message is not shown if the user already cancelled the loading
                        // dialog.
                        if (!loading.IsCanceled) PromptHelper.Show(a.Msg, 1000);
                        return;
                    }

                    PromptHelper.Show("删除成功", 1000);

                    // The product is flagged as deleted before removal, so any other holder of
                    // this instance can see its state.
                    b.IsDeleted = true;
                    Products.Remove(b);
                }, result, state, DispatcherPriority.Normal);
            }, product, ThreadPriority.Normal);
        }

        #endregion
    }
}
