/*
 * Represents one page of ScrollByPage, carrying its page number and four notifications. During a
 * switch the panel raises PrePageEnter first as a veto. It then raises PageLeave on the old page
 * and PageEnter on the new one, and PageShow once the change has settled.
 */
using System;
using System.Windows.Controls;

namespace Selvania.WPF.Controls
{
    /// <summary>
    /// <see cref="ScrollByPage"/> 中的一页；Name 为页面标识，Index 为页码
    /// </summary>
    public class ScrollByPageItem : ContentControl
    {
        /// <summary>
        /// 页码（从0开始）
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 进入页面前触发，任一处理返回false则不进入
        /// </summary>
        public event Func<ScrollByPageItem, bool> PrePageEnter;

        /// <summary>
        /// 进入页面时（切换动画开始前）同步触发
        /// </summary>
        public event Action<ScrollByPageItem> PageEnter;

        /// <summary>
        /// 页面显示后异步触发
        /// </summary>
        public event Action<ScrollByPageItem> PageShow;

        /// <summary>
        /// 离开页面时触发
        /// </summary>
        public event Action<ScrollByPageItem> PageLeave;

        internal bool OnPrePageEnter()
        {
            if (this.PrePageEnter == null) return true;
            // Handlers run one at a time in subscription order and stop at the first false, so
            // later handlers are skipped. With no handlers, entry is allowed.
            foreach (Func<ScrollByPageItem, bool> handler in this.PrePageEnter.GetInvocationList())
            {
                if (!handler(this)) return false;
            }
            return true;
        }

        internal void OnPageEnter()
        {
            this.PageEnter?.Invoke(this);
        }

        internal void OnPageShow()
        {
            this.PageShow?.Invoke(this);
        }

        internal void OnPageLeave()
        {
            this.PageLeave?.Invoke(this);
        }
    }
}
