/*
 * Kinds of text pattern to check, numbered 0–12, with None as 0.
 */
namespace Selvania.Model
{
    public enum RegularType
    {
        None=0,
        电话号码=1,
        手机号码=2,
        身份证=3,
        Email=4,
        移动号码=5,
        联通号码=6,
        电信号码=7,
        Url=8,
        中文名=9,
        汉字=10,
        微信付款码=11,
        支付宝付款码=12,
        /// <summary>
        /// Phone shares value 2 with 手机号码, so the two compare equal.
        /// </summary>
        Phone = 手机号码,
    }
}
