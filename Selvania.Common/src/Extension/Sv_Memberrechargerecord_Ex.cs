/*
 * Builds MemberTemplateData for a stored recharge record. The member's name, level, card number
 * and current balance come from the given Member, and the date, note and amounts come from the
 * record. The balance after the deal is computed from that current balance, not read from the
 * record.
 */
using Selvania.Model;

namespace Selvania.Common.Extension{
    public static class Sv_Memberrechargerecord_Ex {
        public static MemberTemplateData ToMemberTemplateData(this sv_memberrechargerecord record, Member member) {
            // Only the record is checked for null. Member is read for several fields, so it must
            // not be null.
            if (record == null) return null;
            var result = new MemberTemplateData {
                ShopName = record.memberuserName,
                Name = member.Name,
                LevelName = member.MemberLevelName,
                CardNo = member.CardNo,
                OperateTime = record.sv_mrr_date,
                Note = record.sv_mrr_desc,
                Amount = record.sv_mrr_money,
                AmountOfBefore = member.Balance
            };
            // Types 0 and 4 add the paid and gift amounts: balance 100, money 50 and present 10
            // give AmountOfAfter 160. Types 1 and 5 subtract money: balance 100 and money 30 give
            // 70. Other types leave DealType and AmountOfAfter unset.
            switch (record.sv_mrr_type) {
                case 0:
                    result.DealType = "充值";
                    result.IntegralOfGive = (double)record.sv_detail_value;
                    result.AmountOfGive = record.sv_mrr_present;
                    result.AmountOfAfter = member.Balance + record.sv_mrr_money + record.sv_mrr_present;
                    result.PaymentMethod = record.sv_mrr_payment;
                    break;
                case 1:
                    result.DealType = "扣费";
                    result.AmountOfAfter = member.Balance - record.sv_mrr_money;
                    break;
                case 4:
                    result.DealType = "开卡充值";
                    result.IntegralOfGive = (double)record.sv_detail_value;
                    result.AmountOfGive = record.sv_mrr_present;
                    result.AmountOfAfter = member.Balance + record.sv_mrr_money + record.sv_mrr_present;
                    result.PaymentMethod = record.sv_mrr_payment;
                    break;
                case 5:
                    result.DealType = "赊账退还";
                    result.AmountOfAfter = member.Balance - record.sv_mrr_money;
                    break;
            }
            switch (record.sv_mrr_type) {
                case 0:
                case 4:
                    result.IntegralOfGive = (double)record.sv_detail_value;
                    result.AmountOfGive = record.sv_mrr_present;
                    result.AmountOfAfter = member.Balance + record.sv_mrr_money + record.sv_mrr_present;
                    result.PaymentMethod = record.sv_mrr_payment;
                    break;
                case 1:
                case 5:
                    result.AmountOfAfter = member.Balance - record.sv_mrr_money;
                    break;
            }
            return result;
        }
    }
}
