namespace Selvania.Common
{
    /// <summary>
    /// 通用提示信息
    /// </summary>
    public static class Msg
    {
        /// <summary>
        /// 没有权限
        /// </summary>
        public const string NoPermission = "您没有此操作权限！";
        /// <summary>
        /// 不存在
        /// </summary>
        public const string NotExisted = "查询的数据不存在！";
        /// <summary>
        /// 不存在或已删除
        /// </summary>
        public const string NotExistedOrDeleted = "查询的数据不存在或已删除！";
        /// <summary>
        /// 操作成功
        /// </summary>
        public const string Operate_Success = "操作成功！";
    }
}
