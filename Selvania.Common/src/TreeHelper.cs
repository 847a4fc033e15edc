/*
 * Helpers for walking WPF element trees. They go upward through the logical tree or the
 * templated-parent chain to find an ancestor of a given type, downward through the visual tree to
 * collect or find descendants of a type, and they detach an element from its logical parent. The
 * upward searches start at the parent, never the element itself, and return null when nothing
 * matches. The downward searches descend only through FrameworkElement children and do not look
 * below a match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Selvania.Common.Extension;

namespace Selvania.Common
{
    public static class TreeHelper
    {
        /// <summary>
        ///   在元素的逻辑树中查询第1个给定类型T的元素(从父元素找起)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="d"></param>
        /// <returns></returns>
        public static T FindParent<T>(this DependencyObject d) where T : DependencyObject
        {
            if (d == null) return null;
            DependencyObject _parent = LogicalTreeHelper.GetParent(d);
            while (_parent != null)
            {
                // The "is T" test also accepts subclasses of T, unlike FindFirstParent, which
                // needs an exact type.
                if (_parent is T) return _parent as T;
                _parent = LogicalTreeHelper.GetParent(_parent);
            }
            return null;
        }
        /// <summary>
        /// 在逻辑树中查询包含给定类型的对象
        /// </summary>
        /// <param name="d"></param>
        /// <param name="types"></param>
        /// <returns></returns>
        public static DependencyObject FindFirstParent(this DependencyObject d, params Type[] types)
        {
            if (d == null) return null;
            DependencyObject _parent = LogicalTreeHelper.GetParent(d);
            while (_parent != null)
            {
                // Runtime types are compared exactly, so a subclass of a listed type does not
                // match. An empty types array matches nothing, so the walk runs to the root and
                // returns null.
                Type _type = types.FirstOrDefault(q => q == _parent.GetType());
                if (_type != null) return _parent;
                _parent = LogicalTreeHelper.GetParent(_parent);
            }
            return null;
        }
        /// <summary>
        /// 在值A的模板中查找,在这些模板中是否存在某个种类型的对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="d"></param>
        /// <returns></returns>
        public static T FindTemplatedParent<T>(FrameworkElement d) where T : DependencyObject
        {
            // The search follows TemplatedParent rather than the logical parent, starting from the
            // templated parent of d.
            FrameworkElement _parent = d.TemplatedParent as FrameworkElement;
            while (_parent != null)
            {
                if (_parent is T) return _parent as T;
                _parent = _parent.TemplatedParent as FrameworkElement;
            }
            return null;
        }

        /// <summary>
        ///  遍历根元素下的所有子元素，归并到list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="root"></param>
        /// <param name="list"></param>
        public static void FindChildrenByType<T>(DependencyObject root, ref List<T> list) where T : class
        {
            // A null list is replaced, and because it is passed by ref the caller receives the new
            // list. Recursive calls pass the same list, so all matches collect in one place.
            if (list == null) list = new List<T>();
            for (Int32 i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                FrameworkElement _child = VisualTreeHelper.GetChild(root, i) as FrameworkElement;

                // A child that is not a FrameworkElement is skipped along with its whole subtree.
                if (_child == null) { continue; }
                else if (_child is T) list.Add(_child as T);
                else
                {
                    // The search recurses only into children that did not match, so matches nested
                    // inside a matching element are not collected.
                    FindChildrenByType(_child, ref list);
                }
            }
        }

        /// <summary>
        /// 深度遍历
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="root"></param>
        /// <returns></returns>
        public static T FindChildByType<T>(DependencyObject root) where T : class
        {
            for (Int32 i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                FrameworkElement _child = VisualTreeHelper.GetChild(root, i) as FrameworkElement;
                if (_child == null) { continue; }
                T t = _child as T;
                // The search is depth-first. A child's subtree is searched fully before the next
                // sibling, and a direct match is returned before its own descendants are examined.
                if (t == null) t = FindChildByType<T>(_child);
                if (t != null) return t;
            }
            return null;
        }
        /// <summary>
        /// 从父节点移除
        /// </summary>
        /// <param name="element"></param>
        public static void Remove(this UIElement element)
        {
            element.Invoke(a =>
            {
                DependencyObject parent = LogicalTreeHelper.GetParent(a);
                if (parent == null) return;
                // Parent kinds are tried in the order ContentControl, Panel, Decorator,
                // ItemsControl. For any other parent type, the element stays attached and nothing
                // signals this.
                ContentControl pc = parent as ContentControl;
                if (pc != null) pc.Content = null;
                else
                {
                    Panel p = parent as Panel;
                    if (p != null) p.Children.Remove(a);
                    else
                    {
                        Decorator d = parent as Decorator;
                        if (d != null) d.Child = null;
                        else
                        {
                            ItemsControl i = parent as ItemsControl;
                            if (i != null) i.Items.Remove(a);
                        }
                    }
                }
            }, element);
        }
    }
}
