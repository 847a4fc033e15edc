/*
 * Extends the standard progress bar with one styling property, EllipseDiameter, a double that
 * defaults to 4.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selvania.WPF.Controls
{
    /// <summary>
    /// 进度条，带圆点直径属性
    /// </summary>
    public class MetroProgressBar : ProgressBar
    {
        /// <summary>
        /// 圆点直径
        /// </summary>
        public static readonly DependencyProperty EllipseDiameterProperty =
            DependencyProperty.Register("EllipseDiameter", typeof(double), typeof(MetroProgressBar),
                new PropertyMetadata(4d));

        /// <summary>
        /// 圆点直径
        /// </summary>
        public double EllipseDiameter
        {
            // Backed by the dependency property, so styles, bindings and templates can set or read
            // it.
            get { return (double)GetValue(EllipseDiameterProperty); }
            set { SetValue(EllipseDiameterProperty, value); }
        }
    }
}
