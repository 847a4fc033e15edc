/*
 * Shows an amount due, binding to itself: the constructor stores Amount before setting DataContext
 * to this, so the XAML reads the value with no change notification needed.
 */
using System.Windows.Controls;

namespace MelveLor.View.Home
{
    /// <summary>
    /// ScanCodeTips.xaml 的交互逻辑：副屏上提示顾客出示付款码
    /// </summary>
    public sealed partial class ScanCodeTips : UserControl
    {
        public ScanCodeTips(double amount)
        {
            InitializeComponent();
            this.Amount = amount;
            this.DataContext = this;
        }

        /// <summary>
        /// 应付金额
        /// </summary>
        public double Amount { get; }
    }
}
