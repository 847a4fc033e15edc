using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Selvania.Common;

namespace Selvania.Catering.Utils
{
    /// <summary>
    /// 播放提示音（新订单、接单）
    /// The file is looked up in the Sounds folder next to the program and played through the
    /// Windows MCI player; where there is no MCI (no winmm) nothing plays and the failure is logged.
    /// </summary>
    public static class Mp3Player
    {
        [DllImport("winmm.dll", CharSet = CharSet.Auto)]
        private static extern int mciSendString(string command, StringBuilder returnString, int returnSize, IntPtr hwndCallback);

        private const string Alias = "selvania_mp3";

        /// <summary>
        /// 播放声音文件
        /// </summary>
        /// <param name="file">Sounds 目录下的文件名</param>
        public static void Play(string file)
        {
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds", file);
                if (!File.Exists(path))
                {
                    AppLogger.Error("提示音文件不存在：" + path);
                    return;
                }

                // 关闭上一次的播放再打开新的文件
                mciSendString("close " + Alias, null, 0, IntPtr.Zero);
                mciSendString(string.Format("open \"{0}\" type mpegvideo alias {1}", path, Alias), null, 0, IntPtr.Zero);
                mciSendString("play " + Alias, null, 0, IntPtr.Zero);
            }
            catch (Exception exp)
            {
                AppLogger.Error("播放提示音失败：" + exp.Message);
            }
        }
    }
}
