namespace Selvania.Model
{
    /// <summary>
    /// 商品类型（sv_product_type）
    /// </summary>
    public enum EnumProductType
    {
        普通 = 0,
        套餐 = 2,
        Package = 套餐,
    }

    /// <summary>
    /// 商品类型常量：调用方既强转 (int) 又直接与 int 比较，故用常量
    /// </summary>
    public static class ProductType
    {
        public const int NORMAL = 0;
        public const int PACKAGE = 2;
        /// <summary>
        /// 套餐（餐饮）
        /// </summary>
        public const int WithCombo = 2;
        /// <summary>
        /// 包装（打包类）商品
        /// </summary>
        public const int Packaging = 2;
    }

    /// <summary>
    /// 计价方式常量（Product.PricingMethod）
    /// </summary>
    public static class PricingMethod
    {
        /// <summary>
        /// 计件
        /// </summary>
        public const int Pieces = 0;
        public const int Unit = 0;
        /// <summary>
        /// 称重
        /// </summary>
        public const int Weighting = 1;
        public const int Weight = 1;
    }

    /// <summary>
    /// 订单商品状态
    /// </summary>
    public enum EnumSettleStatusOfOrderProduct
    {
        正常 = 0,
        已赠菜 = 1,
        已退菜 = 2,
    }

    /// <summary>
    /// 订单商品退菜状态
    /// </summary>
    public enum EnumSettleReturnStatusOfOrderProduct
    {
        正常 = 0,
        退菜 = 2,
    }

    /// <summary>
    /// 订单商品叫起状态
    /// </summary>
    public enum EnumCallUpStatusOfOrderProduct
    {
        正常 = 0,
        等叫 = 1,
    }

    /// <summary>
    /// 订单付款状态
    /// </summary>
    public enum EnumSettleStatusOfOrderPayment
    {
        待付款 = 0,
        已付款 = 1,
    }

    /// <summary>
    /// 桌台状态（订单显示为桌台时）
    /// </summary>
    public enum EnumCateringTableStatus
    {
        已下单 = 4,
    }

    /// <summary>
    /// 退货/退菜状态
    /// </summary>
    public enum EnumReturnStatus
    {
        Normal = 0,
        HasReturn = 1,
    }

    /// <summary>
    /// 退货状态常量（与 int 的 StatusOfReturn 直接比较）
    /// </summary>
    public static class ReturnStatus
    {
        public const int OfReturned = (int)EnumReturnStatus.HasReturn;
    }

    /// <summary>
    /// 桌台状态常量（CateringTable.Status），值与 EnumTableUsingState 一致并扩展
    /// </summary>
    public static class TableStatus
    {
        /// <summary>
        /// 已开台（待下单）
        /// </summary>
        public const int Open = (int)EnumTableUsingState.WaitForState;
        /// <summary>
        /// 已下单（使用中）
        /// </summary>
        public const int Potted = (int)EnumTableUsingState.InUseState;
        /// <summary>
        /// 挂单
        /// </summary>
        public const int WithoutList = 6;
        /// <summary>
        /// 反结账后已下单（Selvania.Catering 桌台购物车按 6 判断）
        /// </summary>
        public const int AntiSettlementPotted = 6;
        /// <summary>
        /// 待结账（反结账的单）
        /// </summary>
        public const int 待结账 = AntiSettlementPotted;
        /// <summary>
        /// 留单
        /// </summary>
        public const int KEEP_ORDER = 7;
    }

    /// <summary>
    /// 会员充值记录类型
    /// </summary>
    public enum MemberRechargeItemType
    {
        MR_DESC_RECHARGE = 0,
        MR_DESC_OPENCARD = 1,
        MR_DESC_ORDER = 2,
        MR_DESC_CANCEL_ORDER = 3,
    }

    /// <summary>
    /// 快速下单类型（作为虚拟区域Id）
    /// </summary>
    public enum QuickOrderType : long
    {
        /// <summary>
        /// 补单
        /// </summary>
        MakeUpOrders = -1,
    }

    /// <summary>
    /// 订单状态
    /// </summary>
    public enum OrderStatus
    {
        /// <summary>
        /// 挂单
        /// </summary>
        HangUp = 1,
    }

    /// <summary>
    /// 客户端类型
    /// </summary>
    public enum ClientType
    {
        POS = 0,
        Server = 1,
    }

    /// <summary>
    /// 打印机用途，值与打印记录的PrintMode相同
    /// </summary>
    public enum PrinterModule
    {
        Label = 0,
        Kitchen = 1,
        Counter = 2,
    }
}
