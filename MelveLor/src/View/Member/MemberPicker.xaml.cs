/*
 * Overlay that searches members and passes the chosen one to Picked. Show adds it to the overlay
 * layer and searches at once with whatever is in the search box, and the search button repeats
 * that. Each search runs SyncMember on a new thread and puts the second item of the result into
 * the list on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MelveLor.View.Synchronize;
using Selvania.Common;
using Selvania.Interfaces;

namespace MelveLor.View.Member
{
    using Member = Selvania.Model.Member;

    /// <summary>
    /// MemberPicker.xaml 的交互逻辑：搜索并选择一个会员
    /// </summary>
    public sealed partial class MemberPicker : UserControl, IMemberPicker
    {
        public MemberPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 选中回调
        /// </summary>
        public Action<Member> Picked { get; set; }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
            Search();
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }

        private void Search()
        {
            // The text is read on the UI thread before the worker starts, because the worker
            // cannot touch the control.
            var search = input_search.Text;
            ThreadHelper.CreateThread(() =>
            {
                // 只查找，不删除内存中其他会员
                var result = new SyncMember().SearchAndSync(1, 300, string.IsNullOrWhiteSpace(search) ? null : search.Trim(), canDelete: false);
                DispatcherHelper.BeginInvoke(r =>
                {
                    // On failure only a prompt is shown, and the previous list stays in place.
                    if (!r.IsSucc)
                        PromptHelper.Show(r.Msg);
                    else
                        list.ItemsSource = r.Data.Item2;
                }, result, DispatcherPriority.Normal);
            });
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            Search();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            var member = list.SelectedItem as Member;
            if (member == null)
            {
                PromptHelper.Show("请选择会员");
                return;
            }
            Close();
            Picked?.Invoke(member);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
