/*
 * Reuses the catering product editor unchanged, except that ProductWord is overridden with a fixed
 * retail term.
 */
namespace Selvania.Retail.ViewModels.Commodity
{
    /// <summary>
    /// 商品编辑控制器（新增、修改），同餐饮的，叫法为商品
    /// </summary>
    public sealed class ProductEditorController : Selvania.Catering.ViewModels.Commodity.ProductEditorController
    {
        protected override string ProductWord
        {
            get { return "商品"; }
        }
    }
}
