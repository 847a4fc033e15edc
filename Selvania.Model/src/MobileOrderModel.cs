namespace Selvania.Model
{
    /// <summary>
    /// 预点菜付款类型
    /// </summary>
    public enum EnumWithOrderPaymentType
    {
        /// <summary>
        /// 前台收款
        /// </summary>
        ReceptionPay = 0,
        /// <summary>
        /// 微信支付
        /// </summary>
        WechatPay = 1,
        /// <summary>
        /// 会员卡支付
        /// </summary>
        MemberPay = 2,
        /// <summary>
        /// 其他支付
        /// </summary>
        OtherPay = 3,
    }


    /// <summary>
    /// 移动端是否被接收
    /// </summary>
    public enum EnumMobileOrderIsAccept
    {
        /// <summary>
        /// 等待接单
        /// </summary>
        Waiting = 0,
        /// <summary>
        /// 已接单
        /// </summary>
        Accepted = 1,
        /// <summary>
        /// 拒单
        /// </summary>
        Rejected = 2,
        /// <summary>
        /// 取消
        /// </summary>
        Cancel = 3,
    }
}
