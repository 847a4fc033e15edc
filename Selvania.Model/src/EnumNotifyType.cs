namespace Selvania.Model
{
    /// <summary>
    /// 退款行为编码
    /// </summary>
    public enum EnumNotifyType
    {
        /// <summary>
        /// Sentinel meaning "no notify type given". Real notify types start at 0.
        /// </summary>
        NoQuery = -1,
        /// <summary>
        /// 普通点单
        /// </summary>
        normalOrder = 0,
        /// <summary>
        /// 用户发起退款行为
        /// </summary>
        apply = 1,
        /// <summary>
        /// 商户同意退款
        /// </summary>
        agree = 2,
        /// <summary>
        /// 商家拒绝退款
        /// </summary>
        reject = 3,
        /// <summary>
        /// 用户取消退款
        /// </summary>
        cancelRefund = 4,
        /// <summary>
        /// 用户取消退款的掐诉
        /// </summary>
        cancelRefundComplaint = 5,
    }
}
