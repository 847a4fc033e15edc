/*
 * Seven error codes numbered 0 to 6, each named by its Chinese message text.
 */
namespace Selvania.Model
{
    public enum EnumMeiTuanErrorMessage
    {
        签名生成失败 = 0, 美团参数配置错误 = 1, 美团接口请求失败 = 2, 美团接口请求地址不能为空 = 3, 美团接口请求异常 = 4,其它系统错误=5,
        美团接口请求参数错误=6
    }
}
