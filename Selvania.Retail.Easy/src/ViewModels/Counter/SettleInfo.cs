/*
 * Holds a settled order's summary as properties for binding: order number, order amount, amount
 * paid in, change, unpaid and paid amounts, each setter passing its field and a property selector
 * to Set. On the counter page, Settled fills these values, a non-empty OrderNo marks the current
 * order as settled, and Reset swaps in a fresh instance.
 */
using Selvania.Frame.Mvvm;

namespace Selvania.Retail.Easy.ViewModels.Counter
{
    /// <summary>
    /// 结算信息
    /// </summary>
    public sealed class SettleInfo : PropertyChangedBase
    {
        /// <summary>
        /// 订单号
        /// </summary>
        private string orderNo;
        /// <summary>
        /// 订单金额
        /// </summary>
        private double amountOfOrder;
        /// <summary>
        /// 付款金额
        /// </summary>
        private double pay;
        /// <summary>
        /// 找零
        /// </summary>
        private double change;
        /// <summary>
        /// 未支付
        /// </summary>
        private double unpaid;
        /// <summary>
        /// 已支付
        /// </summary>
        private double paid;

        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo
        {
            get
            {
                return orderNo;
            }
            set
            {
                // Null or empty means no settled order; once set, the counter page disables
                // editing and payment, and its next search loads a new order.
                this.Set(ref orderNo, value, q => q.OrderNo);
            }
        }

        /// <summary>
        /// 订单金额
        /// </summary>
        public double AmountOfOrder
        {
            get
            {
                return amountOfOrder;
            }
            set
            {
                // Filled from the order's paid amount, the same value Paid gets.
                this.Set(ref amountOfOrder, value, q => q.AmountOfOrder);
            }
        }

        /// <summary>
        /// 付款金额
        /// </summary>
        public double Pay
        {
            get
            {
                return pay;
            }
            set
            {
                // Takes the first payment amount, which can exceed the order amount when cash
                // change is given.
                this.Set(ref pay, value, q => q.Pay);
            }
        }

        /// <summary>
        /// 找零
        /// </summary>
        public double Change
        {
            get
            {
                return change;
            }
            set
            {
                this.Set(ref change, value, q => q.Change);
            }
        }

        /// <summary>
        /// 未支付
        /// </summary>
        public double Unpaid
        {
            get
            {
                return unpaid;
            }
            set
            {
                this.Set(ref unpaid, value, q => q.Unpaid);
            }
        }

        /// <summary>
        /// 已支付
        /// </summary>
        public double Paid
        {
            get
            {
                return paid;
            }
            set
            {
                this.Set(ref paid, value, q => q.Paid);
            }
        }
    }
}
