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
        // 调用方使用的第二套模板名称，取 41 起互不相同的值（与上面的模板编码不重复）
        AddFoodBill = 41,
        Advance = 42,
        AlwaysSingleAddFood = 43,
        AlwaysSingleAddFoodA4 = 44,
        AppDeliverOrder = 45,
        Bill = 46,
        BillFk = 47,
        BranchTotalSingle = 48,
        CallUp = 49,
        CallUpMenu = 50,
        CallUpTotal = 51,
        CalledList = 52,
        CashTransfer = 53,
        Catering = 54,
        Change = 55,
        ChangeFoodAndDrink = 56,
        ChangeTable = 57,
        ChangeTablePrinter = 58,
        ChangeTableTicket = 59,
        CheckIn = 60,
        CheckOutTicket = 61,
        ChooseEat = 62,
        ConnectMemberPrinter = 63,
        ConsumeFk = 64,
        Customer = 65,
        CustomerOrder = 66,
        Daily = 67,
        DaySellDetailReport = 68,
        DineIn = 69,
        Distribution = 70,
        DistributionFkAddFood = 71,
        DistributionFkAddFoodA4 = 72,
        DistributionTicket = 73,
        Ditribution = 74,
        EmployeeOrder = 75,
        ExectuBill = 76,
        GuestTicket = 77,
        Hurry = 78,
        InTheKitchenBranch = 79,
        IndividualAddFood = 80,
        IndividualAddFoodA4 = 81,
        Kitchen = 82,
        Kitchen1 = 83,
        Kitchen2 = 84,
        Kitchen3 = 85,
        Kitchen4 = 86,
        Kitchen5 = 87,
        Kitchen6 = 88,
        Kitchen7 = 89,
        KitchenBill = 90,
        KitchenDetial = 91,
        KitchenDoc = 92,
        KitchenLabel = 93,
        KitchenLabel_A = 94,
        KitchenOrder = 95,
        KitchenOrderMaster = 96,
        KitchenSheet = 97,
        KitchenSingle = 98,
        KitchenSum = 99,
        Label = 100,
        LabelUnit = 101,
        Label_A = 102,
        Label_B = 103,
        Label_C = 104,
        Label_D = 105,
        MemberPrinter = 106,
        MilkTeaLabel = 107,
        MilkTeaLable = 108,
        NewOrderReturnFood = 109,
        NewReturnFood = 110,
        OrderCalledList = 111,
        OrderForOrderList = 112,
        OrderRoom = 113,
        OrderUrgeReceipt = 114,
        OutsourcingBill = 115,
        PackageLabel = 116,
        PaymentReceipt = 117,
        PlaceOrder = 118,
        PosDoc = 119,
        PreCheckOut = 120,
        PreKnot = 121,
        PrintBIll = 122,
        PrintofMemberRecharge = 123,
        ProductLabel = 124,
        ProductLabel1 = 125,
        PushMenu = 126,
        Recharge = 127,
        RefundFk = 128,
        RefundTicket = 129,
        RepartReceipt = 130,
        ReplaceDesk = 131,
        ReportSheetFk = 132,
        ReturnFood = 133,
        ReturnForInTheKitchen = 134,
        ReturnMenu = 135,
        ReturnTotal = 136,
        ReturnTotalInKitchen = 137,
        SalesReport = 138,
        SelfCallUpTotal = 139,
        SerialTotal = 140,
        SetMealLabel = 141,
        Settle = 142,
        Sign = 143,
        SingleStationAddFood = 144,
        SingleStationAddFoodA4 = 145,
        SplitTotal = 146,
        Tag = 147,
        TagA = 148,
        TagB = 149,
        TagC = 150,
        TagD = 151,
        TagInStore = 152,
        TagOutsourcing = 153,
        TakeOutFkAddFood = 154,
        TakeOutFkAddFoodA4 = 155,
        TakeOutSingleForDelivery = 156,
        TakeOutSingleForLabel = 157,
        TakeOutSingleForReceipt = 158,
        TakeawayReceipt = 159,
        TakeoutTicket = 160,
        Test = 161,
        TopUpTicket = 162,
        TotalInKitchen = 163,
        TotalReceipt = 164,
        UrgeReceipt = 165,
        WeighLabel = 166,
        WeightPackageLabel = 167,
        WeigthSetMealLabel = 168,
        WholeOrder = 169,
        WholeOrderCallUpMenu = 170,
        WholeOrderPushMenu = 171,
        WholeOrderReturnMenu = 172,
        催菜单 = 173,
        分单总单 = 174,
        厨打分单 = 175,
        厨打总单 = 176,
        叫起单 = 177,
        商品标签 = 178,
        商品标签二 = 179,
        客户联 = 180,
        服饰吊牌 = 181,
        标签FK1 = 182,
        秤重标签 = 183,
        退菜单 = 184,
    }
}
