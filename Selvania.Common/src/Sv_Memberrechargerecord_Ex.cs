/*
 * Converts a member recharge record and its member into a MemberTemplateData. Fields shared by all
 * transaction types are copied first. Type-specific fields are then filled from the record's type
 * code, including the balance after the transaction, which is derived from the member's current
 * balance.
 */
using Selvania.Model;

namespace Selvania.Common
{
    public static class Sv_Memberrechargerecord_Ex
    {
        /// <summary>
        /// Returns null only when record is null; member.Balance is treated as the balance before
        /// this transaction.
        /// </summary>
        public static MemberTemplateData ToMemberTemplateData(this sv_memberrechargerecord record, Member member)
        {
            if (record == null)
                return null;

            MemberTemplateData mtdata = new MemberTemplateData
            {
                ShopName = record.memberuserName,
                Name = member.Name,
                LevelName = member.MemberLevelName,
                CardNo = member.CardNo,
                OperateTime = record.sv_mrr_date,
                Note = record.sv_mrr_desc,
                Amount = record.sv_mrr_money,
                AmountOfBefore = member.Balance
            };

            // Types 0 and 4 are top-ups ("充值" recharge, "开卡充值" card-opening recharge). Types 1 and
            // 5 subtract ("扣费" deduction, "赊账退还" credit repayment).
            switch (record.sv_mrr_type)
            {
                case 0:
                    mtdata.DealType = "充值";
                    mtdata.IntegralOfGive = (double)record.sv_detail_value;
                    mtdata.AmountOfGive = record.sv_mrr_present;
                    // With Balance 100, money 50 and present 10, the result is 160.
                    mtdata.AmountOfAfter = member.Balance + record.sv_mrr_money + record.sv_mrr_present;
                    mtdata.PaymentMethod = record.sv_mrr_payment;
                    break;
                case 1:
                    mtdata.DealType = "扣费";
                    // With Balance 100 and money 50, the result is 50.
                    mtdata.AmountOfAfter = member.Balance - record.sv_mrr_money;
                    break;
                case 4:
                    mtdata.DealType = "开卡充值";
                    mtdata.IntegralOfGive = (double)record.sv_detail_value;
                    mtdata.AmountOfGive = record.sv_mrr_present;
                    mtdata.AmountOfAfter = member.Balance + record.sv_mrr_money + record.sv_mrr_present;
                    mtdata.PaymentMethod = record.sv_mrr_payment;
                    break;
                case 5:
                    mtdata.DealType = "赊账退还";
                    mtdata.AmountOfAfter = member.Balance - record.sv_mrr_money;
                    break;
            }
            // Any type code other than 0, 1, 4 or 5 matches no case here or above. It leaves
            // DealType, AmountOfAfter and the gift and payment fields at their defaults.
            switch (record.sv_mrr_type)
            {
                case 0:
                case 4:
                    mtdata.IntegralOfGive = (double)record.sv_detail_value;
                    mtdata.AmountOfGive = record.sv_mrr_present;
                    mtdata.AmountOfAfter = member.Balance + record.sv_mrr_money + record.sv_mrr_present;
                    mtdata.PaymentMethod = record.sv_mrr_payment;
                    break;
                case 1:
                case 5:
                    mtdata.AmountOfAfter = member.Balance - record.sv_mrr_money;
                    break;
            }
            return mtdata;
        }
    }
}
