/*
 * Builds a category tree from a flat list by matching each child's ParentId to its parent's
 * OnlineId. It also offers depth-first membership and predicate searches over any TreeItem tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selvania.Model;

namespace Selvania.Common.Extension
{
    public static class TreeItemEx
    {
        public static TreeItem<ProductCategory> ToTreeItem(this ProductCategory category, int depth, List<ProductCategory> categories)
        {
            var item = new TreeItem<ProductCategory> { Depth = depth, Data = category, Children = new List<TreeItem<ProductCategory>>() };
            // Each node rescans the whole flat list for its children and recurses with the depth
            // increased by one.
            foreach (var child in categories.Where(q => q.ParentId == category.OnlineId))
            {
                item.Children.Add(child.ToTreeItem(depth + 1, categories));
            }

            return item;
        }

        public static bool Contains<T>(this TreeItem<T> parent, TreeItem<T> child)
        {
            // Direct children are checked before descending, so a shallow match returns without
            // walking deeper branches.
            if (parent.Children.Contains(child))
                return true;
            foreach (var c in parent.Children)
            {
                if (c.Contains(child))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Pre-order depth-first search returning the first node that matches. It returns null when
        /// nothing matches or the list is null, which also covers nodes whose Children is null.
        /// </summary>
        public static TreeItem<T> Search<T>(this List<TreeItem<T>> list, Func<TreeItem<T>, bool> func)
        {
            if (list == null)
                return null;
            foreach (TreeItem<T> t in list)
            {
                if (func(t))
                    return t;
                TreeItem<T> p = t.Children.Search(func);
                if (p != null)
                    return p;
            }
            return null;
        }
    }
}
