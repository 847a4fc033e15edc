/*
 * Runs work on the WPF application dispatcher: Invoke runs synchronously, directly when already on
 * the dispatcher thread, and BeginInvoke always queues. RunInBackground keeps pending delegates
 * keyed by the hash of their name, so repeated requests with one name share a single pending slot.
 * The queue is drained at Background priority.
 */
using Selvania.Common.Extension;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Selvania.Common
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Pending delegates keyed by the hash of DelegateInfo.Name, guarded by locking the
        /// dictionary because callers may be on any thread. Two names with equal hashes share one
        /// entry.
        /// </summary>
        private static Dictionary<int, DelegateInfo> delayQueue = new Dictionary<int, DelegateInfo>();

        /// <summary>
        /// Captured in the static initializer, so Application.Current must exist before this class
        /// is first touched.
        /// </summary>
        private static Dispatcher dispatcher = Application.Current.Dispatcher;

        /// <summary>
        /// With replace true, the entry is stored through the Set extension under the name's hash.
        /// With replace false, an already pending name makes the call return false and keeps the
        /// earlier entry. Each accepted call queues a drain, and a drain that finds the queue
        /// already empty does nothing.
        /// </summary>
        public static bool RunInBackground(DelegateInfo run, bool replace = true)
        {
            if (run == null || run.Name == null || run.Task == null) return false;

            int hash = run.Name.GetHashCode();

            lock (delayQueue)
            {
                if (replace) delayQueue.Set(hash, run);
                else
                {
                    if (delayQueue.ContainsKey(hash)) return false;
                    else delayQueue.Add(hash, run);
                }
            }

            BeginInvoke(() =>
            {
                lock (delayQueue)
                {
                    // The lock is held while each task runs, so RunInBackground and
                    // RemoveRunInBackground calls from other threads wait for the whole drain.
                    // Each entry is removed only after its task returns.
                    while (delayQueue.Count > 0)
                    {
                        var info = delayQueue.First();
                        dispatcher.Invoke(info.Value.Task, info.Value.Args);
                        delayQueue.Remove(info.Key);
                    }
                }
            }, DispatcherPriority.Background);

            return true;
        }

        /// <summary>
        /// Cancels a pending entry by name before the drain reaches it, returning false if none is
        /// pending. A null name throws.
        /// </summary>
        public static bool RemoveRunInBackground(string name)
        {
            int hash = name.GetHashCode();
            lock (delayQueue)
            {
                return delayQueue.Remove(hash);
            }
        }

        /// <summary>
        /// CheckAccess lets a call already on the dispatcher thread run directly instead of going
        /// through the dispatcher.
        /// </summary>
        public static void Invoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (dispatcher.CheckAccess()) action();
            else dispatcher.Invoke(action, priority);
        }

        public static void Invoke<T1>(Action<T1> action, T1 arg1, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (dispatcher.CheckAccess()) action(arg1);
            else dispatcher.Invoke(new Action<T1>((t1) => { action(t1); }), priority, arg1);
        }

        public static void Invoke<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (dispatcher.CheckAccess()) action(arg1, arg2);
            else dispatcher.Invoke(new Action<T1, T2>((t1, t2) => { action(t1, t2); }), priority, arg1, arg2);
        }

        /// <summary>
        /// Always queued, even from the dispatcher thread, so the action runs after the current
        /// work item finishes.
        /// </summary>
        public static void BeginInvoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            dispatcher.BeginInvoke(action, priority);
        }
        public static void BeginInvoke<T1>(Action<T1> action, T1 arg1, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            dispatcher.BeginInvoke(new Action<T1>((t1) => { action(t1); }), priority, arg1);
        }

        public static void BeginInvoke<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            dispatcher.BeginInvoke(new Action<T1, T2>((t1, t2) => { action(t1, t2); }), priority, arg1, arg2);
        }
    }
}
