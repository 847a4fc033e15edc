namespace Selvania.Model
{
    /// <summary>
    /// 快捷键
    /// </summary>
    public enum HotKeys : int
    {
        /// <summary>
        /// Values are explicit and contiguous from 0, so a new key should take the next free number
        /// rather than be inserted, or stored values shift.
        /// </summary>
        现金 = 0,
        储值卡 = 1,
        微信 = 2,
        支付宝 = 3,
        扫码支付 = 4,
        银行卡 = 5,
        口碑 = 6,
        闪惠 = 7,
        美团 = 8,
        赊账 = 9,
        优惠券 = 10,
        关联会员 = 11,
        钱箱 = 12,
        商品数量 = 13,
        取单 = 14,
        收款 = 15,

    }
}
