namespace Selvania.Model
{
    /// <summary>
    /// Cart operation codes from 0 to 3. They are carried on order_product.OperateType.
    /// </summary>
    public enum EnumOperateShopCardProductType
    {
        /// <summary>
        /// 添加商品到购物车
        /// </summary>
        AddProductToShopCard=0,
        /// <summary>
        /// 清空购物车
        /// </summary>
        EmptyShopCart=1,
        /// <summary>
        /// 增加商品数量
        /// </summary>
        AddProductNum=2,
        /// <summary>
        /// 减少商品数量
        /// </summary>
        DeleteProductNum=3
    }
}
