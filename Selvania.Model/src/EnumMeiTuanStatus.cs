namespace Selvania.Model
{
    /// <summary>
    /// 美团订单状态枚举
    /// </summary>
    public enum EnumMeiTuanStatus
    {
        /// <summary>
        /// 线上订单被查询出来待处理的状态
        /// </summary>
        NoQuery = -1,
        /// <summary>
        /// 用户确认（飞鱼待确认）
        /// </summary>
        UserSubmitted = 1,
        /// <summary>
        /// 美团推送给商家APP
        /// </summary>
        PushAPP = 2,
        /// <summary>
        /// ERP接收成功
        /// </summary>
        ERPHaveReceived = 3,
        /// <summary>
        /// 已确认（平台已确认，生成收银单，备餐中）
        /// </summary>
        Confirmed = 4,
        /// <summary>
        /// 商家已出餐（待配送，骑手接单后变为配送中）
        /// </summary>
        AlreadyDelivered = 6,
        /// <summary>
        /// 已完成（配送完）
        /// </summary>
        Completed = 8,
        /// <summary>
        /// 已取消（用户取消，商家拒单）
        /// </summary>
        Canceled = 9,
        /// <summary>
        /// 已退款（用户申请退款商家同意后变为已退款）
        /// </summary>
        Refund = 10,
    }
}
