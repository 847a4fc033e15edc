/*
 * Keeps the catering settlement flow. Once an order is settled, it ignores the settled order
 * argument and only calls ICounter.Settled.
 */
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Retail.ViewModels.Counter
{
    /// <summary>
    /// 结算控制器（零售）：同餐饮的结算，结账后交给收银页（会员余额、积分与新开一单由 ICounter.Settled 处理）
    /// </summary>
    public sealed class SettlementPageController : Selvania.Catering.ViewModels.Counter.SettlementPageController
    {
        protected override void OnSettled(SettleOfOrder order_settle)
        {
            Global.Ioc<ICounter>().Settled();
        }
    }
}
