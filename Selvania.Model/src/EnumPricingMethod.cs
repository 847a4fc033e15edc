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
        /// 计重的别名
        /// </summary>
        称重 = 计重,
    }
}
