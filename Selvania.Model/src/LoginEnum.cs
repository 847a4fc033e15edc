/*
 * Login result codes, numbered consecutively from 10000 to 10010.
 */
namespace Selvania.Model
{
    public enum LoginEnum
    {
        登录失败= 10000,
        密码错误=10001,
        登录帐号错误 =10002,
        令牌失效 = 10003,
        会员登录失败 = 10004,
        数据完整性检查不通过= 10005,
        签名时间戳失效= 10006,
        该用户长时间没有登录让用户重新登录=10007,
        游客登录成功= 10008,
        游客无操作权限=10009,
        获取新Token成功 =10010,
        /// <summary>
        /// Sits apart from that run, at 10040.
        /// </summary>
        检查用户的Token有效性时异常 =10040
    }
}
