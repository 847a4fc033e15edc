/*
 * Six integer codes, 0 to 5; an unset value defaults to 默认 (0).
 */
namespace Selvania.Model
{
    /// <summary>
    /// 手机终端
    /// </summary>
    public enum DecPaymentMethod
    {
        默认 = 0,
        官方=1,
        服务商=2,
        讯联=3,
        信用宝=4,
        新大陆=5
    }
}
