namespace Selvania.Model
{
    /// <summary>
    /// 线上订单支付状态
    /// </summary>
    public enum EnumOnlinePaymentStatus
    {
        /// <summary>
        /// 未知
        /// </summary>
        NoQuery = -1,
        /// <summary>
        /// 待付款
        /// </summary>
        PendingPayment = 0,
        /// <summary>
        /// 已付款
        /// </summary>
        Paid = 1,
        /// <summary>
        /// 已取消
        /// </summary>
        Canceled = 2
    }
}
