namespace Selvania.Retail
{
    /// <summary>
    /// 零售界面共用的提示文字
    /// </summary>
    internal static class SharedResources
    {
        /// <summary>
        /// 没有权限
        /// </summary>
        public const string NO_AUTHORITY = "您没有此操作权限！";

        /// <summary>
        /// 提交成功
        /// </summary>
        public const string COMMITED_SUCCESSFULLY = "提交成功！";
    }
}
