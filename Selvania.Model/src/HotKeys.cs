/*
 * Names point-of-sale hotkey actions as int values 0 through 25, each with its own number.
 */
namespace Selvania.Model
{
    /// <summary>
    /// 快捷键
    /// </summary>
    public enum HotKeys : int
    {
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
        会员登记 = 16,
        搜索会员 = 17,
        /// <summary>
        /// The uppercase names start a new run at 18, so PAY_BY_CASH and 现金 are different values
        /// rather than aliases.
        /// </summary>
        PAY_BY_CASH = 18,
        PAY_BY_PREPAIDCARD = 19,
        PAY_BY_WECHAT = 20,
        PAY_BY_ALIPAY = 21,
        OPEN_CASHBOX = 22,
        PLACE_ORDER = 23,
        SELECT_MEMBER = 24,
        CONFIRMORDER_COUNT = 25,
    }
}
