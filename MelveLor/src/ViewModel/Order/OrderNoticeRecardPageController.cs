/*
 * Holds the date range and records for the order notice page; the view fills Records. EndTime is
 * an exclusive bound, and EndDate converts between it and the inclusive date shown to the user.
 */
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Model;
using System;
using System.Collections.ObjectModel;

namespace MelveLor.ViewModel.Order
{
    /// <summary>
    /// 接单记录界面控制器：日期范围与记录列表，由界面的下拉刷新加载
    /// </summary>
    sealed class OrderNoticeRecardPageController : ViewModelBase<object>
    {
        private DateTime beginTime = DateTime.Now.Date;

        /// <summary>
        /// 开始时间（默认今天）
        /// </summary>
        public DateTime BeginTime
        {
            set { Set(ref beginTime, value, () => BeginTime); }
            get { return beginTime; }
        }

        /// <summary>
        /// The default range runs from today 00:00 up to, but not including, tomorrow 00:00.
        /// </summary>
        private DateTime endTime = DateTime.Now.Date.AddDays(1);

        /// <summary>
        /// 结束时间（不含）：结束日期的次日零点
        /// </summary>
        public DateTime EndTime
        {
            set { Set(ref endTime, value, () => EndTime); }
            get { return endTime; }
        }

        /// <summary>
        /// 结束日期（含当天，界面选择）
        /// </summary>
        public DateTime EndDate
        {
            // Picking the 5th at 15:00 stores the 6th 00:00 as EndTime; reading EndDate gives the
            // 5th 00:00.
            set { EndTime = value.Date.AddDays(1); }
            get { return EndTime.AddDays(-1); }
        }

        /// <summary>
        /// 接单记录
        /// </summary>
        public ObservableCollection<OrderNoticeRecord> Records { get; } = new ObservableCollection<OrderNoticeRecord>();
    }
}
