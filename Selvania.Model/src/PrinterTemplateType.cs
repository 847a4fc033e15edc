/*
 * Defines the printer template kinds as one enum. The first block gives each template an explicit,
 * sparse number from 1 to 40. The second block adds alternate names: most reuse a first-block
 * member's value, and the rest take their own numbers from 43 upward. Names that share a value
 * cannot be told apart at runtime, so Enum.GetName or ToString may return any one of them for that
 * value. Enum.Parse on any of those names yields the same number.
 */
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
        LabelD = 40,
        // 调用方使用的第二套模板名称：同一模板取上面成员的别名，其余取 41 起的值
        Advance = PreOrderSheet,
        /// <summary>
        /// Each number from 43 up is unique and clashes with nothing in 1–40, so a genuinely new
        /// template needs an unused value such as 169, not one of these.
        /// </summary>
        AlwaysSingleAddFood = 43,
        AlwaysSingleAddFoodA4 = 44,
        /// <summary>
        /// AppDeliverOrder equals DistributionFk, so AppDeliverOrder == DistributionFk is true and
        /// both carry 24.
        /// </summary>
        AppDeliverOrder = DistributionFk,
        Bill = PrintFk3,
        BranchTotalSingle = AddFood,
        /// <summary>
        /// CallUp has its own value, 49, while CallUpMenu is AddFood (17) and CallUpTotal is
        /// RouseFoodAll (37), so these similar names select three different templates.
        /// </summary>
        CallUp = 49,
        CallUpMenu = AddFood,
        CallUpTotal = RouseFoodAll,
        Change = 55,
        /// <summary>
        /// ChangeTable, ChangeTablePrinter, ChangeTableTicket and ReplaceDesk are all 20, so a
        /// switch cannot list two of them as separate cases because C# rejects duplicate case
        /// labels.
        /// </summary>
        ChangeTable = ChangeChannels,
        ChangeTablePrinter = ChangeChannels,
        ChangeTableTicket = ChangeChannels,
        CheckOutTicket = PrintFk3,
        ChooseEat = FoodBack,
        ConnectMemberPrinter = 63,
        Customer = SingleStation,
        CustomerOrder = SingleStation,
        Daily = DailyStatement,
        DaySellDetailReport = DailyStatement,
        DineIn = SingleStation,
        DistributionFkAddFood = 71,
        DistributionFkAddFoodA4 = 72,
        DistributionTicket = DistributionFk,
        Ditribution = DistributionFk,
        EmployeeOrder = TakeOutFk,
        GuestTicket = SingleStation,
        Hurry = RouseFood,
        InTheKitchenBranch = AddFood,
        IndividualAddFood = 80,
        IndividualAddFoodA4 = 81,
        /// <summary>
        /// Kitchen is 17, but Kitchen1 through Kitchen7 take their own contiguous values 83–89, so
        /// Kitchen1 is not the same template as Kitchen.
        /// </summary>
        Kitchen = AddFood,
        Kitchen1 = 83,
        Kitchen2 = 84,
        Kitchen3 = 85,
        Kitchen4 = 86,
        Kitchen5 = 87,
        Kitchen6 = 88,
        Kitchen7 = 89,
        KitchenDetial = AddFood,
        KitchenDoc = AddFood,
        KitchenLabel = 93,
        KitchenLabel_A = 94,
        KitchenOrder = AddFood,
        KitchenOrderMaster = AddFood,
        KitchenSingle = 98,
        KitchenSum = 99,
        /// <summary>
        /// Label is LabelFk1 (15) and Label_A is LabelFk2 (14), so the letter suffix does not
        /// follow the numeric order.
        /// </summary>
        Label = LabelFk1,
        LabelUnit = 101,
        Label_A = LabelFk2,
        Label_B = Clothing,
        Label_C = LabelC,
        Label_D = LabelD,
        /// <summary>
        /// MemberPrinter, PrintofMemberRecharge, Recharge and TopUpTicket all resolve to TopUp, 27.
        /// </summary>
        MemberPrinter = TopUp,
        MilkTeaLable = CommodityLabel2,
        OrderForOrderList = SingleStation,
        OutsourcingBill = TakeOutFk,
        PackageLabel = 116,
        PlaceOrder = SingleStation,
        PosDoc = AlwaysSingle,
        PreCheckOut = PreOrderSheet,
        PreKnot = PreOrderSheet,
        PrintBIll = PrintFk3,
        PrintofMemberRecharge = TopUp,
        PushMenu = RouseFood,
        Recharge = TopUp,
        RefundTicket = 129,
        ReplaceDesk = ChangeChannels,
        ReturnFood = FoodBack,
        ReturnForInTheKitchen = FoodBack,
        ReturnMenu = FoodBack,
        ReturnTotal = FoodBackAll,
        ReturnTotalInKitchen = FoodBackAll,
        SelfCallUpTotal = 139,
        SerialTotal = AlwaysSingle,
        SetMealLabel = CommodityLabel2,
        Settle = PrintFk3,
        Sign = AddFood,
        SingleStationAddFood = 144,
        SingleStationAddFoodA4 = 145,
        SplitTotal = 146,
        Tag = CommodityLabel2,
        TagA = LabelFk2,
        TagB = Clothing,
        TagC = LabelC,
        TagD = LabelD,
        TagInStore = LabelFk1,
        TagOutsourcing = CommodityLabel2,
        TakeOutFkAddFood = 154,
        TakeOutFkAddFoodA4 = 155,
        TakeOutSingleForDelivery = DistributionFk,
        TakeOutSingleForLabel = CommodityLabel2,
        TakeOutSingleForReceipt = TakeOutFk,
        TakeoutTicket = TakeOutFk,
        /// <summary>
        /// Test has its own value, 161, distinct from every real template above.
        /// </summary>
        Test = 161,
        TopUpTicket = TopUp,
        TotalInKitchen = AddFood,
        WeighLabel = LabelFk2,
        /// <summary>
        /// WeightPackageLabel (167) and WeigthSetMealLabel (168) are separate templates, whereas
        /// WeighLabel is LabelFk2 (14). Because these names are matched as spelled by Enum.Parse,
        /// renaming one would change which strings parse.
        /// </summary>
        WeightPackageLabel = 167,
        WeigthSetMealLabel = 168,
        WholeOrder = AddFood,
        WholeOrderCallUpMenu = AddFood,
        WholeOrderPushMenu = RouseFoodAll,
        WholeOrderReturnMenu = FoodBackAll,
        /// <summary>
        /// The Chinese names are further aliases. 催菜单 equals RouseFood (34), the same value as
        /// Hurry and PushMenu.
        /// </summary>
        催菜单 = RouseFood,
        分单总单 = AddFood,
        厨打分单 = AddFood,
        厨打总单 = AddFood,
        叫起单 = AddFood,
        商品标签 = LabelFk1,
        客户联 = SingleStation,
        秤重标签 = LabelFk2,
        /// <summary>
        /// 退菜单 is FoodBack (32), shared with ChooseEat, ReturnFood, ReturnForInTheKitchen and
        /// ReturnMenu, while the whole-order return names map to FoodBackAll (35).
        /// </summary>
        退菜单 = FoodBack,
    }
}
