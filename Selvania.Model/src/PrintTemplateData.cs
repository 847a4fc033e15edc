/*
 * Defines the data objects filled in for receipt, label, member, handover and table-change
 * printing, and the layout tree a receipt template is built from. The *TemplateData classes are
 * flat bags of strings and numbers, and their list and dictionary members start empty so callers
 * can add to them directly. PageInfo, BlockInfo and InlineInfo form a tree of blocks and inline
 * text, and each of them inherits FontInfo's nullable style settings. Parent is excluded from
 * JSON, which keeps child-to-parent links out of a serialized template. Label layouts use a flat
 * name-to-block dictionary instead of a tree.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;

namespace Selvania.Model
{
    /// <summary>
    /// 小票打印数据
    /// </summary>
    public class PrinterTemplateData
    {
        public string Title { get; set; }
        public string ShopName { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string OrderNo { get; set; }
        public string SerialNo { get; set; }
        public string TableNo { get; set; }
        public string Cashier { get; set; }
        public string MemberName { get; set; }
        public string MemberCardNo { get; set; }
        public string PhoneOfMember { get; set; }
        public string AddressOfMember { get; set; }
        public string DeliveryMethod { get; set; }
        public string DiscountType { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// This is a string, like SerialNo and TableNo, so callers format the value before filling
        /// it in.
        /// </summary>
        public string NumberOfDishes { get; set; }
        public string OrderStatus { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentStatus { get; set; }
        /// <summary>
        /// PrinterId, PrinterIp and PrinterPort name the target printer. The port is kept as a
        /// string and is not parsed here.
        /// </summary>
        public long PrinterId { get; set; }
        public string PrinterIp { get; set; }
        public string PrinterPort { get; set; }
        /// <summary>
        /// Both times are nullable, so a receipt can leave either unset.
        /// </summary>
        public DateTime? OrderTime { get; set; }
        public DateTime? SettleTime { get; set; }
        public int PersonNum { get; set; }
        public int GoodsTatolCount { get; set; }
        public int Integral { get; set; }
        public int IntegralSum { get; set; }
        /// <summary>
        /// Both lists start empty, so a receipt with no goods or tips serializes them as empty
        /// arrays unless a caller assigns null.
        /// </summary>
        public List<GoodsInfo> GoodsList { get; set; } = new List<GoodsInfo>();
        public List<string> Tips { get; set; } = new List<string>();
        /// <summary>
        /// 可用余额
        /// </summary>
        public double AvailableAmount { get; set; }
        /// <summary>
        /// 找零
        /// </summary>
        public double Change { get; set; }
        /// <summary>
        /// 优惠
        /// </summary>
        public double Coupon { get; set; }
        /// <summary>
        /// 运费
        /// </summary>
        public double Freight { get; set; }
        /// <summary>
        /// 商品合计
        /// </summary>
        public double GoodsTatol { get; set; }
        /// <summary>
        /// 会员消费
        /// </summary>
        public double MemberConsumption { get; set; }
        /// <summary>
        /// 原价（应收）
        /// </summary>
        public double OriginalPrice { get; set; }
        /// <summary>
        /// 实收
        /// </summary>
        public double PaidIn { get; set; }
        /// <summary>
        /// 抹零
        /// </summary>
        public double WipeZero { get; set; }
    }

    /// <summary>
    /// 小票商品行
    /// </summary>
    public class GoodsInfo
    {
        public string Name { get; set; }
        public string BarCode { get; set; }
        /// <summary>
        /// Count is a double so that fractional quantities fit.
        /// </summary>
        public double Count { get; set; }
        public double Coupon { get; set; }
        public double OriginalPrice { get; set; }
        /// <summary>
        /// TotalPrice is stored on its own. Nothing here derives it from UnitPrice and Count.
        /// </summary>
        public double TotalPrice { get; set; }
        public double UnitPrice { get; set; }
        /// <summary>
        /// 是否套餐子商品
        /// </summary>
        public bool IsChild { get; set; }
        /// <summary>
        /// ShowCoupon is a separate switch, so a line can carry a Coupon amount while ShowCoupon is
        /// false.
        /// </summary>
        public bool ShowCoupon { get; set; }
        public EnumPricingMethod PricingMethod { get; set; }
        public int Status { get; set; }
    }

    /// <summary>
    /// 标签打印数据
    /// </summary>
    public class LabelTemplateData
    {
        public string Title { get; set; }
        public string ShopName { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Barcode { get; set; }
        public string NumberOfDishes { get; set; }
        public string OrderNo { get; set; }
        public string SerialNo { get; set; }
        public string TableNo { get; set; }
        public string Specs { get; set; }
        public string ProductionAddress { get; set; }
        public string ShelfLife { get; set; }
        public long PrinterId { get; set; }
        public string PrinterIp { get; set; }
        public string PrinterPort { get; set; }
        /// <summary>
        /// This is a double, matching GoodsInfo.Count.
        /// </summary>
        public double Count { get; set; }
        public DateTime? OrderTime { get; set; }
        /// <summary>
        /// ProductionDate is not nullable, unlike OrderTime, so it reads DateTime.MinValue until
        /// assigned.
        /// </summary>
        public DateTime ProductionDate { get; set; }
        /// <summary>
        /// The list starts empty, so a label with no tastes never needs a null check here.
        /// </summary>
        public List<string> Taste { get; set; } = new List<string>();
        public double TotalPrice { get; set; }
        public double UnitPrice { get; set; }
        /// <summary>
        /// Null means no member price was given, which is different from a price of 0.
        /// </summary>
        public double? UnitPriceOfMember { get; set; }
    }

    /// <summary>
    /// 会员充值/消费打印数据
    /// </summary>
    public class MemberTemplateData
    {
        public string ShopName { get; set; }
        public string Name { get; set; }
        public string CardNo { get; set; }
        public string LevelName { get; set; }
        public string DealType { get; set; }
        public string PaymentMethod { get; set; }
        public string Note { get; set; }
        public DateTime? OperateTime { get; set; }
        /// <summary>
        /// Amount, AmountOfBefore and AmountOfAfter are stored separately. Nothing here computes
        /// AmountOfAfter from the other two.
        /// </summary>
        public double Amount { get; set; }
        public double AmountOfAfter { get; set; }
        public double AmountOfBefore { get; set; }
        public double AmountOfGive { get; set; }
        public double IntegralOfGive { get; set; }
    }

    /// <summary>
    /// 交班打印数据
    /// </summary>
    public class ConnectTemplateData
    {
        public string Title { get; set; }
        public string ShopName { get; set; }
        public string Cashier { get; set; }
        public DateTime? BeginTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int CountOfPay { get; set; }
        /// <summary>
        /// These are keyed by a name string. Dictionary.Add throws on a repeated key while the
        /// indexer overwrites the old value, so amounts with the same name have to be merged before
        /// they are stored.
        /// </summary>
        public Dictionary<string, double> AmountByCoupon { get; set; } = new Dictionary<string, double>();
        public Dictionary<string, double> AmountByPaymentMethod { get; set; } = new Dictionary<string, double>();
        public Dictionary<string, double> AmountByRefund { get; set; } = new Dictionary<string, double>();
        /// <summary>
        /// 充值：支付方式 -> (笔数, 金额)
        /// </summary>
        public Dictionary<string, Tuple<int, double>> AmountByRecharge { get; set; } = new Dictionary<string, Tuple<int, double>>();
        /// <summary>
        /// Starts empty. Each CategoryInfo holds its own goods list and total.
        /// </summary>
        public List<CategoryInfo> CategoryList { get; set; } = new List<CategoryInfo>();
        /// <summary>
        /// The totals are separate stored fields. They are not summed from the dictionaries when
        /// read.
        /// </summary>
        public double TotalOfAmountByCoupon { get; set; }
        public double TotalOfAmountByPaymentMethod { get; set; }
        public double TotalOfAmountByRecharge { get; set; }
        public double TotalOfAmountByRefund { get; set; }
        public double TotalOfCategory { get; set; }
        /// <summary>
        /// 营业额
        /// </summary>
        public double Turnover { get; set; }
    }

    /// <summary>
    /// 分类汇总
    /// </summary>
    public class CategoryInfo
    {
        public string Name { get; set; }
        public List<GoodsInfo> GoodsList { get; set; } = new List<GoodsInfo>();
        public double TotalPrice { get; set; }
    }

    /// <summary>
    /// 换台打印数据
    /// </summary>
    public class ChangeTableTemplateData
    {
        public string Title { get; set; }
        public string OriginalTableName { get; set; }
        public string TargetTableName { get; set; }
        public string Note { get; set; }
        public DateTime? ChangedTime { get; set; }
    }

    /// <summary>
    /// 字体信息，未设置的项沿用上级
    /// </summary>
    public class FontInfo
    {
        /// <summary>
        /// FontFamily is a reference type, so null already means unset and it needs no Nullable
        /// wrapper like the other settings.
        /// </summary>
        public string FontFamily { get; set; }
        /// <summary>
        /// 字号（pt）
        /// </summary>
        public double? FontSize { get; set; }
        public bool? IsBold { get; set; }
        public bool? IsItalic { get; set; }
        public double? LineHeight { get; set; }
        /// <summary>
        /// This is the WPF TextAlignment from System.Windows, so the model depends on that
        /// assembly.
        /// </summary>
        public TextAlignment? TextAlignment { get; set; }
        /// <summary>
        /// 上级（渲染时设置，不保存）
        /// </summary>
        [JsonIgnore]
        public FontInfo Parent { get; set; }
    }

    /// <summary>
    /// 打印页
    /// </summary>
    public class PageInfo : FontInfo
    {
        /// <summary>
        /// Initialized empty, unlike BlockInfo.Blocks and InLines, which stay null until set.
        /// </summary>
        public List<BlockInfo> Blocks { get; set; } = new List<BlockInfo>();
        /// <summary>
        /// Padding is a struct, so an unset value is all zeros rather than null.
        /// </summary>
        public Padding Padding { get; set; }
        public Padding PagePadding { get; set; }
        /// <summary>
        /// 纸张宽度（cm）
        /// </summary>
        public int PageWidth { get; set; }
    }

    /// <summary>
    /// 打印块（段落、表格、行、单元格、分隔线）
    /// </summary>
    public class BlockInfo : FontInfo
    {
        /// <summary>
        /// 绑定名
        /// </summary>
        public string Name { get; set; }
        public BlockType Type { get; set; }
        /// <summary>
        /// Blocks and InLines are null by default, so code that walks the tree must check them
        /// before iterating.
        /// </summary>
        public List<BlockInfo> Blocks { get; set; }
        public List<InlineInfo> InLines { get; set; }
        /// <summary>
        /// 表格列宽（按比例）
        /// </summary>
        public IEnumerable<double> Columns { get; set; }
        /// <summary>
        /// Null means no span was set.
        /// </summary>
        public int? ColumnSpan { get; set; }
        public Padding Padding { get; set; }
        /// <summary>
        /// IsHide is a plain bool, not a nullable FontInfo setting, so it has no unset state and
        /// defaults to false.
        /// </summary>
        public bool IsHide { get; set; }
    }

    /// <summary>
    /// 行内文本
    /// </summary>
    public class InlineInfo : FontInfo
    {
        public string Text { get; set; }
        public bool IsHide { get; set; }
    }

    /// <summary>
    /// 边距
    /// </summary>
    public struct Padding
    {
        /// <summary>
        /// This is a struct exposed through properties, so page.Padding.Left = 1 does not compile.
        /// Callers must assign a whole new Padding value.
        /// </summary>
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    /// <summary>
    /// 标签打印页
    /// </summary>
    public class PageInfoOfLabel
    {
        /// <summary>
        /// Blocks are looked up by name. The dictionary starts empty, and a missing name throws
        /// with the indexer but not with TryGetValue.
        /// </summary>
        public Dictionary<string, BlockInfoOfLabel> Blocks { get; set; } = new Dictionary<string, BlockInfoOfLabel>();
    }

    /// <summary>
    /// 标签块
    /// </summary>
    public class BlockInfoOfLabel
    {
        public string Text { get; set; }
        public bool IsHide { get; set; }
    }
}
