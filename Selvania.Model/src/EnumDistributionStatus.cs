namespace Selvania.Model
{
    /// <summary>
    /// 配送状态
    /// </summary>
    public enum EnumDistributionStatus
    {
        /// <summary>
        /// 未知
        /// </summary>
        NoQuery = -1,
        /// <summary>
        /// 待配送(创建)
        /// </summary>
        Waiting = 0,
        /// <summary>
        /// 配送中
        /// </summary>
        InDelivery = 1,
        /// <summary>
        /// 已送达
        /// </summary>
        Complete = 2
    }
}
