/*
 * Runs a delegate away from the calling thread, either on a new background thread with a chosen
 * priority or on the thread pool, optionally with a typed state object or under a lock.
 */
using System;
using System.Threading;

namespace Selvania.Common
{
    public static class ThreadHelper
    {
        /// <summary>
        /// 创建线程
        /// </summary>
        public static void CreateThread(Action action, ThreadPriority priority = ThreadPriority.Normal)
        {
            // IsBackground means these threads do not keep the process alive when it exits.
            new Thread(() => { action.Invoke(); }) { IsBackground = true, Priority = priority }.Start();
        }

        /// <summary>
        /// 创建线程
        /// </summary>
        public static void CreateThread<T>(Action<T> action, T state, ThreadPriority priority = ThreadPriority.Normal)
        {
            // The state travels as object and is cast back to T inside the thread.
            new Thread(n => { action.Invoke((T)n); }) { IsBackground = true, Priority = priority }.Start(state);
        }
        /// <summary>
        /// 线程队列
        /// </summary>
        public static void QueueUserWorkItem(Action action)
        {
            ThreadPool.QueueUserWorkItem(n => action.Invoke());
        }
        /// <summary>
        /// 线程队列
        /// </summary>
        public static void QueueUserWorkItem<T>(Action<T> action, T state)
        {
            ThreadPool.QueueUserWorkItem(n => action.Invoke((T)n), state);
        }
        /// <summary>
        /// 队列任务，带锁
        /// </summary>
        public static void QueueUserWorkItemWithLock(Action action, object locker)
        {
            // The locker is passed as the pool state and locked on the worker thread, so actions
            // queued with the same object run one at a time; DefaultLock is one shared object
            // callers can pass.
            ThreadPool.QueueUserWorkItem(n => { lock (n) { action.Invoke(); } }, locker);
        }
        public static object DefaultLock = new object();
    }
}
