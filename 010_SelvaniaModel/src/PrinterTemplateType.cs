namespace Selvania.Model
{
    /// <summary>
    /// Numbers are explicit and sparse, with no members for 2–12, 18–19 or 22–23, so values are
    /// likely persisted or exchanged; never renumber.
    /// </summary>
    public enum PrinterTemplateType
    {
        /// <summary>
        /// 打印样式1
        /// </summary>
        PrintFk3 = 1,
        /// <summary>
        /// 外卖小票
        /// </summary>
        TakeOutFk = 13,
        /// <summary>
        /// 标签样式2
        /// </summary>
        LabelFk2 = 14,
        /// <summary>
        /// 标签样式1
        /// </summary>
        LabelFk1 = 15,
        /// <summary>
        /// 始终单份
        /// </summary>
        AlwaysSingle = 16,
        /// <summary>
        /// 加菜菜名
        /// </summary>
        AddFood = 17,
        /// <summary>
        /// 单据换台
        /// </summary>
        ChangeChannels = 20,
        /// <summary>
        /// 商品标签2
        /// </summary>
        CommodityLabel2 = 21,
        /// <summary>
        /// 配送单
        /// </summary>
        DistributionFk = 24,

        /// <summary>
        /// 单张工位
        /// </summary>
        SingleStation = 25,

        /// <summary>
        /// 预点单
        /// </summary>
        PreOrderSheet = 26,
        /// <summary>
        /// 水票标签
        /// </summary>
        TopUp = 27,

        /// <summary>
        /// 服装
        /// </summary>
        Clothing = 28,

        /// <summary>
        /// 营业日报
        /// </summary>
        DailyStatement = 29,

        /// <summary>
        /// 厨打出品单检测
        /// </summary>
        KitchenPlaySingle = 30,

        /// <summary>
        /// 厨打出品单新菜检测
        /// </summary>
        KitchenPlaySingle2 = 31,

        /// <summary>
        /// 退菜小票
        /// </summary>
        FoodBack = 32,

        /// <summary>
        /// 划菜小票（厨房出餐）
        /// </summary>
        PushFood = 33,
        /// <summary>
        /// 催菜小票
        /// </summary>

        RouseFood = 34,

        /// <summary>
        /// 退菜小票(整单)
        /// </summary>
        FoodBackAll = 35,

        /// <summary>
        /// 划菜小票(整单)
        /// </summary>
        PushFoodAll = 36,
        /// <summary>
        /// 催菜小票(整单)
        /// </summary>
        RouseFoodAll = 37,
        /// <summary>
        /// 厨等合一单打模板
        /// </summary>
        KitchenTotalOfSingle = 38,

        /// <summary>
        /// 标签样式C
        /// </summary>
        LabelC = 39,
        /// <summary>
        /// 标签样式D
        /// </summary>
        LabelD = 40

    }
}
