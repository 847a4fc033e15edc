/*
 * Takeout platform codes 0 to 3; an unset value defaults to MeiTuan (0), not Null (-1).
 */
namespace Selvania.Model
{
    public enum EnumTakeOutFoodConfig
    {
        MeiTuan = 0,
        EleMe = 1,
        Baidu = 2,
        AliKouBei = 3,
        /// <summary>
        /// 未指定平台
        /// </summary>
        Null = -1,
    }
}
