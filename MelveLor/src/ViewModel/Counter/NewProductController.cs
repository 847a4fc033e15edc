/*
 * Backs a dialog that creates a product from a bar code. GetProductInfoByBarCode looks the code up
 * on a worker thread and, back on the dispatcher, fills Name and Price only if they are still
 * empty. Save builds the product through ToProduct, requires a first-level category and sends it
 * with AddProductNew. It then stores the product with the returned id in a new copy of
 * Global.Setting.Products. Use skips the server and yields OnlineId -1, and only when CanNoSave is
 * true. Both paths end in Complete, which either shows the error or closes the view and passes the
 * product to Completed.
 */
using MelveLor.View.Counter;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.DAL;
using Selvania.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace MelveLor.ViewModel.Counter
{
    /// <summary>
    /// 按条码新增商品：从条码库带出名称与价格，保存到服务器，或（允许时）不保存直接使用
    /// </summary>
    public sealed class NewProductController : ViewModelBase<object>
    {
        private bool canNoSave;
        /// <summary>
        /// 是否允许不保存直接使用（商品 OnlineId 为 -1）
        /// </summary>
        public bool CanNoSave { get { return canNoSave; } set { Set(ref canNoSave, value, () => CanNoSave); } }

        private string barCode;
        public string BarCode { get { return barCode; } set { Set(ref barCode, value, () => BarCode); } }

        private string name;
        public string Name { get { return name; } set { Set(ref name, value, () => Name); } }

        private double price;
        public double Price { get { return price; } set { Set(ref price, value, () => Price); } }

        private ProductCategory category;
        /// <summary>
        /// 一级分类
        /// </summary>
        public ProductCategory Category { get { return category; } set { Set(ref category, value, () => Category); } }

        /// <summary>
        /// 可选的一级分类
        /// </summary>
        public List<ProductCategory> Categories
        {
            // Rebuilt from the shared category list on every read, keeping only top-level entries
            // that are not deleted.
            get { return Global.Setting.ProductCategories.Where(q => q.ParentId == 0 && !q.IsDeleted).ToList(); }
        }

        public ICommand SaveCommand { get; private set; }
        public ICommand UseCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            SaveCommand = new DelegateCommand(obj => Complete(Save()));
            // The can-execute test reads CanNoSave, so Use is disabled whenever it is false.
            UseCommand = new DelegateCommand(obj => Complete(ToProduct(-1)), obj => CanNoSave);
            CancelCommand = new DelegateCommand(obj => ((NewProduct)AssociatedObject).Close());
        }

        private void Complete(ResultInfo<Product> result)
        {
            if (!result.IsSucc)
            {
                PromptHelper.Show(result.Msg);
                return;
            }
            var view = (NewProduct)AssociatedObject;
            view.Close();
            view.Completed?.Invoke(result.Data);
        }

        /// <summary>
        /// 根据条码查商品信息（条码库）
        /// </summary>
        public void GetProductInfoByBarCode(string barCode)
        {
            BarCode = barCode;
            // BarCode is set at once on the UI thread, and the lookup uses the captured argument
            // rather than the property.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                var result = ProductService.GetGoodsInfoByBarcode(Global.Setting.Token, barCode);
                if (!result.IsSucc || result.Data == null) return;
                DispatcherHelper.BeginInvoke(() =>
                {
                    if (string.IsNullOrEmpty(Name)) Name = result.Data.Name;
                    // A Price of exactly 0 is treated as not entered and takes the looked-up
                    // price.
                    if (Price == 0) Price = result.Data.UnitPriceOfOriginal;
                });
            });
        }

        private ResultInfo<Product> ToProduct(long onlineId)
        {
            var result = new ResultInfo<Product>();
            if (string.IsNullOrWhiteSpace(Name))
            {
                result.Msg = "请输入商品名称";
                return result;
            }
            // Zero passes, and only negative prices are refused.
            if (Price < 0)
            {
                result.Msg = "请输入正确的售价";
                return result;
            }
            result.Data = new Product
            {
                OnlineId = onlineId,
                UserId = Global.Setting.User.UserId,
                Name = Name.Trim(),
                BarCode = BarCode,
                UnitPriceOfOriginal = Price,
                CategoryIdOfFirst = Category?.OnlineId ?? 0,
                CategoryNameOfFirst = Category?.Name,
                IsEnabled = true,
            };
            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 保存到服务器，以返回的ID加入内存
        /// </summary>
        private ResultInfo<Product> Save()
        {
            // OnlineId starts at 0 and is overwritten with saved.Data once the server accepts the
            // product. Name and price are checked before the category, so a blank name is reported
            // first.
            var result = ToProduct(0);
            if (!result.IsSucc) return result;
            if (Category == null)
            {
                result.IsSucc = false;
                result.Msg = "请选择商品分类";
                return result;
            }
            var saved = ProductService.AddProductNew(Global.Setting.Token, result.Data);
            if (!saved.IsSucc)
            {
                result.IsSucc = false;
                result.Msg = saved.Msg;
                return result;
            }
            result.Data.OnlineId = saved.Data;
            // The shared reference is replaced with a new list that has the product appended, so
            // anything still holding the old list sees it unchanged.
            Global.Setting.Products = new List<Product>(Global.Setting.Products) { result.Data };
            return result;
        }
    }
}
