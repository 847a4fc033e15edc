/*
 * Round progress indicator that turns a Percent between 0 and 1 into a single LiveCharts
 * ObservableValue held in Values. The grid's bindings can read that value because the grid's
 * DataContext is the control itself. The other dependency properties are registered here or
 * borrowed through AddOwner from Control, PieChart, Chart and MetroProgressBar, so callers can
 * style the pie from outside. Setting Percent runs the validate callback first and then
 * OnPercentChanged, which rewrites the chart value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;

using Selvania.Common.Extension;

namespace MelveLor.View.Controls
{
    /// <summary>
    /// ProgressRound.xaml 的交互逻辑
    /// </summary>
    [ContentProperty]
    public sealed partial class ProgressRound : UserControl
    {
        /// <summary>
        /// Percent defaults to 0. If OnPercentValidateCallback rejects a value outside 0..1, WPF
        /// throws an ArgumentException from SetValue instead of storing it.
        /// </summary>
        public static readonly DependencyProperty PercentProperty = DependencyProperty.Register("Percent", typeof(double), typeof(ProgressRound),
            new FrameworkPropertyMetadata(default(double), OnPercentChanged), OnPercentValidateCallback);

        public static readonly DependencyProperty PieBrushProperty =
            DependencyProperty.Register("PieBrush", typeof(System.Windows.Media.Brush), typeof(ProgressRound)
            );

        /// <summary>
        /// AddOwner reuses the existing property, including its default metadata, rather than
        /// registering a new one under ProgressRound.
        /// </summary>
        public static readonly DependencyProperty PiePaddingProperty =
            Control.PaddingProperty.AddOwner(typeof(ProgressRound));

        public static readonly DependencyProperty InnerRadiusProperty =
            PieChart.InnerRadiusProperty.AddOwner(typeof(ProgressRound));

        public static readonly DependencyProperty DisableAnimationsProperty =
            LiveCharts.Wpf.Charts.Base.Chart.DisableAnimationsProperty.AddOwner(typeof(ProgressRound));
        public static readonly DependencyProperty EllipseDiameterProperty =
            Selvania.WPF.Controls.MetroProgressBar.EllipseDiameterProperty.AddOwner(typeof(ProgressRound));

        public ProgressRound()
        {
            InitializeComponent();
            // Values wraps this one ObservableValue, so later changes to ObservableValue.Value
            // update the chart series without replacing the collection.
            ObservableValue = new ObservableValue();
            Values = new ChartValues<ObservableValue> { ObservableValue };
            // Only the grid gets this control as its DataContext, so bindings inside it resolve
            // against these properties.
            grid.DataContext = this;
        }

        public double Percent
        {
            get { return (double)GetValue(PercentProperty); }
            set { SetValue(PercentProperty, value); }
        }

        /// <summary>
        /// 从外部设置进度条前景色
        /// </summary>
        public System.Windows.Media.Brush PieBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(PieBrushProperty); }
            set { SetValue(PieBrushProperty, value); }
        }

        /// <summary>
        /// 从外部设置进度条与其他内容的外边距
        /// </summary>
        public System.Windows.Thickness PiePadding
        {
            get { return (System.Windows.Thickness)GetValue(PiePaddingProperty); }
            set { SetValue(PiePaddingProperty, value); }
        }

        /// <summary>
        /// 从外部获取/设置内环半径
        /// </summary>
        /// <value>内环半径[饼体中间的孔洞]</value>
        public double InnerRadius
        {
            get { return (double)GetValue(InnerRadiusProperty); }
            set { SetValue(InnerRadiusProperty, value); }
        }

        /// <summary>
        /// 动画开关
        /// </summary>
        /// <value><c>true</c> 禁用动画; 否则, <c>false</c>.</value>
        public bool DisableAnimations
        {
            get { return (bool)GetValue(DisableAnimationsProperty); }
            set { SetValue(DisableAnimationsProperty, value); }
        }

        /// <summary>
        /// 指示小圆点的尺寸
        /// </summary>
        /// <value>The size of the ellipse.</value>
        public double EllipseDiameter
        {
            get { return (double)GetValue(EllipseDiameterProperty); }
            set { SetValue(EllipseDiameterProperty, value); }
        }


        public ObservableValue ObservableValue { get; }
        public ChartValues<ObservableValue> Values { get; }

        private static bool OnPercentValidateCallback(object value)
        {
            var d = value.ToObject<double>();
            // NaN fails both comparisons and is rejected too, while 0 and 1 themselves are
            // accepted.
            return 0 <= d && d <= 1;
        }

        private static void OnPercentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var d2 = (double)e.NewValue;

            var m = d as ProgressRound;
            // This converts the fraction to the ratio of done to remaining: 0.25 gives 0.25 / 0.75
            // ≈ 0.333, and 0.5 gives 1. At 1 the division would yield infinity, so double.MaxValue
            // is used instead.
            m.ObservableValue.Value = d2 >= 1 ? double.MaxValue : d2 / (1 - d2);
        }
    }
}
