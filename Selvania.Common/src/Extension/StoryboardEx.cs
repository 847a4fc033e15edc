using System;
using System.Windows.Media.Animation;

namespace Selvania.Common.Extension
{
    /// <summary>
    /// 动画扩展
    /// </summary>
    public static class StoryboardEx
    {
        /// <summary>
        /// 动画下一次完成时执行 action（只执行一次）
        /// </summary>
        public static void ExecuteWhenCompleted(this Storyboard storyboard, Action action)
        {
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                // Unsubscribing first makes the action run once, not on every later completion.
                storyboard.Completed -= handler;
                action();
            };
            storyboard.Completed += handler;
        }

        /// <summary>
        /// 动画下一次完成时以 arg 为参数执行 action（只执行一次）
        /// </summary>
        public static void ExecuteWhenCompleted<T>(this Storyboard storyboard, Action<T> action, T arg)
        {
            storyboard.ExecuteWhenCompleted(() => action(arg));
        }
    }
}
