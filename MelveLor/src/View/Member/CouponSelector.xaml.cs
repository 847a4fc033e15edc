/*
 * Overlay that looks up coupons and passes the chosen one to Picked. Show adds it to the main
 * window's overlay layer and, when MemberId is positive, searches at once with no code. The search
 * button searches by the typed code. Each search runs on a new thread and writes the result into
 * the list on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Selvania.Common;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.View.Member
{
    /// <summary>
    /// CouponSelector.xaml 的交互逻辑：按会员或券码查询优惠券并选择一张
    /// </summary>
    public sealed partial class CouponSelector : UserControl, ICouponSelector
    {
        public CouponSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 会员ID，0 表示只按券码查询
        /// </summary>
        public long MemberId { get; set; }

        /// <summary>
        /// 选中回调
        /// </summary>
        public Action<CouponModel> Picked { get; set; }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
            if (MemberId > 0)
                Search(null);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }

        private void Search(string couponCode)
        {
            // Copied to a local before the thread starts, so the worker uses the id as it was when
            // the search began even if MemberId changes.
            var memberId = MemberId;
            ThreadHelper.CreateThread(() =>
            {
                var result = MemberService.GetCouponListByMemberIdOrCouponCode(Global.Setting.Token, memberId, couponCode);
                DispatcherHelper.BeginInvoke(r =>
                {
                    if (!r.IsSucc)
                    {
                        // The list is cleared on failure so coupons from an earlier search cannot
                        // still be picked.
                        list.ItemsSource = null;
                        PromptHelper.Show(r.Msg);
                    }
                    else
                        list.ItemsSource = r.Data;
                }, result, DispatcherPriority.Normal);
            });
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // Blank input searches with a null code; otherwise the text is trimmed, so " A12 "
            // becomes "A12".
            Search(string.IsNullOrWhiteSpace(input_code.Text) ? null : input_code.Text.Trim());
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            var coupon = list.SelectedItem as CouponModel;
            if (coupon == null)
            {
                PromptHelper.Show("请选择优惠券");
                return;
            }
            // Closes before invoking Picked, so the callback runs after the overlay has been
            // removed.
            Close();
            Picked?.Invoke(coupon);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
