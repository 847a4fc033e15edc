/*
 * Holds which cashier payment methods are switched on, plus a list of custom ones.
 */
using System.Collections.Generic;

namespace Selvania.Model
{
    /// <summary>
    /// 收银支付方式配置（功能配置 CashPaymentMethod/CashPaymentMethodConfig 的 Value）
    /// </summary>
    public class PaymentPattern
    {
        /// <summary>
        /// The flags from p_cashpay to p_bank default to true and the rest to false. A new
        /// instance, or one deserialized with those keys absent, starts with them on.
        /// </summary>
        public bool p_cashpay { get; set; } = true;
        public bool p_cardpay { get; set; } = true;
        public bool p_scanpay { get; set; } = true;
        public bool p_weChatpay { get; set; } = true;
        public bool p_alipay { get; set; } = true;
        public bool p_bank { get; set; } = true;
        public bool p_koubei { get; set; }
        public bool p_meituan { get; set; }
        public bool p_meituan55 { get; set; }
        public bool p_coupon { get; set; }
        public bool p_shezhang { get; set; }
        /// <summary>
        /// 自定义支付方式
        /// </summary>
        public List<CustomPayment> c_custorm_payment { get; set; }
    }

    /// <summary>
    /// 自定义支付方式
    /// </summary>
    public class CustomPayment
    {
        /// <summary>
        /// c_custorm_payment has no initializer, so it is null until set. Each entry carries its
        /// own enable flag.
        /// </summary>
        public string name { get; set; }
        public string icon { get; set; }
        public bool enable { get; set; }
    }
}
