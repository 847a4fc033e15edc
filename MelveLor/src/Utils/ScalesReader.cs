/*
 * Reads a scale's weight in one of two ways: by polling a native driver on a background thread, or
 * by parsing text that arrives on a serial port. Start reads the settings from the user
 * configuration and reopens only when the type, port or baud changes. Stop and every reopen go
 * through Close. Both reading paths pass text to ParseWeight and keep the last number parsed in
 * Weight. Start, Stop and Close share one lock, while the reading callbacks run outside it.
 */
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Interfaces.Enum;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MelveLor.Utils
{
    /// <summary>
    /// 电子秤读取：按电子秤设置（开关、品牌、串口、波特率）读取重量。
    /// 有安秤通过 pos_ad_dll.dll（YouAnScalesBase），顶尖、大华秤通过串口。
    /// 没有连接电子秤（或没有驱动）时状态保持未读取，重量为 0。
    /// </summary>
    public sealed class ScalesReader : IScalesReader
    {
        /// <summary>
        /// 品牌：0 顶尖，1 大华，2 有安（与电子秤设置的列表顺序一致）
        /// </summary>
        private const int TypeOfYouAn = 2;

        private readonly object locker = new object();
        private SerialPort port;
        private Thread thread;
        private volatile bool isRunning;
        /// <summary>
        /// Key of the last opened settings, for example "0|COM3|9600", compared on the next Start.
        /// </summary>
        private string settings;
        /// <summary>
        /// Keeps a partial frame between DataReceived events.
        /// </summary>
        private readonly StringBuilder buffer = new StringBuilder();

        /// <summary>
        /// 最近读取的重量（千克）
        /// </summary>
        public double Weight { get; private set; }

        /// <summary>
        /// 读取状态：0 未读取，ReadingStatus.START 读取中
        /// </summary>
        public int Status { get; private set; }

        public void Start()
        {
            lock (locker)
            {
                var users = Global.Ioc<IUserManager>();
                // When the scale is switched off, Start returns at once and leaves any reader
                // already open as it is; Stop closes it.
                if (!users.GetUserConfigIsEnable("Set_Hareware_Scale", "Set_Hareware_Scale_Type", false)) return;

                int type;
                // A missing value gives −1, which takes the serial path; a value that does not
                // parse gives 0.
                int.TryParse(users.GetUserConfigValue("Set_Hareware_Scale", "Set_Hareware_Scale_Type", "-1"), out type);
                var portName = users.GetUserConfigValue("Set_Hareware_Scale", "Set_Hareware_Scale_Port", "");
                int baud;
                // A missing, unparsable or non-positive baud falls back to 9600.
                if (!int.TryParse(users.GetUserConfigValue("Set_Hareware_Scale", "Set_Hareware_Scale_Baud", ""), out baud) || baud <= 0) baud = 9600;

                // 已按同样的设置读取时不再打开；设置改变（如保存了新的串口）后按新的设置重新打开
                var settings = type + "|" + portName + "|" + baud;
                if (isRunning && settings == this.settings) return;
                Close();
                this.settings = settings;

                try
                {
                    if (type == TypeOfYouAn)
                    {
                        // thread is assigned before Start, because the loop keeps running only
                        // while thread is the current thread.
                        YouAnScalesBase.Adpoweron_uan();
                        isRunning = true;
                        thread = new Thread(ReadYouAn) { IsBackground = true, Name = "ScalesReader" };
                        thread.Start();
                    }
                    else
                    {
                        // With no port configured, nothing opens and Status stays 0. The settings
                        // are still recorded, but isRunning is false, so the next Start tries
                        // again.
                        if (string.IsNullOrEmpty(portName)) return;
                        // 8 data bits, no parity, one stop bit; reads time out after 500 ms.
                        port = new SerialPort(portName, baud, Parity.None, 8, StopBits.One) { ReadTimeout = 500 };
                        port.DataReceived += OnDataReceived;
                        port.Open();
                        isRunning = true;
                    }
                    Status = ReadingStatus.START;
                }
                catch (Exception ex)
                {
                    // No scale attached (no port or no driver): reading stays off.
                    AppLogger.Error("打开电子秤失败：" + ex.Message, ex, false);
                    Close();
                }
            }
        }

        public void Stop()
        {
            lock (locker)
            {
                Close();
            }
        }

        private void Close()
        {
            // Clearing isRunning and thread ends the polling loop at its next check.
            isRunning = false;
            Status = 0;
            if (port != null)
            {
                port.DataReceived -= OnDataReceived;
                try { port.Close(); } catch (Exception) { }
                port = null;
            }
            if (thread != null)
            {
                // The driver is powered off only when a driver thread had been started.
                try { YouAnScalesBase.Adpoweroff_uan(); } catch (Exception) { }
                thread = null;
            }
        }

        /// <summary>
        /// 串口秤：数据帧中的第一个数字即为重量
        /// </summary>
        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Works on a local copy, so a Close that sets port to null midway cannot break this
            // handler.
            var sp = port;
            if (sp == null) return;
            try
            {
                buffer.Append(sp.ReadExisting());
                var text = buffer.ToString();
                // Example: the buffer "ST,+001.250kg\r\nST,+0" is cut at the last '\n'.
                // "ST,+001.250kg" is parsed, giving 1.25, and "ST,+0" stays buffered. When several
                // frames arrive, the last one wins.
                var end = text.LastIndexOfAny(new[] { '\r', '\n', '\u0003' });
                if (end < 0) return;
                buffer.Remove(0, end + 1);
                foreach (var frame in text.Substring(0, end).Split(new[] { '\r', '\n', '\u0003' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var weight = ParseWeight(frame);
                    if (weight.HasValue) Weight = weight.Value;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error("读取电子秤失败：" + ex.Message, ex, false);
            }
        }

        /// <summary>
        /// 取一帧中的重量，没有数字时为 null
        /// </summary>
        public static double? ParseWeight(string frame)
        {
            // Takes only the first number. A minus sign is kept, a plus is not, and the invariant
            // culture always reads "." as the decimal point. Example: "-0.35kg" gives −0.35.
            var match = Regex.Match(frame ?? "", @"-?\d+(\.\d+)?");
            double value;
            if (!match.Success || !double.TryParse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return null;
            return value;
        }

        /// <summary>
        /// 有安秤：轮询驱动的标准数据
        /// </summary>
        private void ReadYouAn()
        {
            // One unmanaged buffer serves every poll and is freed in finally.
            var size = Marshal.SizeOf(typeof(YouAnScalesBase.Standard));
            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                // 重新打开后旧的读取线程结束
                while (isRunning && thread == Thread.CurrentThread)
                {
                    // 0 is taken as a successful read (inferred; the driver documents no codes here).
                    if (YouAnScalesBase.read_standard(ptr) == 0)
                    {
                        var standard = (YouAnScalesBase.Standard)Marshal.PtrToStructure(ptr, typeof(YouAnScalesBase.Standard));
                        var weight = ParseWeight(standard.net_weight);
                        if (weight.HasValue) Weight = weight.Value;
                    }
                    // Polls about five times a second.
                    Thread.Sleep(200);
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error("读取电子秤失败：" + ex.Message, ex, false);
                // Reading stops after an error; because isRunning is now false, the next Start
                // opens it again even with the same settings.
                isRunning = false;
                Status = 0;
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
