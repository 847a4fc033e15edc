/*
 * Builds a bar of toggle buttons for product categories, with an optional "all" button before them
 * and an optional "+" button after them. It checks only the button whose id matches the current
 * category id. Setting Mode or Categorys rebuilds the whole panel through Render. Setting
 * CategoryId only rechecks the existing buttons through UpdateChecked. A click stores the new id
 * first and then raises Selected or SelectedAll, so handlers already see it. Render tests the
 * SelectedAll and Add event fields, so handlers attached after the last rebuild do not make those
 * buttons appear until the panel is rebuilt again.
 */
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Selvania.WPF.Controls
{
    /// <summary>
    /// 商品分类栏：“全部”、各分类与“+”（添加）按钮；
    /// “全部”与“+”只在订阅了 <see cref="SelectedAll"/>、<see cref="Add"/> 时显示
    /// </summary>
    public class CategorySelector : UserControl
    {
        /// <summary>
        /// 全部分类
        /// </summary>
        private const long All = -1;

        private readonly ScrollViewer scroll;
        private List<ProductCategory> categorys = new List<ProductCategory>();
        /// <summary>
        /// Starts at All (-1). A value of -2, or any id that no button carries, leaves every button
        /// unchecked.
        /// </summary>
        private long categoryId = All;
        /// <summary>
        /// 1 gives a wrapping, vertically scrolling layout. 0 or any other value gives the single
        /// horizontally scrolling row.
        /// </summary>
        private int mode;

        public CategorySelector()
        {
            // The scroll viewer is kept for the control's lifetime, and each Render only replaces
            // the panel inside it.
            this.scroll = new ScrollViewer();
            this.Content = this.scroll;
            // This first render runs before any event can be subscribed, so it never contains the
            // "all" or "+" button.
            this.Render();
        }

        /// <summary>
        /// 选中某个分类
        /// </summary>
        public event Action<ProductCategory> Selected;

        /// <summary>
        /// 选中“全部”
        /// </summary>
        public event Action SelectedAll;

        /// <summary>
        /// 点击“+”添加分类
        /// </summary>
        public event Action Add;

        /// <summary>
        /// 显示方式：0 单行（横向滚动），1 多行
        /// </summary>
        public int Mode
        {
            get { return this.mode; }
            set
            {
                this.mode = value;
                this.Render();
            }
        }

        /// <summary>
        /// 显示的分类
        /// </summary>
        public List<ProductCategory> Categorys
        {
            get { return this.categorys; }
            set
            {
                // Null is stored as an empty list, so Render and the Any check below never see
                // null.
                this.categorys = value ?? new List<ProductCategory>();
                //当前分类已不在列表中时回到“全部”
                if (this.categoryId >= 0 && !this.categorys.Any(q => q.OnlineId == this.categoryId))
                    this.categoryId = All;
                this.Render();
            }
        }

        /// <summary>
        /// 当前分类Id：-1 全部，-2 搜索结果（不选中任何按钮）
        /// </summary>
        public long CategoryId
        {
            get { return this.categoryId; }
            set
            {
                this.categoryId = value;
                // Rebuilds nothing; the existing buttons are only re-checked against the new id.
                this.UpdateChecked();
            }
        }

        //重建按钮
        private void Render()
        {
            Panel panel;
            if (this.mode == 1)
            {
                panel = new WrapPanel();
                this.scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                this.scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            else
            {
                panel = new StackPanel { Orientation = Orientation.Horizontal };
                this.scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                this.scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }

            // The null test reads the event field, so the "all" button exists only if SelectedAll
            // had a handler when this rebuild ran.
            if (this.SelectedAll != null)
                panel.Children.Add(this.CreateButton("全部", All, this.OnSelectAll));
            foreach (ProductCategory category in this.categorys)
            {
                // The lambda captures this local, so each button passes its own category to
                // OnSelect.
                ProductCategory c = category;
                panel.Children.Add(this.CreateButton(c.Name, c.OnlineId, () => this.OnSelect(c)));
            }
            if (this.Add != null)
            {
                var add = new Button { Content = "+", MinWidth = 60, Margin = new Thickness(2), Padding = new Thickness(10, 5, 10, 5) };
                // This is a plain Button rather than a ToggleButton, so UpdateChecked skips it.
                // The handler rereads Add at click time.
                add.Click += (sender, e) => this.Add?.Invoke();
                panel.Children.Add(add);
            }

            this.scroll.Content = panel;
            // Freshly created buttons start unchecked, so the current id is applied again after
            // every rebuild.
            this.UpdateChecked();
        }

        /// <summary>
        /// Tag stores the id as a boxed long, and UpdateChecked unboxes it with a long cast, so Tag
        /// must keep that type.
        /// </summary>
        private ToggleButton CreateButton(string text, long id, Action click)
        {
            var button = new ToggleButton
            {
                Content = text,
                Tag = id,
                MinWidth = 60,
                Margin = new Thickness(2),
                Padding = new Thickness(10, 5, 10, 5)
            };
            // A ToggleButton flips its own IsChecked before Click runs, so clicking a checked
            // button first unchecks it. The handler then sets CategoryId, and UpdateChecked checks
            // it again.
            button.Click += (sender, e) => click();
            return button;
        }

        private void OnSelectAll()
        {
            // The id is set before the event fires, so a handler reading CategoryId gets All.
            this.CategoryId = All;
            this.SelectedAll?.Invoke();
        }

        private void OnSelect(ProductCategory category)
        {
            this.CategoryId = category.OnlineId;
            this.Selected?.Invoke(category);
        }

        //只有当前分类的按钮处于选中状态
        private void UpdateChecked()
        {
            // Returns quietly when the scroll viewer does not hold a panel.
            var panel = this.scroll.Content as Panel;
            if (panel == null) return;
            foreach (var button in panel.Children.OfType<ToggleButton>())
            {
                // For example, with categoryId 5 only the button tagged 5 is checked. With -1,
                // only the "all" button is checked.
                button.IsChecked = (long)button.Tag == this.categoryId;
            }
        }
    }
}
