namespace Selvania.Model
{
    public enum EnumShopPaymentStatus
    {
        /// <summary>
        /// 待付款
        /// </summary>
        PendingPayment = 0,
        /// <summary>
        /// 已付款
        /// </summary>
        HaveToPay = 1,
        /// <summary>
        /// 已取消
        /// </summary>
        Canceled = 2,
        
        /// <summary>
        /// Value -1 is a query filter meaning "all payment states". It is never an actual state of
        /// a single order.
        /// </summary>
        AllPay=-1
    }
}
