/*
 * Pairs a Product with a copy count and raises change notices for both through
 * PropertyChangedBase.
 */
using Selvania.Frame.Mvvm;

namespace Selvania.Model
{
    /// <summary>
    /// 选中的商品及份数（商品选择器、标签打印）
    /// </summary>
    public class ProductInfo : PropertyChangedBase
    {
        private Product product;
        public Product Product { get { return this.product; } set { this.Set(ref this.product, value, q => q.Product); } }

        /// <summary>
        /// The count defaults to 0, and nothing here keeps it positive.
        /// </summary>
        private int copies;
        /// <summary>
        /// 份数
        /// </summary>
        public int Copies { get { return this.copies; } set { this.Set(ref this.copies, value, q => q.Copies); } }
    }
}
