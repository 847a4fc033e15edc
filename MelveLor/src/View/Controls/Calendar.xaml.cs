/*
 * Date-picker popup that hands itself to a CalendarController and is shown or hidden as a layer of
 * the IAppMain resolved through Global.Ioc. SelectedDate is kept by the controller, while Title,
 * Confirmed and Verify are stored on the control itself and the class body never invokes the two
 * delegates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MelveLor.ViewModel.Controls;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.View.Controls
{
    /// <summary>
    /// Calendar.xaml 的交互逻辑
    /// </summary>
    public sealed partial class Calendar : UserControl, ICalendar
    {
        private CalendarController controller;
        public Calendar()
        {
            InitializeComponent();
            controller = new CalendarController();
            controller.Attach<Calendar>(this);
        }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 当前选定日期
        /// </summary>
        public DateTime SelectedDate
        {
            // Reads and writes go straight to the controller, and the control keeps no copy of the
            // date.
            get { return controller.SelectedDate; }
            set { controller.SelectedDate = value; }
        }

        /// <summary>
        /// 确定委托指定方法
        /// </summary>
        public Action<DateTime> Confirmed { get; set; }

        /// <summary>
        /// 验证委托指定方法
        /// </summary>
        public Func<DateTime, ResultInfo<bool>> Verify { get; set; }
    }
}
