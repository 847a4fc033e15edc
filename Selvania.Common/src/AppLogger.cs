/*
 * Writes timestamped entries to daily info and error log files under the working directory's log
 * folder, and also saves each error in the local database and posts it to a remote log service.
 * The static constructor opens both writers once, and every later Info or Error call shares them.
 * Error writes to its file first. Unless upload is false or the app is offline, it then queues a
 * background item that runs SaveLog and, only if that succeeds, the single-record UpdateLog. The
 * parameterless UpdateLog re-sends every stored record not yet marked uploaded. Failures inside
 * these paths call Error with upload false, so logging a failure never starts another upload.
 */
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Selvania.Common
{
    public static class AppLogger
    {
        /// <summary>
        /// Shared writer for info entries, opened in append mode by the static constructor and left
        /// open for the rest of the process.
        /// </summary>
        private static StreamWriter sw_info;

        private static StreamWriter sw_error;

        /// <summary>
        /// Each file name is fixed from the date when the class is first used, so a process that
        /// keeps running past midnight goes on appending to the earlier day's file.
        /// </summary>
        static AppLogger()
        {
            string dirPath = Path.Combine(Directory.GetCurrentDirectory(), "log", "error");
            Directory.CreateDirectory(dirPath);
            var fileName = Path.Combine(dirPath, $"{DateTime.Now.ToString("yyyy-MM-dd")}.log");
            if (!File.Exists(fileName))
            {
                File.Create(fileName).Close();
            }
            sw_error = new StreamWriter(fileName, true, Encoding.Default);

            dirPath = Path.Combine(Directory.GetCurrentDirectory(), "log", "info");
            Directory.CreateDirectory(dirPath);
            fileName = Path.Combine(dirPath, $"{DateTime.Now.ToString("yyyy-MM-dd")}.log");
            if (!File.Exists(fileName))
            {
                File.Create(fileName).Close();
            }
            sw_info = new StreamWriter(fileName, true, Encoding.Default);
        }

        /// <summary>
        /// An entry is the timestamp line, then the message and the exception text each on its own
        /// line, then a blank line. Nothing is written when both are empty, and any exception is
        /// swallowed so logging never throws to the caller.
        /// </summary>
        public static void Info(string msg, Exception ex = null)
        {
            try
            {
                List<string> msgs = new List<string>();
                if (!string.IsNullOrEmpty(msg)) msgs.Add(msg);
                if (ex != null) msgs.Add(ex.ToString());

                if (msgs.Count == 0) return;

                string str = string.Join(Environment.NewLine, msgs);
                // Placeholder {0} is the newline, {1} the timestamp to ten-thousandths of a
                // second, and {2} the body. Flushing after each write puts the entry on disk even
                // though the writer is never closed.
                sw_info.Write("{1}{0}{2}{0}{0}", Environment.NewLine, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"), str);
                sw_info.Flush();
            }
            catch { }
        }
        public static void Error(string msg, Exception ex = null, bool upload = true)
        {
            try
            {
                List<string> msgs = new List<string>();
                if (!string.IsNullOrEmpty(msg)) msgs.Add(msg);
                // When ex is null, exLog stays empty, so the uploaded Msg and HashCode both come
                // from the empty string.
                string exLog = ex?.ToString() ?? string.Empty;
                if (ex != null) msgs.Add(exLog);

                if (msgs.Count == 0) return;

                // The leading newline puts a blank line between the timestamp and the message,
                // which Info entries do not have.
                string str = Environment.NewLine + string.Join(Environment.NewLine, msgs);
                DateTime now = DateTime.Now;
                sw_error.Write("{1}{0}{2}{0}{0}", Environment.NewLine, now.ToString("yyyy-MM-dd HH:mm:ss.ffff"), str);
                sw_error.Flush();

                // Passing upload false is how the failure handlers below log an error without
                // queuing another save and upload.
                if (!upload || Global.IsOffline) return;

                // HashCode is the hash of the exception text. SaveLog treats a stored record with
                // the same hash as a duplicate, so one exception text is saved and uploaded only
                // once.
                ErrorLog log = new ErrorLog()
                {
                    UserId = Global.Setting.User.UserId,
                    CreatedDate = now,
                    ModifyDate = now,
                    Title = msg,
                    Msg = exLog,
                    HashCode = exLog.GetHashCode(),
                    Type = 1,
                    Version = Global.Version.ToString(),
                };

                // The save and the upload run off the calling thread. A record that SaveLog
                // rejects, for example as a duplicate, is never posted.
                ThreadHelper.QueueUserWorkItem((state) =>
                {
                    var lg = SaveLog(state);
                    if (lg.IsSucc)
                    {
                        UpdateLog(state);
                    }
                }, log);
            }
            catch { }
        }
        /// <summary>
        /// Returns IsSucc false with a message when a record with the same HashCode exists, when
        /// Add affects no rows, or when an exception is thrown.
        /// </summary>
        public static ResultInfo<bool> SaveLog(ErrorLog log)
        {
            ResultInfo<bool> resultInfo = new ResultInfo<bool>();
            try
            {
                using (Database database = new Database())
                {
                    List<ErrorLog> logs = database.Set<ErrorLog>().Where(q=>q.HashCode == log.HashCode).ToList();
                    if (logs.Count > 0)
                    {
                        resultInfo.Msg = "已存在内容相同的日记";
                        return resultInfo;
                    }
                    // Database.Id gives the id the insert is about to take, so it is read before
                    // the insert; UpdateLog marks the row uploaded by it.
                    log.OfflineId = database.Id("ErrorLog");
                    if (database.Add(log) > 0)
                    {
                        resultInfo.IsSucc = true;
                    }
                    else resultInfo.Msg = "保存失败";
                    return resultInfo;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, false);
                resultInfo.Msg = "保存到数据库期间，应用程序发生异常";
                return resultInfo;
            }
        }
        /// <summary>
        /// Uploads stored records whose IsUpload is false one at a time and stops at the first
        /// failure. Data then holds the OfflineIds uploaded before that point, while IsSucc stays
        /// false.
        /// </summary>
        public static ResultInfo<List<long>> UpdateLog()
        {
            ResultInfo<List<long>> resultInfo = new ResultInfo<List<long>>();
            try
            {
                List<ErrorLog> logs = null;
                using (Database database = new Database())
                {
                    // The records are read and this database is disposed before any upload,
                    // because each single-record UpdateLog opens its own database to save the
                    // flag.
                    logs = database.Set<ErrorLog>().Where(q => !q.IsUpload).ToList();
                }
                resultInfo.Data = new List<long>();
                foreach (var log in logs)
                {
                    var l = UpdateLog(log);
                    if (!l.IsSucc)
                    {
                        resultInfo.Msg = l.Msg;
                        return resultInfo;
                    }
                    resultInfo.Data.Add(log.OfflineId);
                }
                resultInfo.IsSucc = true;
                return resultInfo;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, false);
                resultInfo.Msg = "上传错误日记期间，应用程序发生异常";
                return resultInfo;
            }
        }
        /// <summary>
        /// Posts the uid and the record as JSON, leaving out default-valued properties. It then
        /// sets IsUpload and Status 1 and updates the row. IsSucc is true only when the service
        /// returned success with true data and the update changed a row.
        /// </summary>
        public static ResultInfo<bool> UpdateLog(ErrorLog log)
        {
            ResultInfo<bool> resultInfo = new ResultInfo<bool>();
            try
            {
                var url = Global.LogUrl + "/api/values/WpfLog";
                JObject jobject = new JObject { { "uid", log.UserId }, { "msg", JsonConvert.SerializeObject(log, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore }) } };
                var str = new HttpHelper().HttpPost<bool>(url, JsonConvert.SerializeObject(jobject));
                // A failed request or a false reply leaves the record unmarked, so the
                // parameterless UpdateLog picks it up again later.
                if (!str.IsSucc || !str.Data)
                {
                    resultInfo.Msg = str.Msg ?? "上传失败";
                    return resultInfo;
                }
                log.IsUpload = true;
                log.Status = 1;
                using (Database database = new Database())
                {
                    resultInfo.IsSucc = database.Update(log) > 0;
                }
                return resultInfo;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, false);
                resultInfo.Msg = "上传错误日记期间，应用程序发生异常";
                return resultInfo;
            }
        }
    }
}
