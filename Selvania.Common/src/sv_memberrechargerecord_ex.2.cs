/*
 * Builds member-card print data from a recharge record and the member it belongs to. The member's
 * available amount is taken as the balance before the transaction, and the balance after is
 * derived from the record's amounts. The first switch sets the deal-type label and the amounts for
 * each type. The second switch groups the types and writes the same amounts, so the final values
 * come from it. A type not listed leaves DealType, AmountOfAfter and the given amounts unset.
 */
using Selvania.Model;
namespace Selvania.Common
{
    public static class sv_memberrechargerecord_ex
    {
        public static MemberTemplateData ToMemberTemplateData(this sv_memberrechargerecord record, MemberRegisterModel member)
        {
            // Only the record is checked for null; member is dereferenced below and must not be
            // null.
            if (record == null)
                return null;

            var data = new MemberTemplateData()
            {
                ShopName = record.memberuserName,
                Name = member.sv_mr_name,
                LevelName = member.sv_ml_name,
                CardNo = member.sv_mr_cardno,
                OperateTime = record.sv_mrr_date,
                Note = record.sv_mrr_desc,
                Amount = record.sv_mrr_money,
                AmountOfBefore = member.sv_mw_availableamount,
            };

            switch (record.sv_mrr_type)
            {
                case (int)MemberRechargeItemType.MR_DESC_RECHARGE:
                    data.DealType = "充值";
                    data.IntegralOfGive = (double)record.sv_detail_value;
                    data.AmountOfGive = record.sv_mrr_present;
                    // Recharge adds both the paid and the gifted amount: a balance of 100, a
                    // recharge of 50 and a gift of 10 give 160.
                    data.AmountOfAfter = member.sv_mw_availableamount + record.sv_mrr_money + record.sv_mrr_present;
                    data.PaymentMethod = record.sv_mrr_payment;
                    break;
                case (int)MemberRechargeItemType.MR_DESC_ORDER:
                    data.DealType = "扣费";
                    // A deduction subtracts the record amount: 100 minus 30 leaves 70.
                    data.AmountOfAfter = member.sv_mw_availableamount - record.sv_mrr_money;
                    break;
                case (int)MemberRechargeItemType.MR_DESC_OPENCARD:
                    data.DealType = "开卡充值";
                    data.IntegralOfGive = (double)record.sv_detail_value;
                    data.AmountOfGive = record.sv_mrr_present;
                    data.AmountOfAfter = member.sv_mw_availableamount + record.sv_mrr_money + record.sv_mrr_present;
                    data.PaymentMethod = record.sv_mrr_payment;
                    break;
                case (int)MemberRechargeItemType.MR_DESC_CANCEL_ORDER:
                    data.DealType = "赊账退还";
                    // This type subtracts the record amount the same way a deduction does.
                    data.AmountOfAfter = member.sv_mw_availableamount - record.sv_mrr_money;
                    break;
            }
            switch (record.sv_mrr_type)
            {
                case (int)MemberRechargeItemType.MR_DESC_RECHARGE:
                case (int)MemberRechargeItemType.MR_DESC_OPENCARD:
                    data.IntegralOfGive = (double)record.sv_detail_value;
                    data.AmountOfGive = record.sv_mrr_present;
                    // Recharge and card opening share the same formula: the balance plus the
                    // amount paid plus the amount gifted.
                    data.AmountOfAfter = member.sv_mw_availableamount + record.sv_mrr_money + record.sv_mrr_present;
                    data.PaymentMethod = record.sv_mrr_payment;
                    break;
                case (int)MemberRechargeItemType.MR_DESC_ORDER:
                case (int)MemberRechargeItemType.MR_DESC_CANCEL_ORDER:
                    data.AmountOfAfter = member.sv_mw_availableamount - record.sv_mrr_money;
                    break;
            }
            return data;
        }
    }
}
