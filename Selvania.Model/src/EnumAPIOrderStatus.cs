namespace Selvania.Model
{
    /// <summary>
    /// 订单状态
    /// </summary>
    public enum EnumAPIOrderStatus
    {
        /// <summary>
        ///商家电脑端点单
        /// </summary>
        PcQuery = 0,
        /// <summary>
        ///用户提交
        /// </summary>
        Pending = 1,
        /// <summary>
        ///一已接收
        /// </summary>
        HaveInHand = 2,
        /// <summary>
        ///已完成
        /// </summary>
        Completed = 3,
        /// <summary>
        ///退款中
        /// </summary>
        RefundRequest = 4,
        /// <summary>
        ///已取消
        /// </summary>
        Canceled = 5,
    }
}
