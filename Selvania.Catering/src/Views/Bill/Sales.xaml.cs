/*
 * Shows the sales records between two chosen dates, optionally narrowed by a serial or member
 * text, together with the order count and the total amount. The query runs once when the control
 * loads and again each time the search button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.DAL;
using Selvania.Interfaces;

namespace Selvania.Catering.Views.Bill
{
    /// <summary>
    /// Sales.xaml 的交互逻辑
    /// 销售流水
    /// </summary>
    public sealed partial class Sales : UserControl, ISaleModule
    {
        public Sales()
        {
            this.InitializeComponent();
            date_begin.SelectedDate = DateTime.Today;
            date_end.SelectedDate = DateTime.Today;
            // Loading runs the first query, so today's sales show without a click.
            this.Loaded += (sender, e) => Search();
        }

        private void Button_Search_Click(object sender, RoutedEventArgs e)
        {
            Search();
        }

        /// <summary>
        /// 按日期和流水号/会员查询销售记录
        /// </summary>
        private void Search()
        {
            var search = string.IsNullOrWhiteSpace(txt_search.Text) ? null : txt_search.Text.Trim();
            var begin = (date_begin.SelectedDate ?? DateTime.Today).ToString("yyyy-MM-dd");
            // The end date is sent as the last second of its day, so picking the same day for both
            // ends covers that whole day; an unset picker falls back to today.
            var end = (date_end.SelectedDate ?? DateTime.Today).ToString("yyyy-MM-dd 23:59:59");
            var result = IntelligentService.GetIntelligentSalesList(Global.Setting.Token, seachMemberStr: search, beginDate: begin, endDate: end);
            if (!result.IsSucc)
            {
                PromptHelper.Show(result.Msg, 1000);
                return;
            }
            list_orders.ItemsSource = result.Data.OrderList;
            // The total is shown with two decimals, for example 12.5 becomes 12.50.
            txt_total.Text = string.Format("共{0}单，合计{1:F2}", result.Data.RowCount, result.Data.TotalAmount);
        }
    }
}
