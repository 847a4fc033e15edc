/*
 * Lays out child pages side by side, each the size of the panel, and slides a horizontal Offset,
 * measured in pages, to show the page whose Index equals SelectedIndex. Select asks the target
 * page for permission, swaps the current page and raises leave and enter on the two pages. It then
 * jumps straight to the new offset or animates to it, and OnPageChanged hides the other pages and
 * later raises the page-shown notification. Selection waits for Loaded, so an index set earlier is
 * applied on first load. ArrangeOverride reads Offset, so each animation frame repositions every
 * child.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Selvania.WPF.Controls
{
    /// <summary>
    /// 按页横向滚动的容器：子项为 <see cref="ScrollByPageItem"/>，一次显示 SelectedIndex 所指的一页
    /// </summary>
    public class ScrollByPage : Panel
    {
        /// <summary>
        /// 当前页码，默认双向绑定；找不到该页时保持当前页
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(ScrollByPage),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedIndexChanged));

        //横向偏移（以页为单位），切换时做动画
        private static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset", typeof(double), typeof(ScrollByPage),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// The page currently selected. It stays null until the first successful Select.
        /// </summary>
        private ScrollByPageItem current;

        public ScrollByPage()
        {
            // Clipping keeps neighbouring pages, which are arranged outside the panel's width,
            // from drawing beyond its bounds.
            this.ClipToBounds = true;
            //首次加载时显示已选中的页（子项在加载前添加）
            this.Loaded += (sender, e) =>
            {
                if (this.current == null) this.Select(this.SelectedIndex);
            };
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (ScrollByPage)d;
            // Before the panel is loaded the value is only stored, and the Loaded handler applies
            // it.
            if (panel.IsLoaded) panel.Select((int)e.NewValue);
        }

        private void Select(int index)
        {
            // Pages are found by their Index, not their position among the children. An unknown
            // index, or the page already shown, changes nothing, and SelectedIndex keeps the
            // unmatched value.
            var item = this.Children.OfType<ScrollByPageItem>().FirstOrDefault(q => q.Index == index);
            if (item == null || item == this.current) return;

            if (!item.OnPrePageEnter())
            {
                //不允许进入，选中项退回当前页
                int back = this.current == null ? -1 : this.current.Index;
                // The reset is deferred through the dispatcher, and SetCurrentValue changes the
                // value without removing a binding. The change handler then runs Select(back),
                // which stops at once because back is the current page or -1.
                this.Dispatcher.BeginInvoke(new Action(() => this.SetCurrentValue(SelectedIndexProperty, back)));
                return;
            }

            var old = this.current;
            this.current = item;
            if (old != null) old.OnPageLeave();
            item.OnPageEnter();

            item.Visibility = Visibility.Visible;
            // With no previous page, or before the panel has a width, the offset jumps without
            // animation. Removing any running animation first lets the plain SetValue take effect,
            // because an active animation would override it.
            if (old == null || this.ActualWidth == 0)
            {
                this.BeginAnimation(OffsetProperty, null);
                this.SetValue(OffsetProperty, (double)item.Index);
                this.OnPageChanged(item);
                return;
            }

            // Both pages stay visible while the offset slides between them.
            old.Visibility = Visibility.Visible;
            var ani = new DoubleAnimation
            {
                To = item.Index,
                Duration = TimeSpan.FromSeconds(0.3),
                EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut, Power = 2 }
            };
            ani.Completed += (sender, e) =>
            {
                // If another Select ran during the animation, this completion is stale and does
                // nothing.
                if (this.current == item) this.OnPageChanged(item);
            };
            // The animation has no From, so it starts from the current offset, even mid-way
            // through an earlier slide.
            this.BeginAnimation(OffsetProperty, ani);
        }

        //切换完成：隐藏其他页，异步通知页面已显示
        private void OnPageChanged(ScrollByPageItem item)
        {
            foreach (UIElement child in this.Children)
            {
                if (child != item) child.Visibility = Visibility.Hidden;
            }
            // Background priority lets layout and rendering of the new page run first. The check
            // skips the notification if another page was selected in the meantime.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (this.current == item) item.OnPageShow();
            }));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var desired = new Size();
            foreach (UIElement child in this.InternalChildren)
            {
                // Every child is offered the panel's full available size, since each one occupies
                // a whole page.
                child.Measure(availableSize);
                desired.Width = Math.Max(desired.Width, child.DesiredSize.Width);
                desired.Height = Math.Max(desired.Height, child.DesiredSize.Height);
            }
            // Takes all finite available space. Only an infinite dimension falls back to the
            // largest child's desired size.
            return new Size(
                double.IsInfinity(availableSize.Width) ? desired.Width : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? desired.Height : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double offset = (double)this.GetValue(OffsetProperty);
            for (int i = 0; i < this.InternalChildren.Count; i++)
            {
                var child = this.InternalChildren[i];
                var item = child as ScrollByPageItem;
                int index = item == null ? i : item.Index;
                // Example: with width 800 and offset 1.5 mid-animation, page 1 is placed at x =
                // -400 and page 2 at x = 400. Children that are not ScrollByPageItem use their
                // position in the collection as the index.
                child.Arrange(new Rect((index - offset) * finalSize.Width, 0, finalSize.Width, finalSize.Height));
            }
            return finalSize;
        }
    }
}
