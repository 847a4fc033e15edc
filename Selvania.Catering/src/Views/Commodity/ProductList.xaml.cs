/*
 * Lists local products for the selected category and an optional keyword. It creates its own
 * ProductListController and runs a keyword-less search whenever the controller reports a category
 * change. It also loads the unfiltered list once in the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Selvania.Catering.ViewModels.Commodity;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Catering.Views.Commodity
{
    /// <summary>
    /// ProductList.xaml 的交互逻辑
    /// 商品列表
    /// </summary>
    public sealed partial class ProductList : UserControl, IProductListModule
    {
        private ProductListController controller;

        public ProductList()
        {
            this.InitializeComponent();
            controller = new ProductListController();
            controller.Attach(this);
            // A category change always searches with a null keyword, so any keyword typed earlier
            // is not applied.
            controller.SelectedCategoryChanged = category => Search(null);
            Search(null);
        }

        public Action<Product> SelectedChanged { get; set; }

        public Product SelectedProduct { get { return controller.SelectedProduct; } }

        public ObservableCollection<Product> Products { get { return controller.Products; } }

        /// <summary>
        /// 按选中分类和关键字查询（本地商品）
        /// </summary>
        public void Search(string search)
        {
            // A level that no category sets is passed on as -1; this happens when nothing is
            // selected or the category has no online ID.
            long first = -1, second = -1;
            var category = controller.SelectedCategory == null ? null : controller.SelectedCategory.Data;
            // A top-level category (ParentId 0, OnlineId 5) gives first 5 and second -1; a
            // subcategory (ParentId 5, OnlineId 12) gives first 5 and second 12.
            if (category != null && category.OnlineId > 0)
            {
                if (category.ParentId == 0) first = category.OnlineId;
                else
                {
                    first = category.ParentId;
                    second = category.OnlineId;
                }
            }
            // Each search replaces the collection with a new one instead of filling the existing
            // one.
            controller.Products = new ObservableCollection<Product>(Global.Ioc<IProductManager>().SearchFromGlobal(first, second, search));
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var item = e.NewValue as TreeItem<ProductCategory>;
            // Tree selections that are not category items are ignored and keep the previous
            // category.
            if (item != null) controller.SelectedCategory = item;
        }
    }
}
