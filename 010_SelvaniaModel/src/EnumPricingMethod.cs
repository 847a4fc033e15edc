namespace Selvania.Model
{
    /// <summary>
    /// 售卖方式
    /// </summary>
    public enum EnumPricingMethod
    {
        /// <summary>
        /// Matches sv_pricing_method: 0 means per piece and 1 means by weight.
        /// </summary>
        计件 = 0,
        计重 = 1,
        /// <summary>
        /// 计件的别名
        /// </summary>
        Num = 计件,
        Count = 计件,
        /// <summary>
        /// 计重的别名
        /// </summary>
        Weight = 计重,
        称重 = 计重,
        /// <summary>
        /// 条码称重
        /// </summary>
        Barcode = 2,
        /// <summary>
        /// 全部优惠（不参与计件/计重）
        /// </summary>
        ALLfavors = 3,
    }
}
