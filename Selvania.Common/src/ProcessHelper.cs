/*
 * Starts a new copy of the running application's entry executable from the current working
 * directory and reports whether a process was started. Closing the current process is left to the
 * caller.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Selvania.Common
{
    /// <summary>
    /// 进程帮助类
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// 重新启动一个当前应用程序，成功返回 true；关闭当前进程由调用方负责
        /// </summary>
        public static bool StartApp()
        {
            try
            {
                string path = Assembly.GetEntryAssembly().Location;
                var info = new ProcessStartInfo(path)
                {
                    UseShellExecute = false,
                    WorkingDirectory = Environment.CurrentDirectory
                };
                // Process.Start can return null when no new process is created, and that case is
                // reported as false.
                return Process.Start(info) != null;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                return false;
            }
        }
    }
}
