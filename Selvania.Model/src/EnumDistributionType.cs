namespace Selvania.Model
{
    /// <summary>
    /// How a mobile order is delivered. The value -1 means unknown, 0 means the store delivers and
    /// 1 means the user picks up.
    /// </summary>
    public enum EnumDistributionType
    {
        /// <summary>
        /// 未知
        /// </summary>
        NoQuery = -1,
        /// <summary>
        /// 配送方式  (0本店配送,1用户自取)
        /// </summary>
        ErchantDistribution = 0,
        /// <summary>
        /// 配送方式  (0本店配送,1用户自取)
        /// </summary>
        UserSelfReference = 1,
    }
}
