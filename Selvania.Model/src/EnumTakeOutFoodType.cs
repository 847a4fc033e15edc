namespace Selvania.Model
{
    /// <summary>
    /// 外卖类型方式
    /// </summary>
    public enum EnumTakeOutFoodType
    {
        /// <summary>
        /// 未知
        /// </summary>
        NoQuery = -1,
        /// <summary>
        /// ERP下单
        /// </summary>
        LanralorOrderLine = 0,
        /// <summary>
        /// ERP下线上单
        /// </summary>
        LanralorOrderOnLine = 1,
        /// <summary>
        /// 美团外卖单
        /// </summary>
        MeiTuanOrder = 2,
        /// <summary>
        /// 饿了么外卖单
        /// </summary>
        EleMeOrder = 3,

        /// <summary>
        /// 百度外卖单
        /// </summary>
        BaiDuOrder = 4,

        /// <summary>
        /// 口碑外卖单
        /// </summary>
        KouBeiOrder = 5,
    }
}
