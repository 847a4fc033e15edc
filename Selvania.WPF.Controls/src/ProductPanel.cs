/*
 * Pages through a filtered product list in a grid sized to fit the panel. Load takes non-deleted
 * products from Global.Setting.Products and narrows them by the first- and second-level category
 * ids and the optional Filter. It passes the result and a start index to RenderProduct, which
 * works out how many tiles fit, aligns the start to a page boundary and rebuilds the grid and the
 * pager. Changing a category id or Filter reloads from the first page. Refresh reloads at the
 * current page and runs on Loaded and when the Products or SwitchOfWithoutImage setting changes.
 */
using Selvania.Common;
using Selvania.Model;
using Selvania.WPF.Controls.Part;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Selvania.WPF.Controls
{
    /// <summary>
    /// 商品面板：按一级/二级分类显示 Global.Setting.Products 中的商品，分页显示；
    /// 点击商品发出 <see cref="ProductSelected"/> 命令，参数为该商品
    /// </summary>
    public class ProductPanel : UserControl, IDisposable
    {
        /// <summary>
        /// 选中商品，参数为 Product（与 <see cref="Commandes.ProductSelected"/> 为同一命令）
        /// </summary>
        public static readonly RoutedCommand ProductSelected = Commandes.ProductSelected;

        /// <summary>
        /// Cell size used to work out how many columns and rows fit in the display area.
        /// </summary>
        private const double ItemWidth = 120;
        private const double ItemHeight = 70;

        private readonly Grid display;
        private readonly Button previous;
        private readonly Button next;
        private readonly TextBlock page;

        private List<Product> products = new List<Product>();
        private Func<IEnumerable<Product>, IEnumerable<Product>> filter;
        /// <summary>
        /// -1 turns off filtering by this category level.
        /// </summary>
        private long categoryIdOfFirst = -1;
        private long categoryIdOfSecond = -1;
        private int start;
        /// <summary>
        /// Recomputed by every RenderProduct. It is never below 1, because columns and rows are
        /// each at least 1.
        /// </summary>
        private int pageSize = 1;
        private bool isDisposed;

        public ProductPanel()
        {
            this.display = new Grid();
            this.previous = new Button { Content = "上一页", Padding = new Thickness(10, 5, 10, 5) };
            this.next = new Button { Content = "下一页", Padding = new Thickness(10, 5, 10, 5) };
            this.page = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 10, 0) };
            // Moves by one page. RenderProduct clamps and aligns the target, so a negative start
            // shows the first page.
            this.previous.Click += (sender, e) => this.RenderProduct(this.start - this.pageSize);
            this.next.Click += (sender, e) => this.RenderProduct(this.start + this.pageSize);

            var bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            bar.Children.Add(this.previous);
            bar.Children.Add(this.page);
            bar.Children.Add(this.next);
            var dock = new DockPanel();
            DockPanel.SetDock(bar, Dock.Bottom);
            dock.Children.Add(bar);
            dock.Children.Add(this.display);
            this.Content = dock;

            //面板大小变化时重新分页
            this.display.SizeChanged += (sender, e) => this.RenderProduct(this.start);
            // Every Loaded event reloads the product list from the settings.
            this.Loaded += (sender, e) => this.Refresh();
            ((INotifyPropertyChanged)Global.Setting).PropertyChanged += this.OnSettingPropertyChanged;
        }

        /// <summary>
        /// 一级分类Id，-1 为全部
        /// </summary>
        public long CategoryIdOfFirst
        {
            get { return this.categoryIdOfFirst; }
            set
            {
                this.categoryIdOfFirst = value;
                // Always returns to the first page. Setting both category ids in a row loads
                // twice.
                this.Load(0);
            }
        }

        /// <summary>
        /// 二级分类Id，-1 为全部
        /// </summary>
        public long CategoryIdOfSecond
        {
            get { return this.categoryIdOfSecond; }
            set
            {
                this.categoryIdOfSecond = value;
                this.Load(0);
            }
        }

        /// <summary>
        /// 显示的商品（如搜索结果），设置后调用 <see cref="RenderProduct"/> 显示
        /// </summary>
        public List<Product> Products
        {
            get { return this.products; }
            // Null is stored as an empty list. Nothing is redrawn here.
            set { this.products = value ?? new List<Product>(); }
        }

        /// <summary>
        /// 按分类取商品时附加的筛选
        /// </summary>
        public Func<IEnumerable<Product>, IEnumerable<Product>> Filter
        {
            get { return this.filter; }
            set
            {
                this.filter = value;
                this.Load(0);
            }
        }

        /// <summary>
        /// 从第 start 个商品开始显示一页
        /// </summary>
        public void RenderProduct(int start = 0)
        {
            // After Dispose the grid is never rebuilt again.
            if (this.isDisposed) return;
            // Before layout these sizes are 0, which gives a 1×1 grid with a page size of 1.
            double width = this.display.ActualWidth;
            double height = this.display.ActualHeight;
            int columns = Math.Max(1, (int)(width / ItemWidth));
            int rows = Math.Max(1, (int)(height / ItemHeight));
            // Example: width 500 and height 220 give 4 columns, 3 rows and a page size of 12. With
            // 25 products, a start of 30 clamps to 24 and aligns to 24 / 12 × 12 = 24. An empty
            // list clamps to 0.
            this.pageSize = columns * rows;
            //对齐到页首
            this.start = Math.Max(0, Math.Min(start, this.products.Count - 1)) / this.pageSize * this.pageSize;

            // Rows and columns are fixed, so a short last page leaves empty cells instead of
            // stretching the tiles.
            var grid = new UniformGrid { Rows = rows, Columns = columns };
            foreach (Product product in this.products.Skip(this.start).Take(this.pageSize))
            {
                grid.Children.Add(new ProductItem(product));
            }
            // Tiles are recreated on every render, so each page change or resize builds new
            // ProductItems and starts their image loads again.
            this.display.Children.Clear();
            this.display.Children.Add(grid);

            // Ceiling division with a floor of 1. For example, 25 products at 12 per page give 3
            // pages, and an empty list shows "1/1".
            int count = Math.Max(1, (this.products.Count + this.pageSize - 1) / this.pageSize);
            this.page.Text = string.Format("{0}/{1}", this.start / this.pageSize + 1, count);
            this.previous.IsEnabled = this.start > 0;
            // Next stays enabled only while products remain beyond this page.
            this.next.IsEnabled = this.start + this.pageSize < this.products.Count;
        }

        /// <summary>
        /// 按当前分类重新取商品并显示当前页
        /// </summary>
        public void Refresh()
        {
            this.Load(this.start);
        }

        public void Dispose()
        {
            // A second call returns at once, so the unsubscribe below runs only once.
            if (this.isDisposed) return;
            this.isDisposed = true;
            ((INotifyPropertyChanged)Global.Setting).PropertyChanged -= this.OnSettingPropertyChanged;
            this.display.Children.Clear();
            this.products = new List<Product>();
        }

        //按分类取商品
        private void Load(int start)
        {
            // The query stays lazy until ToList, and then reads the category fields and Filter as
            // they are at that moment. Filter receives the sequence after the category narrowing.
            IEnumerable<Product> list = Global.Setting.Products.Where(q => !q.IsDeleted);
            if (this.categoryIdOfFirst != -1) list = list.Where(q => q.CategoryIdOfFirst == this.categoryIdOfFirst);
            if (this.categoryIdOfSecond != -1) list = list.Where(q => q.CategoryIdOfSecond == this.categoryIdOfSecond);
            if (this.filter != null) list = this.filter(list);
            this.products = list.ToList();
            this.RenderProduct(start);
        }

        //商品列表或无图模式更新后刷新
        private void OnSettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other setting are ignored.
            if (e.PropertyName != "Products" && e.PropertyName != "SwitchOfWithoutImage") return;
            // Refresh is posted to the panel's dispatcher, so it runs on the UI thread whichever
            // thread raised the change.
            this.Dispatcher.BeginInvoke(new Action(this.Refresh));
        }
    }
}
