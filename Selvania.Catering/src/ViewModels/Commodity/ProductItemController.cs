/*
 * Backs one product entry in a list and shows the product's first-level category name, which is
 * looked up in Setting.ProductCategories each time it is read.
 */
using System.Linq;
using Selvania.Common.Command;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Catering.ViewModels.Commodity
{
    /// <summary>
    /// 商品项控制器
    /// </summary>
    public class ProductItemController : ViewModelBase<IProductItem>, IProductItemViewModel
    {
        private Product _product;
        /// <summary>
        /// 商品
        /// </summary>
        public Product Product
        {
            get { return _product; }
            set
            {
                // CategoryName is derived from Product, so it is announced again only when Set
                // reports an actual change.
                if (this.Set(ref _product, value, q => q.Product)) this.OnPropertyChanged("CategoryName");
            }
        }

        /// <summary>
        /// 分类名称
        /// </summary>
        public string CategoryName
        {
            get
            {
                if (Product == null) return null;
                var category = Setting.ProductCategories.FirstOrDefault(q => q.OnlineId == Product.CategoryIdOfFirst);
                // When the category is no longer in the local list, the name stored on the product
                // is used instead.
                return category == null ? Product.CategoryNameOfFirst : category.Name;
            }
        }
    }
}
