/*
 * Process-wide static state for the client. It holds settings read from appSettings, fixed z-order
 * levels for overlays, shared lock flags, network-status tracking with two notification delegates,
 * a cached design-mode check, a shared one-second DispatcherTimer and a Ninject kernel used as a
 * service locator. Everything is built in the static constructor the first time any member is
 * touched. HttpHelper writes HasNet after every request, and the code assigned to HasNetChanged or
 * HasNetSwitched reacts to those writes.
 */
using Selvania.Common;
using Selvania.Model;
using Ninject;
using System;
using System.Configuration;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Selvania.Common
{
    public static class Global
    {
        /// <summary>
        /// A DispatcherTimer is bound to the dispatcher of the thread that creates it, so the first
        /// touch of Global should happen on the UI thread. The timer starts ticking here with no
        /// Tick handler, and callers attach their own.
        /// </summary>
        static Global()
        {
            Setting = new Setting();
            ZIndexOfPopup = 1;
            ZIndexOfFlyout = 2;
            ZIndexOfMessageBox = 3;
            ZIndexOfKeyboard = 4;
            ZIndexOfMessage = 5;
            hasNet = true;
            Kernel = new StandardKernel();
            IndustryType st;
            // If IndustryName is missing or is not a valid enum name, IndustryType keeps the
            // enum's default value.
            if (Enum.TryParse(ConfigurationManager.AppSettings["IndustryName"], out st))
                IndustryType = st;
            ImagesUrl = ConfigurationManager.AppSettings["_g_res_images_url"];
            ServerUrl= ConfigurationManager.AppSettings["serverUrl"];
            SocketUrl = ConfigurationManager.AppSettings["socketIP"];
            LogUrl = ConfigurationManager.AppSettings["logUrl"];
            // GetEntryAssembly returns the executable's assembly, so this is the application
            // version, not the version of this library.
            Version = Assembly.GetEntryAssembly().GetName().Version;
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(1);
            Timer.Start();
        }
        #region Property
        /// <summary>
        /// 当前行业
        /// </summary>
        public static IndustryType IndustryType { get; }
        /// <summary>
        /// 图片服务器地址
        /// </summary>
        public static string ImagesUrl { get; }
        /// <summary>
        /// 业务服务器地址
        /// </summary>
        public static string ServerUrl { get; set; }
        /// <summary>
        /// 错误日志上传服务器地址
        /// </summary>
        public static string LogUrl { get; set; }
        /// <summary>
        /// 文件交换器地址
        /// </summary>
        public static string SocketUrl { get; }
        /// <summary>
        /// 当前软件版本
        /// </summary>
        public static Version Version { get;  }
        public static Setting Setting { get;  }

        #region ZIndex

        /// <summary>
        /// Overlay z-indexes rise from popup (1) to message (5). A message therefore sits above the
        /// keyboard, the message box, the flyout and the popup.
        /// </summary>
        public static int ZIndexOfPopup { get; }
        public static int ZIndexOfFlyout { get; }
        public static int ZIndexOfMessageBox { get; }
        public static int ZIndexOfKeyboard { get; }
        public static int ZIndexOfMessage { get; }

        #endregion
        #endregion
        #region func
        /// <summary>
        /// These are plain public flags that callers set and check to keep drag, pay, print and
        /// keyboard actions from overlapping; nothing here enforces them. Only the print counter is
        /// volatile, so every thread reads its latest value.
        /// </summary>
        public static bool LockerOfDrag;
        public static bool LockerOfPay;
        public static volatile int LockerOfPrintRecoard;
        public static bool LockerOfKeyboard;

        private static bool hasNet;
        public static bool HasNet {
            get { return hasNet; }
            set {
                // Setting the current value again raises HasNetSwitched only when that value
                // equals IsOffline. For example, with hasNet true and IsOffline true, setting true
                // fires HasNetSwitched(true). A different value is stored and raises HasNetChanged
                // instead, so one set never raises both.
                if (hasNet == value) {
                    if (hasNet==IsOffline) HasNetSwitched?.Invoke(value);
                }
                else {
                    hasNet = value;
                    HasNetChanged?.Invoke(value);
                }
            }
        }

        public static bool IsOffline { get; set; }

        private static bool? isInDesignMode = null;
        /// <summary>
        /// 获取当前是否是在设计器环境下
        /// </summary>
        public static bool IsInDesignMode
        {
            get {
                // The value is computed on first access and then cached. It is the default value
                // of the IsInDesignMode property metadata for FrameworkElement, which the WPF
                // designer sets to true.
                if (isInDesignMode.HasValue) return isInDesignMode.Value;
                
                DependencyProperty prop =System.ComponentModel.DesignerProperties.IsInDesignModeProperty;
                isInDesignMode = (bool)System.ComponentModel.DependencyPropertyDescriptor.FromProperty(System.ComponentModel.DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement))
                    .Metadata.DefaultValue;

                return isInDesignMode.Value;
            }
        }

        public static DispatcherTimer Timer { get; }
        #endregion
        #region Ioc
        public static StandardKernel Kernel { get; }
        /// <summary>
        /// 依赖注入
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T Ioc<T>()
        {
            // Resolution is handed to the shared Ninject kernel. Bindings must be registered on
            // Kernel before the call, because Ninject throws when it cannot resolve an unbound
            // interface.
            return Kernel.Get<T>();
        }
        #endregion

        #region Event
        /// <summary>
        /// These are settable delegate properties rather than events, so assigning with = replaces
        /// every existing handler; use += to add one.
        /// </summary>
        public static Action<bool> HasNetChanged { get; set; }
        public static Action<bool> HasNetSwitched { get; set; }
        #endregion
    }
}
