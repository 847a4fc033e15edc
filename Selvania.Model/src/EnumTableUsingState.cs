namespace Selvania.Model
{
    /// <summary>
    /// 台位使用状态
    /// </summary>
    public enum EnumTableUsingState
    {
        /// <summary>
        /// 空闲状态
        /// </summary>
        FreeState = 0,
        /// <summary>
        /// 待清状态
        /// </summary>
        WaitForState = 1,
        /// <summary>
        /// 使用中状态
        /// </summary>
        InUseState = 2,
        /// <summary>
        /// 已结账未清台
        /// </summary>
        SettlementForNotCleared =3,

    }
}
