/*
 * Wraps WPF's DispatcherTimer for one-shot and repeating callbacks, which run on the dispatcher of
 * the thread that created the timer. It also converts between Unix-second timestamps and local
 * DateTime.
 */
using System;
using System.Windows.Threading;

namespace Selvania.Common
{
    public static class TimerHelper
    {
        /// <summary>
        /// 定时触发函数
        /// </summary>
        public static DispatcherTimer SetTimeOut(Action callback, TimeSpan dueTime)
        {
            // Stopping inside Tick before the callback makes it fire once; stopping the returned
            // timer earlier cancels it.
            var timer = new DispatcherTimer() { Interval = dueTime };
            timer.Tick += (a, b) =>
            {
                timer.Stop();
                callback.Invoke();
            };

            timer.Start();
            return timer;
        }

        /// <summary>
        /// 定时触发函数
        /// </summary>
        public static DispatcherTimer SetTimeOut<T>(Action<T> callback, T state, TimeSpan dueTime)
        {
            var timer = new DispatcherTimer() { Interval = dueTime };
            timer.Tick += (a, b) =>
            {
                timer.Stop();
                callback.Invoke(state);
            };

            timer.Start();
            return timer;
        }


        /// <summary>
        /// 定时循环触发函数
        /// </summary>
        public static DispatcherTimer SetInterval(Action callback, TimeSpan dueTime)
        {
            // Keeps ticking every dueTime until the caller stops the returned timer.
            DispatcherTimer timer = new DispatcherTimer() { Interval = dueTime };
            timer.Tick += (a, b) =>
            {
                callback.Invoke();
            };
    
            timer.Start();
            return timer;
        }
        /// <summary>
        /// 定时循环触发函数
        /// </summary>
        public static DispatcherTimer SetInterval<T>(Action<T> callback, T state, TimeSpan dueTime)
        {
            DispatcherTimer timer = new DispatcherTimer() { Interval = dueTime };
            timer.Tick += (a, b) =>
            {
                callback.Invoke(state);
            };
            timer.Start();
            return timer;
        }

        public static DateTime GetTime(string timeStamp)
        {
            // 时间戳转为C#格式时间
            DateTime dtStart = new DateTime(1970, 1, 1).ToLocalTime();
            // ToLocalTime treats the 1970-01-01 epoch as UTC and shifts it to local time.
            // Appending seven zeros multiplies the seconds by 10,000,000 ticks per second, so '60'
            // becomes 600000000 ticks, one minute after the epoch; non-numeric input makes Parse
            // throw.
            long lTime = long.Parse(timeStamp + "0000000");
            TimeSpan toNow = new TimeSpan(lTime);
            return dtStart.Add(toNow);
        }

        /// 时间转时间戳的方法
        public static int ConvertDateTimeInt(System.DateTime time)
        {
            // Inverse of GetTime: whole seconds between time and the epoch in local time, with the
            // fraction dropped by the int cast.
            DateTime ts = new DateTime(1970, 1, 1).ToLocalTime();
            return (int)(time - ts).TotalSeconds;
        }

    }
}
