/*
 * Creates a product category. Confirm calls Save with the bound Name and, on success, closes the
 * NewCategory view and hands the new category to Confirmed. Save serializes a category for the
 * current user and sends it to ProductService. It then reloads either the first-level list or the
 * parent's children, finds the new entry by name and appends it to
 * Global.Setting.ProductCategories. Any failure returns IsSucc false with a message and leaves the
 * in-memory list unchanged.
 */
using MelveLor.View.Counter;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.DAL;
using Selvania.Model;
using System.Linq;
using System.Windows.Input;

namespace MelveLor.ViewModel.Counter
{
    /// <summary>
    /// 新增商品分类
    /// </summary>
    public sealed class NewCategoryController : ViewModelBase<object>
    {
        private int depth = 1;
        /// <summary>
        /// 分类级别（1 一级，2 二级）
        /// </summary>
        public int Depth { get { return depth; } set { Set(ref depth, value, () => Depth); } }

        /// <summary>
        /// 二级分类的上级分类
        /// </summary>
        public long ParentId { get; set; }

        private string name;
        public string Name { get { return name; } set { Set(ref name, value, () => Name); } }

        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            ConfirmCommand = new DelegateCommand(obj =>
            {
                var view = (NewCategory)AssociatedObject;
                var result = Save(Name);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg);
                    return;
                }
                view.Close();
                view.Confirmed?.Invoke(result.Data);
            });
            CancelCommand = new DelegateCommand(obj => ((NewCategory)AssociatedObject).Close());
        }

        /// <summary>
        /// 保存到服务器，再取回新分类（带服务器 Id）加入内存
        /// </summary>
        public ResultInfo<ProductCategory> Save(string name)
        {
            var result = new ResultInfo<ProductCategory>();
            if (string.IsNullOrWhiteSpace(name))
            {
                result.Msg = "请输入分类名称";
                return result;
            }
            name = name.Trim();
            // Depth 2 uses ParentId as the parent, and any other depth makes a top-level category
            // with parent 0.
            var parentId = Depth == 2 ? (int)ParentId : 0;
            var category = new ProductCategory { Name = name, ParentId = parentId, IsEnabled = true, UserId = Global.Setting.User.UserId };
            var json = ModelConvertHelper.SerializeProductCategory(category);
            var saved = ProductService.SaveCategory(Global.Setting.Token, json.ToString());
            if (!saved.IsSucc)
            {
                result.Msg = saved.Msg;
                return result;
            }

            // The save reply is not used for the Id. Instead the category is looked up again in a
            // fresh list: first-level categories for parent 0, otherwise the parent's children.
            var list = parentId == 0 ? ProductService.GetFirstCategory(Global.Setting.Token, true) : ProductService.GetCategoryById(Global.Setting.Token, parentId, 1, 1000);
            if (!list.IsSucc)
            {
                result.Msg = list.Msg;
                return result;
            }
            // The match is on the trimmed name, and if several categories share that name, the
            // first one in the list is taken.
            var created = list.Data.FirstOrDefault(q => q.Name == name);
            if (created == null)
            {
                result.Msg = "新增商品分类失败";
                return result;
            }
            // Fills UserId when the fetched entry lacks one, so the in-memory copy carries the
            // current user just like the category that was sent.
            if (string.IsNullOrEmpty(created.UserId)) created.UserId = Global.Setting.User.UserId;
            // Save adds to the shared list itself before returning, so the category is in memory
            // even when Confirmed is null.
            Global.Setting.ProductCategories.Add(created);
            result.Data = created;
            result.IsSucc = true;
            return result;
        }
    }
}
