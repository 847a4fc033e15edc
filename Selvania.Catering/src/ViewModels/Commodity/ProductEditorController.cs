/*
 * Lets a user add or modify a product. The view binds to the product and its two category levels,
 * and SaveCommand validates the product and then sends it to ProductService.AddProductNew. Both
 * category lists are rebuilt from Setting.ProductCategories on every read, so raising
 * CategorysOfSecond is what refreshes the second-level list after the first level changes.
 * LoadProduct must run before saving, because SaveExecute reads Product without a null check. The
 * save call runs through ThreadHelper.CreateThread with the product as state. Its result comes
 * back in a DispatcherHelper callback, which closes the loading view, stores the returned
 * OnlineId, adds the product to Setting.Products and raises the module's Saved callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Catering.ViewModels.Commodity
{
    /// <summary>
    /// 商品编辑控制器（新增、修改）
    /// </summary>
    public class ProductEditorController : ViewModelBase<IProductEditorModule>, IProductEditorViewModel
    {
        #region 属性

        /// <summary>
        /// 保存指令
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// 一级分类
        /// </summary>
        public List<ProductCategory> Categorys
        {
            // First-level categories are the ones with ParentId 0 that are not deleted. A new list
            // is built on every read, so bindings see category edits only when this property is
            // raised again.
            get { return Setting.ProductCategories.Where(q => q.ParentId == 0 && !q.IsDeleted).ToList(); }
        }

        /// <summary>
        /// 所选一级分类的二级分类
        /// </summary>
        public List<ProductCategory> CategorysOfSecond
        {
            // The ParentId != 0 test keeps top-level entries out even when CategoryIdOfFirst is 0,
            // so an unselected first level gives an empty list.
            get { return Setting.ProductCategories.Where(q => q.ParentId != 0 && q.ParentId == CategoryIdOfFirst && !q.IsDeleted).ToList(); }
        }

        /// <summary>
        /// 一级分类：改变时清除二级分类（需重新选择所选一级分类下的二级分类）
        /// </summary>
        public long CategoryIdOfFirst
        {
            get { return Product == null ? 0 : Product.CategoryIdOfFirst; }
            set
            {
                // Returning when the value is unchanged stops a repeated selection of the same
                // first category from wiping the chosen second category.
                if (Product == null || Product.CategoryIdOfFirst == value) return;
                Product.CategoryIdOfFirst = value;
                // Assigning 0 goes through the CategoryIdOfSecond setter, so the stored
                // second-level name is recomputed and its change notification is raised too.
                CategoryIdOfSecond = 0;
                this.OnPropertyChanged("CategoryIdOfFirst");
                this.OnPropertyChanged("CategorysOfSecond");
            }
        }

        /// <summary>
        /// 二级分类
        /// </summary>
        public long CategoryIdOfSecond
        {
            get { return Product == null ? 0 : Product.CategoryIdOfSecond; }
            set
            {
                if (Product == null) return;
                // An id is accepted only if it matches a non-top-level category. Otherwise the id
                // becomes 0 and the name null; for example, value 42 with no child category 42
                // stores 0.
                var category = Setting.ProductCategories.FirstOrDefault(q => q.ParentId != 0 && q.OnlineId == value);
                Product.CategoryIdOfSecond = category == null ? 0 : value;
                Product.CategoryNameOfSecond = category == null ? null : category.Name;
                this.OnPropertyChanged("CategoryIdOfSecond");
            }
        }

        private Product _product;
        /// <summary>
        /// 编辑中的商品
        /// </summary>
        public Product Product
        {
            get { return _product; }
            set { this.Set(ref _product, value, q => q.Product); }
        }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            // OnlineId 0 marks a product that has not been saved, which gives a title such as
            // 新增菜品. Any other id gives the modify title.
            get { return Product == null || Product.OnlineId == 0 ? "新增" + ProductWord : "修改" + ProductWord; }
        }

        /// <summary>
        /// 商品的叫法（餐饮：菜品）
        /// </summary>
        protected virtual string ProductWord
        {
            // Subclasses can override this word, and it then changes the titles and the validation
            // prompts together.
            get { return "菜品"; }
        }

        #endregion

        #region 方法

        protected override void InitCommand()
        {
            base.InitCommand();

            SaveCommand = new DelegateCommand(SaveExecute);
        }

        /// <summary>
        /// 加载要编辑的商品
        /// </summary>
        public void LoadProduct(Product product)
        {
            // A null argument starts a blank product for adding. The four derived properties are
            // raised by hand because they are computed from Product rather than stored.
            Product = product ?? new Product();
            this.OnPropertyChanged("Title");
            this.OnPropertyChanged("CategoryIdOfFirst");
            this.OnPropertyChanged("CategorysOfSecond");
            this.OnPropertyChanged("CategoryIdOfSecond");
        }

        private void SaveExecute(object obj)
        {
            // Validation stops at the first failure and shows a one-second prompt. A missing name
            // is reported before a missing category.
            if (string.IsNullOrWhiteSpace(Product.Name))
            {
                PromptHelper.Show("请输入" + ProductWord + "名称", 1000);
                return;
            }
            if (Product.CategoryIdOfFirst <= 0)
            {
                PromptHelper.Show("请选择" + ProductWord + "分类", 1000);
                return;
            }
            // Only the first-level name is refreshed here. The second-level name was already set
            // when CategoryIdOfSecond was chosen.
            var category = Setting.ProductCategories.FirstOrDefault(q => q.OnlineId == Product.CategoryIdOfFirst);
            if (category != null) Product.CategoryNameOfFirst = category.Name;

            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在保存...";
            loading.Show();

            // Product is passed as state, so the background delegate and the dispatcher callback
            // both work on this instance even if Product is replaced while the save is running.
            ThreadHelper.CreateThread(delegate (Product state)
            {
                var result = ProductService.AddProductNew(Global.Setting.Token, state);

                DispatcherHelper.BeginInvoke(delegate (ResultInfo<long> a, Product b)
                {
                    loading.Close();

                    if (!a.IsSucc)
                    {
                        // When the user has cancelled the loading view, the failure is dropped
                        // without a prompt.
                        if (!loading.IsCanceled) PromptHelper.Show(a.Msg, 1000);
                        return;
                    }

                    PromptHelper.Show("保存成功", 1000);
                    // A positive returned id is written back as OnlineId, so a newly added product
                    // no longer counts as new. A zero or negative id keeps the existing one.
                    if (a.Data > 0) b.OnlineId = a.Data;

                    // 本地商品同步修改
                    if (!Setting.Products.Contains(b)) Setting.Products.Add(b);
                    // Saved is optional. When it is set, it receives the saved product after the
                    // local list has been updated.
                    if (AssociatedObject.Saved != null) AssociatedObject.Saved(b);
                }, result, state, DispatcherPriority.Normal);
            }, Product, ThreadPriority.Normal);
        }

        #endregion
    }
}
