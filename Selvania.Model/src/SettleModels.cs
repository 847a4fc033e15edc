/*
 * Holds the checkout data: a settled order with its line items, package groups, members, and a
 * clerk's permission flags. SettleOfOrder carries the order-level amounts and statuses plus an
 * observable collection of SettleOfProduct lines. Each line can nest package sub-lines grouped by
 * PackageProductGroup. SettleOfProduct raises change notices through PropertyChangedBase, and it
 * re-announces its computed Discount and TotalOfSales whenever one of their parts changes.
 * Permission.GrantAll uses reflection to switch on every bool flag in its five permission areas.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Selvania.Frame.Mvvm;
using Selvania.Model.BaseModel;

namespace Selvania.Model
{
    /// <summary>
    /// 结算订单
    /// </summary>
    public class SettleOfOrder : DBModelBase
    {
        /// <summary>
        /// A plain long stored with the order. As a simple property it is compared by
        /// SettleOfOrderComparer like any other field.
        /// </summary>
        public long OrderId { get; set; }
        /// <summary>
        /// Two payment slots, A and B, each pair a type name with an amount so one order can be
        /// split between two methods. The amounts are stored as given, and no member here ties them
        /// to AmountOfPaid.
        /// </summary>
        public string PaymentTypeA { get; set; }
        public double PaymentMoneyA { get; set; }
        public string PaymentTypeB { get; set; }
        public double PaymentMoneyB { get; set; }
        /// <summary>
        /// 找零
        /// </summary>
        public double Change { get; set; }
        /// <summary>
        /// 抹零
        /// </summary>
        public double WipeZero { get; set; }
        public double Discount { get; set; }
        public double DiscountOfMember { get; set; }
        public string Authcode { get; set; }
        /// <summary>
        /// Id of the WithoutList record the order belongs to. Its state sits in StatusOfWithoutList
        /// as a raw int.
        /// </summary>
        public long WithoutListId { get; set; }
        public int StatusOfWithoutList { get; set; }
        /// <summary>
        /// The status fields are plain ints, so enum values must be cast to int before they are
        /// compared or assigned.
        /// </summary>
        public int PaymentType { get; set; }
        public int StatusOfAccept { get; set; }
        public int StatusOfPayment { get; set; }
        public int StatusOfDelivery { get; set; }
        public int StatusOfPrint { get; set; }
        /// <summary>
        /// OrderTime is nullable and may stay unset, while SettleTime is a plain DateTime that
        /// reads DateTime.MinValue until assigned.
        /// </summary>
        public DateTime? OrderTime { get; set; }
        public DateTime SettleTime { get; set; }
        /// <summary>
        /// 商品明细（JSON），与 Products 对应
        /// </summary>
        public string ProductsJson { get; set; }
        public string SystemNo { get; set; }
        public int OrderSource { get; set; }
        /// <summary>
        /// 是否为新加的单（未下单）
        /// </summary>
        public bool IsAddNew { get; set; }
        /// <summary>
        /// 应收
        /// </summary>
        public double AmountOfReceivable { get; set; }
        /// <summary>
        /// 实收
        /// </summary>
        public double AmountOfPaid { get; set; }
        public string ShopName { get; set; }
        public int IntegralOfDeduction { get; set; }
        public string SerialNo { get; set; }
        public string SerialNoDaily { get; set; }
        public int Integral { get; set; }
        /// <summary>
        /// 是否反结账
        /// </summary>
        public bool IsAntiSettlement { get; set; }
        /// <summary>
        /// These four switches are bools, so SettleOfOrderComparer compares them. Toggling any one
        /// makes two otherwise equal orders differ.
        /// </summary>
        public bool SwitchOfMemberGroup { get; set; }
        public bool SwitchOfRankDemotion { get; set; }
        public bool SwitchOfRankPromotion { get; set; }
        public bool SwitchOfAvailableIntegral { get; set; }
        public string DeliveryMethod { get; set; }
        public int GivingType { get; set; }
        public int Deserved { get; set; }
        public long MemberId { get; set; }
        public string MemberName { get; set; }
        public string MemberCardNo { get; set; }
        public string MemberPhone { get; set; }
        public string MemberAddress { get; set; }
        public long TableId { get; set; }
        public string TableName { get; set; }
        public int NumberOfPeople { get; set; }
        public DateTime? TableOpenTime { get; set; }
        /// <summary>
        /// 结账后不清桌
        /// </summary>
        public bool NotClearTable { get; set; }
        /// <summary>
        /// CouponId is an int, while the other ids on the order are long.
        /// </summary>
        public int CouponId { get; set; }
        public double AmountOfCoupon { get; set; }
        public double DiscountOfCoupon { get; set; }

        /// <summary>
        /// 打印用的提示
        /// </summary>
        public List<string> Tips { get; set; } = new List<string>();

        /// <summary>
        /// 商品明细
        /// </summary>
        public ObservableCollection<SettleOfProduct> Products { get; set; } = new ObservableCollection<SettleOfProduct>();

        /// <summary>
        /// 复制订单（商品明细为新的空集合，由调用方加入要下单/打印的菜品）
        /// </summary>
        public SettleOfOrder Copy()
        {
            // MemberwiseClone is shallow: every field, including those inherited from DBModelBase,
            // is copied as is. Reference members such as Tips therefore end up shared, so adding a
            // tip to the copy also changes the original.
            var order = (SettleOfOrder)this.MemberwiseClone();
            // Only Products is replaced, so lines added to the copy never appear in the original's
            // collection.
            order.Products = new ObservableCollection<SettleOfProduct>();
            return order;
        }

        /// <summary>
        /// 整单优惠金额：应收减实收
        /// </summary>
        [JsonIgnore]
        public double CouponOfOrder
        {
            // Example: receivable 100 and paid 85.5 give 14.5. If paid is 105, the difference of
            // -5 is clamped to 0. Math.Round rounds to even at exact midpoints. Being a readable
            // double, this property is also compared by SettleOfOrderComparer.
            get { return Math.Max(0, Math.Round(this.AmountOfReceivable - this.AmountOfPaid, 2)); }
        }
    }

    /// <summary>
    /// 结算商品（购物车行）
    /// </summary>
    public class SettleOfProduct : PropertyChangedBase
    {
        /// <summary>
        /// Every property here follows one pattern: a private field plus a setter that calls
        /// PropertyChangedBase.Set with a lambda naming the property, so bindings see the change.
        /// </summary>
        private long onlineId;
        public long OnlineId { get { return this.onlineId; } set { this.Set(ref this.onlineId, value, q => q.OnlineId); } }

        private Product product;
        public Product Product { get { return this.product; } set { this.Set(ref this.product, value, q => q.Product); } }

        /// <summary>
        /// A double, so weighed goods can hold fractional amounts.
        /// </summary>
        private double quantityOfBuy;
        /// <summary>
        /// 购买数量（称重时为重量）
        /// </summary>
        public double QuantityOfBuy { get { return this.quantityOfBuy; } set { this.Set(ref this.quantityOfBuy, value, q => q.QuantityOfBuy); } }

        /// <summary>
        /// 折扣（乘数，如 0.85）：商品折扣乘以会员折扣
        /// </summary>
        public double Discount { get { return this.DiscountOfProduct * this.DiscountOfMember; } }

        /// <summary>
        /// Both discount factors start at 1, meaning no discount, so Discount on a fresh line is 1
        /// × 1 = 1. With a product factor of 0.9 and a member factor of 0.95 it reads 0.855.
        /// </summary>
        private double discountOfMember = 1;
        /// <summary>
        /// Discount has no field of its own, so this setter raises a change for it whenever Set
        /// returns true. DiscountOfProduct does the same below.
        /// </summary>
        public double DiscountOfMember { get { return this.discountOfMember; } set { if (this.Set(ref this.discountOfMember, value, q => q.DiscountOfMember)) this.OnPropertyChanged("Discount"); } }

        private double discountOfProduct = 1;
        public double DiscountOfProduct { get { return this.discountOfProduct; } set { if (this.Set(ref this.discountOfProduct, value, q => q.DiscountOfProduct)) this.OnPropertyChanged("Discount"); } }

        private int groupId;
        public int GroupId { get { return this.groupId; } set { this.Set(ref this.groupId, value, q => q.GroupId); } }

        private bool isByBarCode;
        public bool IsByBarCode { get { return this.isByBarCode; } set { this.Set(ref this.isByBarCode, value, q => q.IsByBarCode); } }

        private bool isCross;
        /// <summary>
        /// 是否划菜
        /// </summary>
        public bool IsCross { get { return this.isCross; } set { this.Set(ref this.isCross, value, q => q.IsCross); } }

        private bool isGift;
        /// <summary>
        /// 是否赠送
        /// </summary>
        public bool IsGift { get { return this.isGift; } set { this.Set(ref this.isGift, value, q => q.IsGift); } }

        private bool isMemberPrice;
        public bool IsMemberPrice { get { return this.isMemberPrice; } set { this.Set(ref this.isMemberPrice, value, q => q.IsMemberPrice); } }

        private bool isNew;
        public bool IsNew { get { return this.isNew; } set { this.Set(ref this.isNew, value, q => q.IsNew); } }

        private bool isRequired;
        public bool IsRequired { get { return this.isRequired; } set { this.Set(ref this.isRequired, value, q => q.IsRequired); } }

        private bool isSelected;
        public bool IsSelected { get { return this.isSelected; } set { this.Set(ref this.isSelected, value, q => q.IsSelected); } }

        private bool isUnpack;
        /// <summary>
        /// 是否打包
        /// </summary>
        public bool IsUnpack { get { return this.isUnpack; } set { this.Set(ref this.isUnpack, value, q => q.IsUnpack); } }

        private double minimumPrice;
        public double MinimumPrice { get { return this.minimumPrice; } set { this.Set(ref this.minimumPrice, value, q => q.MinimumPrice); } }

        private DateTime? orderTime;
        public DateTime? OrderTime { get { return this.orderTime; } set { this.Set(ref this.orderTime, value, q => q.OrderTime); } }

        private double originalPriceOfProduct;
        public double OriginalPriceOfProduct { get { return this.originalPriceOfProduct; } set { this.Set(ref this.originalPriceOfProduct, value, q => q.OriginalPriceOfProduct); } }

        /// <summary>
        /// The list properties start as empty lists, so their getters return null only if a caller
        /// assigns null. Adding to or removing from a list in place raises no notice; only
        /// assigning a new list does.
        /// </summary>
        private List<PackageProductGroup> packageProductGroups = new List<PackageProductGroup>();
        /// <summary>
        /// 套餐分组
        /// </summary>
        public List<PackageProductGroup> PackageProductGroups { get { return this.packageProductGroups; } set { this.Set(ref this.packageProductGroups, value, q => q.PackageProductGroups); } }

        /// <summary>
        /// Sub-lines are SettleOfProduct objects themselves, so a package line can hold lines with
        /// their own prices, statuses and tastes.
        /// </summary>
        private List<SettleOfProduct> packageProducts = new List<SettleOfProduct>();
        /// <summary>
        /// 套餐子商品
        /// </summary>
        public List<SettleOfProduct> PackageProducts { get { return this.packageProducts; } set { this.Set(ref this.packageProducts, value, q => q.PackageProducts); } }

        private string remarks;
        public string Remarks { get { return this.remarks; } set { this.Set(ref this.remarks, value, q => q.Remarks); } }

        private string serialNo;
        public string SerialNo { get { return this.serialNo; } set { this.Set(ref this.serialNo, value, q => q.SerialNo); } }

        private int status;
        public int Status { get { return this.status; } set { this.Set(ref this.status, value, q => q.Status); } }

        private int statusOfCallUp;
        /// <summary>
        /// 叫起状态
        /// </summary>
        public int StatusOfCallUp { get { return this.statusOfCallUp; } set { this.Set(ref this.statusOfCallUp, value, q => q.StatusOfCallUp); } }

        private int statusOfReturn;
        /// <summary>
        /// 退菜状态
        /// </summary>
        public int StatusOfReturn { get { return this.statusOfReturn; } set { this.Set(ref this.statusOfReturn, value, q => q.StatusOfReturn); } }

        /// <summary>
        /// TasteJson and ChargingJson are separate strings next to the Tastes list. Setting one
        /// does not update the other.
        /// </summary>
        private string tasteJson;
        public string TasteJson { get { return this.tasteJson; } set { this.Set(ref this.tasteJson, value, q => q.TasteJson); } }

        private string chargingJson;
        public string ChargingJson { get { return this.chargingJson; } set { this.Set(ref this.chargingJson, value, q => q.ChargingJson); } }

        private List<Taste> tastes = new List<Taste>();
        /// <summary>
        /// 口味
        /// </summary>
        public List<Taste> Tastes { get { return this.tastes; } set { this.Set(ref this.tastes, value, q => q.Tastes); } }

        /// <summary>
        /// TotalOfSales is computed on each read, so each of its three parts re-announces it when
        /// Set returns true. Example: product 30 + taste 2 + add-price 3 gives 35.
        /// </summary>
        private double totalOfAddPrice;
        public double TotalOfAddPrice { get { return this.totalOfAddPrice; } set { if (this.Set(ref this.totalOfAddPrice, value, q => q.TotalOfAddPrice)) this.OnPropertyChanged("TotalOfSales"); } }

        private double totalOfProduct;
        public double TotalOfProduct { get { return this.totalOfProduct; } set { if (this.Set(ref this.totalOfProduct, value, q => q.TotalOfProduct)) this.OnPropertyChanged("TotalOfSales"); } }

        /// <summary>
        /// 销售金额：商品金额 + 口味金额 + 加价金额
        /// </summary>
        public double TotalOfSales { get { return this.TotalOfProduct + this.TotalOfTaste + this.TotalOfAddPrice; } }

        private double totalOfTaste;
        public double TotalOfTaste { get { return this.totalOfTaste; } set { if (this.Set(ref this.totalOfTaste, value, q => q.TotalOfTaste)) this.OnPropertyChanged("TotalOfSales"); } }

        private int typeOfServiceFee;
        public int TypeOfServiceFee { get { return this.typeOfServiceFee; } set { this.Set(ref this.typeOfServiceFee, value, q => q.TypeOfServiceFee); } }

        /// <summary>
        /// UnitPriceOfSales is also computed on read, but unlike TotalOfSales no setter of its
        /// three parts raises a change for it.
        /// </summary>
        private double unitPriceOfAddPrice;
        public double UnitPriceOfAddPrice { get { return this.unitPriceOfAddPrice; } set { this.Set(ref this.unitPriceOfAddPrice, value, q => q.UnitPriceOfAddPrice); } }

        private double unitPriceOfOriginal;
        public double UnitPriceOfOriginal { get { return this.unitPriceOfOriginal; } set { this.Set(ref this.unitPriceOfOriginal, value, q => q.UnitPriceOfOriginal); } }

        /// <summary>
        /// Example of UnitPriceOfSales: product 12 + taste 1 + add-price 0.5 = 13.5.
        /// UnitPriceOfOriginal and UnitPriceOfUnpack are not part of that sum.
        /// </summary>
        private double unitPriceOfProduct;
        public double UnitPriceOfProduct { get { return this.unitPriceOfProduct; } set { this.Set(ref this.unitPriceOfProduct, value, q => q.UnitPriceOfProduct); } }

        /// <summary>
        /// 销售单价：商品单价 + 口味单价 + 加价单价
        /// </summary>
        public double UnitPriceOfSales { get { return this.UnitPriceOfProduct + this.UnitPriceOfTaste + this.UnitPriceOfAddPrice; } }

        private double unitPriceOfTaste;
        public double UnitPriceOfTaste { get { return this.unitPriceOfTaste; } set { this.Set(ref this.unitPriceOfTaste, value, q => q.UnitPriceOfTaste); } }

        private double unitPriceOfUnpack;
        public double UnitPriceOfUnpack { get { return this.unitPriceOfUnpack; } set { this.Set(ref this.unitPriceOfUnpack, value, q => q.UnitPriceOfUnpack); } }

        /// <summary>
        /// WithoutListId and WithoutListProductId tie the line to a WithoutList record and its
        /// line, in the same way as SettleOfOrder.WithoutListId.
        /// </summary>
        private long withoutListId;
        public long WithoutListId { get { return this.withoutListId; } set { this.Set(ref this.withoutListId, value, q => q.WithoutListId); } }

        private long withoutListProductId;
        public long WithoutListProductId { get { return this.withoutListProductId; } set { this.Set(ref this.withoutListProductId, value, q => q.WithoutListProductId); } }
    }

    /// <summary>
    /// 套餐分组
    /// </summary>
    public class PackageProductGroup
    {
        /// <summary>
        /// GroupId, Name, Sort and Type are plain stored values.
        /// </summary>
        public int GroupId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The list starts empty, and SettleOfProduct.PackageProductGroups holds a line's groups.
        /// </summary>
        public List<SettleOfProduct> PackageProducts { get; set; } = new List<SettleOfProduct>();
        /// <summary>
        /// 已选数量
        /// </summary>
        public int SelectedCount { get; set; }
        public int Sort { get; set; }
        /// <summary>
        /// 可选总数
        /// </summary>
        public int Total { get; set; }
        public int Type { get; set; }
    }

    /// <summary>
    /// 服务费
    /// </summary>
    public class ServiceFee
    {
        public string Name { get; set; }
        public double Price { get; set; }
        public int Type { get; set; }
        public double Unit { get; set; }
    }

    /// <summary>
    /// 会员
    /// </summary>
    public class Member : DBModelBase
    {
        /// <summary>
        /// MemberComparer compares only simple properties. The MemberTags list is skipped, while
        /// MemberTagsJson and Password, being strings, are compared.
        /// </summary>
        public string Address { get; set; }
        public string Avatar { get; set; }
        /// <summary>
        /// 称呼
        /// </summary>
        public string Call { get; set; }
        public string CardNo { get; set; }
        public string Email { get; set; }
        public string Hobby { get; set; }
        public string MemberGroupName { get; set; }
        public string MemberLevelName { get; set; }
        public string MemberTagsJson { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string PaymentMethod { get; set; }
        public string Phone { get; set; }
        public string QQ { get; set; }
        public string ReferrerName { get; set; }
        public string ShopName { get; set; }
        public string WeChat { get; set; }
        public int AmountOfActivity { get; set; }
        public int CountOfShopping { get; set; }
        public int GivingType { get; set; }
        public int IntegralAvailable { get; set; }
        public int IntegralSum { get; set; }
        public int MemberGroupId { get; set; }
        public int Mode { get; set; }
        public int RegisterWay { get; set; }
        public int Status { get; set; }
        public int TimesOfShopping { get; set; }
        public double AmountOfCredit { get; set; }
        public double AmountOfGive { get; set; }
        public double AmountOfRecharge { get; set; }
        public double AmountOfShopping { get; set; }
        /// <summary>
        /// Balance, BalanceBefore and BalanceAfter are separate stored values. None of them is
        /// computed from the others here.
        /// </summary>
        public double Balance { get; set; }
        public double BalanceAfter { get; set; }
        public double BalanceBefore { get; set; }
        public double IntegralOfGive { get; set; }
        /// <summary>
        /// Nullable, so null means no discount is stored, which is different from 0 or 1.
        /// </summary>
        public double? Discount { get; set; }
        /// <summary>
        /// EmployeeId and ReferrerId are nullable, while MemberLevelId and RechargeId read 0 when
        /// unset.
        /// </summary>
        public long? EmployeeId { get; set; }
        public long? ReferrerId { get; set; }
        public long MemberLevelId { get; set; }
        public long RechargeId { get; set; }
        public DateTime? Birthday { get; set; }
        /// <summary>
        /// Not nullable, so it reads DateTime.MinValue until assigned, unlike Birthday and the
        /// other nullable dates.
        /// </summary>
        public DateTime LastCostDate { get; set; }
        public DateTime? RechargeDate { get; set; }
        public DateTime? ExpiredDate { get; set; }
        public bool IsCancel { get; set; }
        public bool IsLockOfMemberLevel { get; set; }
        /// <summary>
        /// Has no initializer, so it is null until set, unlike the lists on SettleOfProduct.
        /// </summary>
        public List<MemberTag> MemberTags { get; set; }
    }

    /// <summary>
    /// 会员标签
    /// </summary>
    public class MemberTag
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
    }

    /// <summary>
    /// 会员等级的分类折扣
    /// </summary>
    public class CategoryDiscount
    {
        /// <summary>
        /// May be null or empty. Discount is one factor applied to all the listed categories at
        /// this member level.
        /// </summary>
        public long[] CategoryIds { get; set; }
        public double Discount { get; set; }
        public long MemberLevelId { get; set; }
    }

    /// <summary>
    /// 打印机下的模板选择
    /// </summary>
    public class PrintTemplateInfo
    {
        public string Code { get; set; }
        /// <summary>
        /// Copies is a plain int, and nothing here keeps it positive.
        /// </summary>
        public int Copies { get; set; }
        public bool IsSelected { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// 更新日志
    /// </summary>
    public class UpdateLogs
    {
        /// <summary>
        /// 类型（新增、修复、优化）
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public string Content { get; set; }
    }

    /// <summary>
    /// 商品图片
    /// </summary>
    public class ProductImages
    {
    }

    /// <summary>
    /// 商品多规格关系
    /// </summary>
    public class Product_AttributeDetail_RelationModel
    {
    }

    /// <summary>
    /// 店员权限
    /// </summary>
    public class Permission
    {
        /// <summary>
        /// Each area is created up front, so GrantAll and other callers can set flags without null
        /// checks.
        /// </summary>
        public SalesclerkOfFront SalesclerkOfFront { get; set; } = new SalesclerkOfFront();
        public SalesclerkOfMember SalesclerkOfMember { get; set; } = new SalesclerkOfMember();
        public SalesclerkOfCommodity SalesclerkOfCommodity { get; set; } = new SalesclerkOfCommodity();
        public SalesclerkOfAnalysis SalesclerkOfAnalysis { get; set; } = new SalesclerkOfAnalysis();
        public SalesclerkOfSystemManage SalesclerkOfSystemManage { get; set; } = new SalesclerkOfSystemManage();

        /// <summary>
        /// 全部权限（店主的默认权限）
        /// </summary>
        public static Permission GrantAll()
        {
            // Starts from a fresh instance in which every flag is false.
            var permission = new Permission();
            // The walk goes one level deep: over each public property of Permission (the five
            // areas), then over each public property of that area's type. Only bool properties are
            // set to true, so a new bool flag in any area is granted automatically, while non-bool
            // properties and deeper nesting are left alone.
            foreach (var part in typeof(Permission).GetProperties())
                foreach (var flag in part.PropertyType.GetProperties())
                    if (flag.PropertyType == typeof(bool)) flag.SetValue(part.GetValue(permission), true);
            // Returns a new object each call, so changing it never affects other grants.
            return permission;
        }
    }

    /// <summary>
    /// 前台权限
    /// </summary>
    public class SalesclerkOfFront
    {
        /// <summary>
        /// Every flag defaults to false, so a new Permission grants nothing until its flags are set
        /// or it is built by GrantAll.
        /// </summary>
        public bool CanAddTaste { get; set; }
        public bool CanAntiSettlement { get; set; }
        public bool CanChangeProductDiscount { get; set; }
        public bool CanChangeProductNumber { get; set; }
        public bool CanChangeProductPrice { get; set; }
        public bool CanChangeReceive { get; set; }
        public bool CanOpenNewTable { get; set; }
        public bool CanPlaceOrder { get; set; }
        public bool CanRechargeInFront { get; set; }
        public bool CanSelectMember { get; set; }
        public bool CanSettle { get; set; }
        public bool IsFrontManageOpened { get; set; }
    }

    /// <summary>
    /// 会员权限
    /// </summary>
    public class SalesclerkOfMember
    {
        /// <summary>
        /// Defaults to false. GrantAll turns it on with every other bool here.
        /// </summary>
        public bool CanAddLable { get; set; }
        public bool CanAddMember { get; set; }
        public bool CanCancelReportLossMember { get; set; }
        public bool CanChangeMemberCard { get; set; }
        public bool CanDeleteMember { get; set; }
        public bool CanModifyMember { get; set; }
        public bool CanReadMemberList { get; set; }
        public bool CanRecharge { get; set; }
        public bool CanReportLossMember { get; set; }
        public bool CanSetPassword { get; set; }
        public bool CanShowMemberPhone { get; set; }
    }

    /// <summary>
    /// 商品权限
    /// </summary>
    public class SalesclerkOfCommodity
    {
        /// <summary>
        /// Defaults to false. GrantAll turns it on with every other bool here.
        /// </summary>
        public bool CanAddCategory { get; set; }
        public bool CanAddProduct { get; set; }
        public bool CanDeleteCategory { get; set; }
        public bool CanDeleteProduct { get; set; }
        public bool CanModifyCategory { get; set; }
        public bool CanModifyDeliveryPrice { get; set; }
        public bool CanModifyProduct { get; set; }
        public bool CanModifyPurchasePrice { get; set; }
        public bool CanModifyUnitPriceOfOriginal { get; set; }
        public bool CanReadProductDetail { get; set; }
        public bool CanReadProductList { get; set; }
    }

    /// <summary>
    /// 报表权限
    /// </summary>
    public class SalesclerkOfAnalysis
    {
        /// <summary>
        /// Defaults to false. GrantAll turns it on with every other bool here.
        /// </summary>
        public bool CanExportAntiSalesReport { get; set; }
        public bool CanExportProductReport { get; set; }
        public bool CanExportRechargeReport { get; set; }
        public bool CanExportSalesReport { get; set; }
        public bool CanHandover { get; set; }
        public bool CanPrintDailyBill { get; set; }
        public bool CanPrintRechargeRecord { get; set; }
        public bool CanPrintSalesReport { get; set; }
        public bool CanReadAntiSalesReport { get; set; }
        public bool CanReadDailyBill { get; set; }
        public bool CanReadProductReport { get; set; }
        public bool CanReadRechargeReport { get; set; }
        public bool CanReadSalesAnalysis { get; set; }
        public bool CanReadSalesReport { get; set; }
        public bool CanUndoRechargeRecord { get; set; }
    }

    /// <summary>
    /// 系统管理权限
    /// </summary>
    public class SalesclerkOfSystemManage
    {
        /// <summary>
        /// Defaults to false. GrantAll turns it on with every other bool here.
        /// </summary>
        public bool CanMinqing { get; set; }
        public bool CanModifySystemSettings { get; set; }
        public bool CanOpenBackstage { get; set; }
        public bool CanPrintSetting { get; set; }
    }
}
