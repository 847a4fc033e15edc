namespace Selvania.Retail.ViewModels.Commodity
{
    /// <summary>
    /// 商品项控制器（同餐饮的）
    /// </summary>
    public sealed class ProductItemController : Selvania.Catering.ViewModels.Commodity.ProductItemController
    {
    }
}
