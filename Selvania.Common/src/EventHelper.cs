/*
 * Sends text to a customer display over a serial port on a new thread. It first checks the
 * arguments and parses the stop-bits name. Then, holding a shared mutex, it opens the port, sends
 * a clear, a type command and the data, and closes it. Errors are logged through AppLogger.Error
 * with upload on.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace Selvania.Common
{
    public class EventHelper
    {
        /// <summary>
        /// Static, so all instances share it and only one thread has a display port open at a time.
        /// It is unnamed, so it does not coordinate with other processes.
        /// </summary>
        static Mutex mutex = new Mutex();

        /// <summary>
        /// 获取RS232端口
        /// 发送数据到客户端
        /// </summary>
        /// <param name="_spPortName">串口的名字</param>
        /// <param name="_spBaudRate">波特率</param>
        /// <param name="_spStopBits">停止位</param>
        /// <param name="_spDataBits">数据位</param>
        /// <param name="_disType">数据类型</param>
        /// <param name="_disData">数据</param>
        public void CustomerDisplay(string _spPortName, int _spBaudRate, string _spStopBits, int _spDataBits, int _disType, string _disData)
        {
            // Returns silently on an empty port name or data, a baud rate of zero or less, or
            // stop-bits text that Enum.TryParse cannot map to StopBits, such as text other than a
            // member name like "One" or a number. Data bits are not checked here, and a bad value
            // throws inside the thread, where it is logged.
            if (string.IsNullOrEmpty(_spPortName)) return;

            if (string.IsNullOrEmpty(_disData)) return;

            if (_spBaudRate <= 0) return;

            StopBits stopBits;

            if (!Enum.TryParse(_spStopBits, out stopBits)) return;

            ThreadHelper.CreateThread(() =>
            {
                SerialPort sp = null;
                try
                {
                    mutex.WaitOne();
                    sp = new SerialPort()
                    {
                        PortName = _spPortName,
                        BaudRate = _spBaudRate,
                        StopBits = stopBits,
                        DataBits = _spDataBits
                    };
                    sp.Open();
                    sp.BaseStream.Flush();
                    // The display receives, in this order, the clear character, the type command
                    // built from _disType, and the data ended by a carriage return.
                    sp.Write("\f");     //清屏
                    var dataType = "\x1bs" + _disType;
                    sp.Write(dataType);
                    sp.Write("\x1bQA" + _disData + "\r");
                    sp.Close();
                }
                catch (Exception ex)
                {
                    AppLogger.Error(ex.Message,ex);
                }
                finally
                {
                    // Runs even when opening fails. Releasing the mutex here means a failed send
                    // does not block later ones.
                    sp?.Dispose(); mutex.ReleaseMutex();
                }
            },ThreadPriority.Normal);
        }
    }
}
