namespace Selvania.Model
{
    /// <summary>
    /// Values match the documented cart state, where 0 means valid and 1 means invalid.
    /// </summary>
    public enum EnumShopCartProductState
    {
        /// <summary>
        /// 有效
        /// </summary>
        Effective = 0,
        /// <summary>
        /// 失效
        /// </summary>
        Invalid = 1,
    }
}
