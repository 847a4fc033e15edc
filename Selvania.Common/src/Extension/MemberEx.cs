/*
 * Maps a Member's recharge or deduction details onto MemberTemplateData and names the deal type
 * from the member's Mode.
 */
using Selvania.Model;

namespace Selvania.Common.Extension{
    public static class MemberEx {
        public static MemberTemplateData ToMemberTemplateData(this Member member) {
            // A null member gives null rather than an empty template.
            if (member == null) return null;
            var result = new MemberTemplateData {
                ShopName = member.ShopName,
                Name = member.Name,
                LevelName = member.MemberLevelName,
                CardNo = member.CardNo,
                OperateTime = member.RechargeDate,
                Note = member.Remarks,
                Amount = member.AmountOfRecharge,
                AmountOfGive = member.AmountOfGive,
                IntegralOfGive = (double)member.IntegralOfGive,
                AmountOfBefore = member.BalanceBefore,
                AmountOfAfter = member.BalanceAfter,
                PaymentMethod = member.PaymentMethod
            };
            // Only modes 0, 1, 4 and 5 get a DealType. Any other mode leaves it at its default.
            switch (member.Mode) {
                case 0:
                    result.DealType = "充值";
                    break;
                case 1:
                    result.DealType = "扣费";
                    break;
                case 4:
                    result.DealType = "开卡充值";
                    break;
                case 5:
                    result.DealType = "赊账退还";
                    break;
            }
            return result;
        }
    }
}
