/*
 * A product picker shown as a layer over the main app view: first-level category picks load child
 * categories into the second bar, and both chosen ids are pushed to the product panel. Clicked
 * products and search hits go into the left list. The left list's verify, confirm and cancel
 * requests come back through this control. Confirming or cancelling removes the layer and disposes
 * the panel.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelveLor.View.Counter
{
    public sealed partial class ProductSelector : UserControl, IProductSelector
    {
        public ProductSelector()
        {
            this.InitializeComponent();
            this.ExecuteWhenLoaded(this.OnLoaded);

            this.main_left.Search = this.Search;
            // With no Verify set, any list passes, because IsSucc is returned as true.
            this.main_left.Verify = list =>
            {
                if (this.Verify != null)
                    return this.Verify(list);
                return new ResultInfo<bool> { IsSucc = true };
            };
            // Close runs before Confirmed, so the layer is already removed and the panel disposed
            // when the caller receives the list.
            this.main_left.Confirmed = (list) =>
            {
                this.Close();
                this.Confirmed?.Invoke(list);
            };
            this.main_left.Canceled = this.Close;

            this.category_first.Selected += this.OnCategorySelectedOfFirst;
            this.category_first.SelectedAll += this.OnCategorySelectedAllOfFirst;
            this.category_second.Selected += this.OnCategorySelectedOfSecond;
        }
        public Func<IList<ProductInfo>, ResultInfo<bool>> Verify { get; set; }
        public Action<IList<ProductInfo>> Confirmed { get; set; }
        public Func<IEnumerable<Product>, IEnumerable<Product>> Filter { get; set; }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }
        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
            this.Dispose();
        }
        public void Dispose()
        {
            this.panel.Dispose();
        }

        private void OnLoaded()
        {
            // The config flag, converted to an int, sets the display mode of both category bars.
            category_first.Mode = category_second.Mode = Global.Ioc<ILocalConfigManager>().IsEnabled("ReceptionCashierSet", "ProductCategoryIsMoreLine", false).ToObject<int>();
            // Only enabled top-level categories, those with ParentId 0, fill the first bar.
            category_first.Categorys = Global.Setting.ProductCategories.Where(q => q.ParentId == 0 && q.IsEnabled).ToList();
            // Filter reaches the panel only through this assignment.
            panel.Filter = Filter;
        }

        private void OnCategorySelectedAllOfFirst()
        {
            // The "all" choice empties the second bar and gives it id -1 before both ids are
            // pushed to the panel.
            this.category_second.Categorys = new List<ProductCategory>();
            this.category_second.CategoryId = -1;
            this.panel.CategoryIdOfFirst = this.category_first.CategoryId;
            this.panel.CategoryIdOfSecond = this.category_second.CategoryId;
        }

        private void OnCategorySelectedOfFirst(ProductCategory category)
        {
            // Children are matched by the picked category's OnlineId and skip deleted ones. The
            // second bar's selection resets to -1.
            this.category_second.Categorys = Global.Setting.ProductCategories.Where(q => q.ParentId == category.OnlineId && !q.IsDeleted).ToList();
            this.category_second.CategoryId = -1;
            this.panel.CategoryIdOfFirst = this.category_first.CategoryId;
            this.panel.CategoryIdOfSecond = this.category_second.CategoryId;
        }

        private void OnCategorySelectedOfSecond(ProductCategory category)
        {
            this.panel.CategoryIdOfFirst = this.category_first.CategoryId;
            this.panel.CategoryIdOfSecond = this.category_second.CategoryId;
        }

        private void ProductSelected_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var product = e.Parameter as Product;
            // A null parameter or an OnlineId of 0 only shows a one-second prompt and adds
            // nothing.
            if (product is null || product.OnlineId == 0)
            {
                PromptHelper.Show("请添加商品", 1000);
                return;
            }
            this.main_left.AddProduct(product);
        }
        private void Search(string search)
        {
            // Empty text resets the first bar to -1 and replays the "all" selection.
            if (string.IsNullOrEmpty(search))
            {
                this.category_first.CategoryId = -1;
                this.OnCategorySelectedAllOfFirst();
            }
            else
            {
                // The search spans all categories (-1, -1) and applies the same Filter as the
                // panel.
                var list = Global.Ioc<IProductManager>().SearchFromGlobal(-1, -1, search, this.Filter);
                if (list.Count == 0)
                {
                    PromptHelper.Show("无匹配", 1000);
                    return;
                }
                else if (list.Count == 1)
                {
                    // A single hit goes straight into the left list, and the panel is left as it
                    // was.
                    this.main_left.AddProduct(list[0]);
                }
                else
                {
                    // With two or more hits, both bars are set to -2 and the panel renders the
                    // result list from index 0.
                    this.category_first.CategoryId = -2;
                    this.category_second.CategoryId = -2;
                    this.panel.Products = list;
                    this.panel.RenderProduct(0);
                }
            }
        }
    }
}
