using System;

namespace Selvania.Common
{
    /// <summary>
    /// 后台任务信息，见 DispatcherHelper.RunInBackground
    /// </summary>
    public class DelegateInfo
    {
        /// <summary>
        /// 任务名称，同名任务排队时只保留一个
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 任务，在界面线程上以 Args 为参数执行
        /// </summary>
        public Delegate Task { get; set; }
        /// <summary>
        /// 任务参数
        /// </summary>
        public object[] Args { get; set; }
    }
}
