namespace Selvania.Model
{
    /// <summary>
    /// 线上订单支付方式
    /// </summary>
    public enum EnumOnlinePayType
    {
        /// <summary>
        /// 未知
        /// </summary>
        NoQuery = -1,
        /// <summary>
        /// 微信
        /// </summary>
        WechatPay = 1,
        /// <summary>
        /// 会员卡支付
        /// </summary>
        MemberCardPay = 2
    }
}
