/*
 * WPF helpers that run a delegate on an object's dispatcher thread: directly when the caller is
 * already on that thread, otherwise through the blocking Dispatcher.Invoke. ExecuteWhenLoaded
 * holds an action back until an element's first Loaded event.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Selvania.Common.Extension {
	public static class DispatcherObjectEx {
		/// <summary>
		/// 綪喳func
		/// </summary>
		public static T Invoke<T>(this DispatcherObject dispatcherObject, Func<T> func) {
			return dispatcherObject.Dispatcher.CheckAccess() ? func() : (T)dispatcherObject.Dispatcher.Invoke(func);
		}
		/// <summary>
		/// 綪喳action
		/// </summary>
		public static void Invoke(this DispatcherObject dispatcherObject, Action action) {
			if (dispatcherObject.Dispatcher.CheckAccess())
				action();
			else
				dispatcherObject.Dispatcher.Invoke(action);
		}
		public static void Invoke<T>(this DispatcherObject dispatcherObject, Action<T> action, T arg) {
			if (dispatcherObject.Dispatcher.CheckAccess())
				action(arg);
			else
				dispatcherObject.Dispatcher.Invoke(action, arg);
		}
		/// <summary>
		/// 捓袚螵鹁Loaded肮祭ê綪喳
		/// </summary>
		public static void ExecuteWhenLoaded(this FrameworkElement element, Action action) {
			if(element.IsLoaded)
				element.Invoke(action);
			else {
				// Declared null first so the lambda can unsubscribe itself; removing it before the
				// action means it runs only once even if the element reloads.
				RoutedEventHandler handler = null;
				handler = (obj, e) => {
					element.Loaded -= handler;
					action();
				};
				element.Loaded += handler;
			}
		}

	}
}
