/*
 * Hosts a wrapping item panel in a vertical scroll viewer and drives paged loading: a pull-down
 * gesture at the top calls Refresh, and scrolling near the bottom calls LoadMore. Both go through
 * Begin, which cancels any load in flight and runs the delegate on a thread-pool task. Begin then
 * hands the outcome back to the UI thread in Completed, where only the newest load's result is
 * applied. The footer reports loading, failure or the end of data, and IsEnd stops further
 * LoadMore calls. The pull gesture is tracked across the mouse-down, move and up handlers through
 * dragStart, isDragging and the header height.
 */
using Selvania.Model;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Selvania.WPF.Controls
{
    /// <summary>
    /// 分页列表容器：下拉到顶刷新，滚动到底加载更多；子项放在 <see cref="Display"/> 中
    /// （XAML 中写在控件内的元素也加入 Display）
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class DragAndRefresh : UserControl
    {
        //下拉超过此距离松开即刷新
        private const double PullDistance = 60;

        private readonly ScrollViewer scroll;
        private readonly WrapPanel display;
        private readonly TextBlock header;
        private readonly TextBlock footer;

        /// <summary>
        /// Token source of the load in flight. Completed compares the source it was started with
        /// against this field to drop results of superseded loads.
        /// </summary>
        private CancellationTokenSource cancellation;
        /// <summary>
        /// True from Begin until the current load completes. While it is true, scrolling to the
        /// bottom does not start another load.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Pointer position at mouse-down, recorded only when the list is already scrolled to the
        /// top. Null means no pull can start.
        /// </summary>
        private Point? dragStart;
        /// <summary>
        /// Becomes true once the pointer has moved at least 10 units down. From then on the scroll
        /// viewer holds mouse capture.
        /// </summary>
        private bool isDragging;

        public DragAndRefresh()
        {
            this.display = new WrapPanel();
            this.scroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Content = this.display
            };
            // Height 0 keeps the pull indicator invisible until a drag grows it.
            this.header = new TextBlock
            {
                Height = 0,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                Foreground = Brushes.Gray
            };
            this.footer = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Foreground = Brushes.Gray,
                Visibility = Visibility.Collapsed
            };
            // Header and footer are added before the scroll viewer, so the scroll viewer, as the
            // last child, fills the remaining space.
            var dock = new DockPanel();
            DockPanel.SetDock(this.header, Dock.Top);
            DockPanel.SetDock(this.footer, Dock.Bottom);
            dock.Children.Add(this.header);
            dock.Children.Add(this.footer);
            dock.Children.Add(this.scroll);
            this.Content = dock;

            this.scroll.ScrollChanged += this.OnScrollChanged;
            this.scroll.PreviewMouseLeftButtonDown += this.OnPreviewMouseLeftButtonDown;
            this.scroll.PreviewMouseMove += this.OnPreviewMouseMove;
            this.scroll.PreviewMouseLeftButtonUp += this.OnPreviewMouseLeftButtonUp;
            // However capture is lost, the pull state and header height are reset so the indicator
            // does not stay open.
            this.scroll.LostMouseCapture += (sender, e) => this.EndDrag();
        }

        /// <summary>
        /// 刷新（加载第一页），在后台线程调用；
        /// 返回 Item1 是否已取消，Item2 结果，Data 为（本次加载数，是否已全部加载）
        /// </summary>
        public Func<CancellationToken, Tuple<bool, ResultInfo<Tuple<int, bool>>>> Refresh { get; set; }

        /// <summary>
        /// 加载更多（下一页），在后台线程调用；返回值同 <see cref="Refresh"/>
        /// </summary>
        public Func<CancellationToken, Tuple<bool, ResultInfo<Tuple<int, bool>>>> LoadMore { get; set; }

        /// <summary>
        /// 是否已全部加载
        /// </summary>
        public bool IsEnd { get; private set; }

        /// <summary>
        /// 子项容器（WrapPanel）
        /// </summary>
        public Panel Display
        {
            get { return this.display; }
        }

        /// <summary>
        /// Display 的子项，供 XAML 放入列表（如 ItemsControl）
        /// </summary>
        public UIElementCollection Items
        {
            get { return this.display.Children; }
        }

        /// <summary>
        /// 开始刷新，取消正在进行的加载
        /// </summary>
        public void BeginRefresh()
        {
            this.Begin(this.Refresh, "正在刷新...");
        }

        /// <summary>
        /// 开始加载更多，已全部加载时不加载
        /// </summary>
        public void BeginLoadMore()
        {
            // IsEnd is set by Completed, so after a final page only BeginRefresh can load again.
            if (this.IsEnd) return;
            this.Begin(this.LoadMore, "正在加载...");
        }

        private void Begin(Func<CancellationToken, Tuple<bool, ResultInfo<Tuple<int, bool>>>> load, string text)
        {
            if (load == null) return;
            // Re-posts itself to the UI thread, which makes both Begin methods callable from any
            // thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.Begin(load, text)));
                return;
            }

            // Cancels the previous load's token. Its Completed will also be ignored, because its
            // source no longer matches the field.
            if (this.cancellation != null) this.cancellation.Cancel();
            var source = new CancellationTokenSource();
            this.cancellation = source;
            this.isLoading = true;
            this.ShowFooter(text);

            // ContinueWith runs whether the delegate returned or threw, so Completed is always
            // posted back to the UI thread.
            Task.Run(() => load(source.Token)).ContinueWith(task =>
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.Completed(task, source)));
            });
        }

        //加载结束（UI线程）
        private void Completed(Task<Tuple<bool, ResultInfo<Tuple<int, bool>>>> task, CancellationTokenSource source)
        {
            //已被新的加载取代
            if (source != this.cancellation) return;
            // Clearing the field ends this load, so a later Begin starts without a live source to
            // cancel.
            this.cancellation = null;
            this.isLoading = false;

            // IsFaulted is tested first so that Result is not read on a faulted task, where
            // reading it would rethrow. A null tuple or a null Item2 also counts as a failure.
            if (task.IsFaulted || task.Result == null || task.Result.Item2 == null)
            {
                this.ShowFooter("加载失败");
                return;
            }
            // When Item1 reports cancellation, the footer is hidden and IsEnd keeps its previous
            // value.
            if (task.Result.Item1)
            {
                this.ShowFooter(null);
                return;
            }
            var result = task.Result.Item2;
            if (!result.IsSucc)
            {
                this.ShowFooter("加载失败");
                return;
            }
            // For example, Data (20, false) keeps loading possible and hides the footer. Data (3,
            // true), or null Data, sets IsEnd and shows the end-of-list text.
            this.IsEnd = result.Data == null || result.Data.Item2;
            this.ShowFooter(this.IsEnd ? "没有更多了" : null);
        }

        private void ShowFooter(string text)
        {
            this.footer.Text = text;
            // Null or empty text collapses the footer so it takes no space.
            this.footer.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        //滚动到底部时加载更多
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Does nothing while a load runs, after the end is reached, or when the content does
            // not overflow.
            if (this.isLoading || this.IsEnd || this.scroll.ScrollableHeight <= 0) return;
            // Example: with ScrollableHeight 500, an offset of 485 or more reached by a downward
            // change loads more. Upward scrolling and changes with zero vertical change are
            // ignored.
            if (this.scroll.VerticalOffset >= this.scroll.ScrollableHeight - 20 && e.VerticalChange > 0)
                this.BeginLoadMore();
        }

        #region 下拉刷新

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Offsets above zero store null, so a pull can only begin when the list is already at
            // the top.
            this.dragStart = this.scroll.VerticalOffset <= 0 ? e.GetPosition(this) : (Point?)null;
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Ends early without a recorded start, or once the left button is no longer held.
            if (this.dragStart == null || e.LeftButton != MouseButtonState.Pressed) return;
            double dy = e.GetPosition(this).Y - this.dragStart.Value.Y;
            if (!this.isDragging)
            {
                //向下移动一段距离后才算下拉，避免影响点击
                if (dy < 10) return;
                this.isDragging = true;
                // Capture keeps move and up events arriving even when the pointer leaves the
                // viewer. Losing capture calls EndDrag through the handler set in the constructor.
                this.scroll.CaptureMouse();
            }
            // The header grows by half the pointer distance and is capped at PullDistance + 20 =
            // 80. Example: dy 130 gives 65, at or above 60, so it shows "释放刷新"; dy 100 gives 50,
            // so it shows "下拉刷新".
            this.header.Height = Math.Max(0, Math.Min(dy / 2, PullDistance + 20));
            this.header.Text = this.header.Height >= PullDistance ? "释放刷新" : "下拉刷新";
            // Marking the move handled keeps the content from also reacting to it while pulling.
            e.Handled = true;
        }

        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A press that never became a pull only clears the start point and leaves the event
            // unhandled, so ordinary clicks still work.
            if (!this.isDragging)
            {
                this.dragStart = null;
                return;
            }
            // The decision is read before EndDrag resets the header height to 0.
            bool refresh = this.header.Height >= PullDistance;
            e.Handled = true;
            this.scroll.ReleaseMouseCapture();
            this.EndDrag();
            if (refresh) this.BeginRefresh();
        }

        private void EndDrag()
        {
            this.dragStart = null;
            this.isDragging = false;
            this.header.Height = 0;
        }

        #endregion
    }
}
