using System.Collections.Generic;

namespace Selvania.Model
{
    /// <summary>
    /// 操作结果
    /// </summary>
    public class ResultInfo<T>
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSucc { get; set; }
        /// <summary>
        /// 提示信息
        /// </summary>
        public string Msg { get; set; }
        /// <summary>
        /// 结果数据
        /// </summary>
        public T Data { get; set; }
    }

    /// <summary>
    /// 树节点
    /// </summary>
    public class TreeItem<T>
    {
        public T Data { get; set; }
        public List<TreeItem<T>> Children { get; set; } = new List<TreeItem<T>>();
        /// <summary>
        /// 深度，根为 0
        /// </summary>
        public int Depth { get; set; }
        public bool IsExpanded { get; set; }
        public bool IsSelected { get; set; }
    }
}
