/*
 * Keeps the display state of one catering table: a colour brush chosen from its status, and a
 * short text showing how long ago it began. Assigning Table moves the PropertyChanged subscription
 * from the old table to the new one and refreshes at once. Any later change on the table refreshes
 * again. Each refresh is queued through DispatcherHelper.RunInBackground, and that task recomputes
 * TimeText, then Brush.
 */
using System;
using System.ComponentModel;
using Selvania.Common.Command;
using Selvania.Frame.Mvvm;
using Selvania.Model;
using System.Windows.Media;
using Selvania.Common;

namespace Selvania.Catering.ViewModels.Counter
{
    internal sealed class TableItemController : ViewModelBase<object>
    {
        #region 绑定属性

        private CateringTable table;

        public CateringTable Table
        {
            get { return table; }
            set
            {
                // Read before Set replaces the field, so the handler can be removed from the
                // outgoing table; otherwise that table's changes would keep refreshing this item.
                var prev = table;
                if (this.Set(ref table, value, q => q.Table, true))
                {
                    DetachOrder(prev);
                    AttachOrder(value);
                    Update();
                }
            }
        }

        private Brush brush;
        public Brush Brush
        {
            get { return brush; }
            set { this.Set(ref brush, value, q => q.Brush, true); }
        }

        private string timeText;
        public string TimeText
        {
            get { return timeText; }
            set { this.Set(ref timeText, value, q => q.TimeText, true); }
        }

        #endregion
        #region Update

        /// <summary>
        /// Fixed per instance and given as the Name of every task that Update queues.
        /// </summary>
        string guid = Guid.NewGuid().ToString();

        public void Update()
        {
            DispatcherHelper.RunInBackground(new DelegateInfo
            {
                Name = guid,
                Task = new Action(() =>
                {
                    // Checked inside the task because Table is read when the task runs, not when
                    // Update is called.
                    if (Table == null)
                        return;
                    SetTime();
                    SetBrush();
                })

            }, true);
        }

        private void SetTime()
        {
            // A null BeginTime and DateTime.MinValue both count as no start time, and both clear
            // TimeText.
            if (Table.BeginTime != null
                && Table.BeginTime != DateTime.MinValue)
            {
                var duration = DateTime.Now - Table.BeginTime.Value;
                // Checked from shortest to longest: 45 min 30 s gives "45分30秒" and 1 h 20 min
                // gives "1时20分"; from two hours on, the start time itself is shown instead of a
                // duration.
                if (duration < TimeSpan.FromMinutes(1))
                    TimeText = "刚刚";
                else if (duration < TimeSpan.FromHours(1))
                    TimeText = duration.ToString("%m'分'%s'秒'");
                else if (duration < TimeSpan.FromHours(2))
                    TimeText = duration.ToString("%h'时'%m'分'");
                else if (duration > TimeSpan.FromDays(1) || Table.BeginTime.Value.Date != DateTime.Now.Date)
                    TimeText = Table.BeginTime.Value.ToString("MM月dd日");
                else
                    TimeText = Table.BeginTime.Value.ToString(@"HH:mm");
            }
            else
                TimeText = null;
        }

        private void SetBrush()
        {
            // Statuses 0, 1 and 2 share one colour, and 3, 4 and 6 each get their own; any other
            // value, such as 5, leaves Brush as it was.
            switch (Table.Status)
            {
                case 0:
                case 1:
                case 2:
                    Brush = new SolidColorBrush(Color.FromRgb(0x85, 0x96, 0xF0));
                    break;
                case 3:
                    Brush = new SolidColorBrush(Color.FromRgb(0xEF, 0x88, 0x16));
                    break;
                case 4:
                    Brush = new SolidColorBrush(Color.FromRgb(0x34, 0xAB, 0xFF));
                    break;
                case 6:
                    Brush = new SolidColorBrush(Color.FromRgb(0x99, 0x63, 0xD7));
                    break;
            }
        }

        #endregion
        #region Manage

        private void AttachOrder(CateringTable table)
        {
            if (table == null)
                return;
            table.PropertyChanged += Table_PropertyChanged;
        }

        private void DetachOrder(CateringTable table)
        {
            if (table == null)
                return;
            table.PropertyChanged -= Table_PropertyChanged;
        }

        /// <summary>
        /// Any property change, whatever its name, queues a full refresh.
        /// </summary>
        private void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Update();
        }

        #endregion
    }
}
