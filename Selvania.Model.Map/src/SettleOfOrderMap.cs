/*
 * Tells the NLite fluent mapper how a SettleOfOrder entity is stored. It binds the class to the
 * SettleOfOrder table and makes OfflineId a key whose value the database generates. Each other
 * persisted property is paired with a column of the same name. All of this happens in the
 * constructor, and the Ignore calls at the end keep the named properties out of storage.
 */
using Selvania.Model;
using NLite.Data.Mapping.Fluent;


namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// Internal and sealed, so this mapping cannot be subclassed or referenced outside its
    /// assembly, and its generic argument ties it to SettleOfOrder alone.
    /// </summary>
    internal sealed class SettleOfOrderMap : ClassMap<SettleOfOrder>
    {
        public SettleOfOrderMap()
        {
            // Each ColumnName string below must match the table schema exactly; a property can be
            // renamed safely only if its string stays the same.
            TableName("SettleOfOrder");
            // OfflineId is the key, and DbGenerated leaves its value to the database on insert;
            // OnlineId, in contrast, is an ordinary column with no key or generation rule.
            Id(q => q.OfflineId).DbGenerated().ColumnName("OfflineId");
            Column(q => q.OnlineId).ColumnName("OnlineId");
            Column(q => q.UserId).ColumnName("UserId");
            Column(q => q.Creator).ColumnName("Creator");
            Column(q => q.CreatedDate).ColumnName("CreatedDate");
            Column(q => q.Modifier).ColumnName("Modifier");
            Column(q => q.ModifyDate).ColumnName("ModifyDate");
            Column(q => q.IsDeleted).ColumnName("IsDeleted");
            Column(q => q.IsEnabled).ColumnName("IsEnabled");
            Column(q => q.Remarks).ColumnName("Remarks");
            // OrderId links the settlement to its order through a plain column; this mapping
            // declares no relationship or foreign key for it.
            Column(q => q.OrderId).ColumnName("OrderId");
            Column(q => q.PaymentTypeA).ColumnName("PaymentTypeA");
            Column(q => q.PaymentMoneyA).ColumnName("PaymentMoneyA");
            Column(q => q.PaymentTypeB).ColumnName("PaymentTypeB");
            Column(q => q.PaymentMoneyB).ColumnName("PaymentMoneyB");
            Column(q => q.Change).ColumnName("Change");
            Column(q => q.WipeZero).ColumnName("WipeZero");
            Column(q => q.Discount).ColumnName("Discount");
            Column(q => q.DiscountOfMember).ColumnName("DiscountOfMember");
            Column(q => q.Authcode).ColumnName("Authcode");
            Column(q => q.WithoutListId).ColumnName("WithoutListId");
            Column(q => q.StatusOfWithoutList).ColumnName("StatusOfWithoutList");
            Column(q => q.PaymentType).ColumnName("PaymentType");
            Column(q => q.StatusOfAccept).ColumnName("StatusOfAccept");
            Column(q => q.StatusOfPayment).ColumnName("StatusOfPayment");
            Column(q => q.StatusOfDelivery).ColumnName("StatusOfDelivery");
            Column(q => q.StatusOfPrint).ColumnName("StatusOfPrint");
            Column(q => q.OrderTime).ColumnName("OrderTime");
            Column(q => q.SettleTime).ColumnName("SettleTime");
            Column(q => q.ProductsJson).ColumnName("ProductsJson");
            Column(q => q.SystemNo).ColumnName("SystemNo");
            Column(q => q.OrderSource).ColumnName("OrderSource");
            Column(q => q.IsAddNew).ColumnName("IsAddNew");
            Column(q => q.AmountOfReceivable).ColumnName("AmountOfReceivable");
            Column(q => q.AmountOfPaid).ColumnName("AmountOfPaid");
            Column(q => q.ShopName).ColumnName("ShopName");
            Column(q => q.IntegralOfDeduction).ColumnName("IntegralOfDeduction");
            Column(q => q.SerialNo).ColumnName("SerialNo");
            Column(q => q.SerialNoDaily).ColumnName("SerialNoDaily");
            Column(q => q.Integral).ColumnName("Integral");
            Column(q => q.IsAntiSettlement).ColumnName("IsAntiSettlement");
            Column(q => q.SwitchOfMemberGroup).ColumnName("SwitchOfMemberGroup");
            Column(q => q.SwitchOfRankDemotion).ColumnName("SwitchOfRankDemotion");
            Column(q => q.SwitchOfRankPromotion).ColumnName("SwitchOfRankPromotion");
            Column(q => q.SwitchOfAvailableIntegral).ColumnName("SwitchOfAvailableIntegral");
            Column(q => q.DeliveryMethod).ColumnName("DeliveryMethod");
            Column(q => q.GivingType).ColumnName("GivingType");
            Column(q => q.Deserved).ColumnName("Deserved");
            // Member details, and the table details further down, are kept as plain columns on
            // this row rather than as mapped relationships.
            Column(q => q.MemberId).ColumnName("MemberId");
            Column(q => q.MemberName).ColumnName("MemberName");
            Column(q => q.MemberCardNo).ColumnName("MemberCardNo");
            Column(q => q.MemberPhone).ColumnName("MemberPhone");
            Column(q => q.MemberAddress).ColumnName("MemberAddress");
            Column(q => q.TableId).ColumnName("TableId");
            Column(q => q.TableName).ColumnName("TableName");
            Column(q => q.NumberOfPeople).ColumnName("NumberOfPeople");
            Column(q => q.TableOpenTime).ColumnName("TableOpenTime");
            Column(q => q.NotClearTable).ColumnName("NotClearTable");
            Column(q => q.CouponId).ColumnName("CouponId");
            Column(q => q.AmountOfCoupon).ColumnName("AmountOfCoupon");
            Column(q => q.DiscountOfCoupon).ColumnName("DiscountOfCoupon");

            // Tips has no column in the table, so it is neither loaded nor saved and holds only
            // the value set in memory.
            Ignore(q => q.Tips);
            Ignore(q => q.IsAddNew);
        }
    }
}
