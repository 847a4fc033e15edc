/*
 * Sends raw bytes to a network receipt printer over TCP and tracks which print records are being
 * printed. Print resumes a record from its Success count and calls Send once for each remaining
 * copy. It writes the outcome back to the database only for saved records. RecordsInPrint hands
 * out a snapshot, so a caller can wait until a record's id is gone before deleting it.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Model.Map;

namespace MelveLor.Utils
{
    /// <summary>
    /// 网络打印机：通过TCP把打印内容发送到小票打印机，并记录正在打印的记录
    /// </summary>
    public sealed class NetPrinter : INetPrinter
    {
        /// <summary>
        /// Guarded by locking on itself. There is one entry per running Print call, so unsaved
        /// records, all with OfflineId 0, can appear several times.
        /// </summary>
        private readonly List<long> recordsInPrint = new List<long>();

        /// <summary>
        /// 正在打印的记录(OfflineId)；打印记录页删除记录前等它清空
        /// </summary>
        public List<long> RecordsInPrint
        {
            // Returns a copy made under the lock, so callers can enumerate it while printing
            // threads add and remove ids.
            get { lock (recordsInPrint) return new List<long>(recordsInPrint); }
        }

        /// <summary>
        /// 连接与发送的超时(毫秒)
        /// </summary>
        public int Timeout { get; set; } = 3000;

        /// <summary>
        /// 把内容发送到打印机一次，成功返回true
        /// </summary>
        public bool Send(string ip, int port, byte[] data)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    var connect = client.BeginConnect(ip, port, null, null);
                    // The wait bounds the connect time. On timeout the method returns false
                    // without throwing, and the using block disposes the client.
                    if (!connect.AsyncWaitHandle.WaitOne(Timeout)) return false;
                    client.EndConnect(connect);
                    // A write that exceeds SendTimeout throws; the catch below logs it and returns
                    // false.
                    client.SendTimeout = Timeout;
                    using (var stream = client.GetStream())
                    {
                        stream.Write(data, 0, data.Length);
                        stream.Flush();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 按记录打印：从已成功的份数(Success)打到Copies份，失败的份数记入Error；
        /// 记录已保存(OfflineId大于0)时把结果写回数据库
        /// </summary>
        public bool Print(PrintRecord record, byte[] data)
        {
            int port;
            // A missing or unparsable port falls back to 9100.
            if (!int.TryParse(record.PrinterPort, out port)) port = 9100;
            lock (recordsInPrint) recordsInPrint.Add(record.OfflineId);
            try
            {
                record.Error = 0;
                // A Copies value of 0 or below still prints one copy.
                var copies = Math.Max(record.Copies, 1);
                while (record.Success < copies)
                {
                    if (!Send(record.PrinterIp, port, data))
                    {
                        // Example: Copies 3, the first send succeeds (Success 1), the second
                        // fails, so Error is 3 − 1 = 2. A later Print of the same record resumes
                        // at copy 2.
                        record.Error = copies - record.Success;
                        break;
                    }
                    record.Success++;
                }
                if (record.OfflineId > 0)
                {
                    // 打印记录页正在删除记录时先等待
                    while (Global.LockerOfPrintRecoard > 0) Thread.Sleep(50);
                    using (var db = new Database())
                    {
                        db.Update(record);
                    }
                }
                // True only when every copy was sent.
                return record.Error == 0;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                return false;
            }
            finally
            {
                // Runs even after an exception. Remove drops a single occurrence, matching the
                // single Add above.
                lock (recordsInPrint) recordsInPrint.Remove(record.OfflineId);
            }
        }
    }
}
