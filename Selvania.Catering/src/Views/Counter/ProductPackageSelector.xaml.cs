using Selvania.Interfaces;

namespace Selvania.Catering.Views.Counter
{
    /// <summary>
    /// 加入购物车前选择套餐的构成（与修改购物车中套餐的 ProductPackageDetail 同一界面）
    /// </summary>
    public sealed class ProductPackageSelector : ProductPackageDetail, IProductPackageSelector
    {
    }
}
