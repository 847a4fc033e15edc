/*
 * Checks for a newer program version. It fetches the version list with the token, then inserts or
 * updates an UpdateRecord row for the current user for every entry. Among entries that are not
 * ignored and are newer than Global.Version, the highest version is returned with a local download
 * path for each of its files. Any exception is logged and returned as a failure with a fixed
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Model;
using Selvania.Model.Map;

namespace MelveLor.ViewModel.More.Update
{
    /// <summary>
    /// 关于界面控制器
    /// </summary>
    internal static class AboutController
    {
        /// <summary>
        /// 向更新服务器（serverUrl）查询版本列表并存为本地更新记录 UpdateRecord；
        /// 返回比当前版本新、且未被忽略的最新版本及其要下载的文件，没有则 Data 为 null
        /// </summary>
        public static ResultInfo<Tuple<UpdateRecord, List<DownloadRecord>>> GetLatestVersion()
        {
            var result = new ResultInfo<Tuple<UpdateRecord, List<DownloadRecord>>>();
            try
            {
                var checkRes = new HttpHelper().HttpGet<CheckResult>("/Update/GetVersionList?key=" + Global.Setting.Token);
                if (!checkRes.IsSucc)
                {
                    result.Msg = checkRes.Msg;
                    return result;
                }
                // The request worked but the server reported failure; its error text is appended
                // to the message.
                if (!checkRes.Data.succeed)
                {
                    result.Msg = "检查更新失败" + checkRes.Data.ToErrorMsg();
                    return result;
                }
                var userId = Global.Setting.User.UserId;
                using (var db = new Database())
                {
                    var records = db.Set<UpdateRecord>().Where(q => q.UserId == userId).ToList();
                    // A values field that is not an array, or entries that are not objects, are
                    // skipped instead of failing.
                    foreach (var item in (checkRes.Data.values as JArray ?? new JArray()).OfType<JObject>())
                    {
                        var version = item.Value<string>("version");
                        var record = records.FirstOrDefault(q => q.Version == version) ?? new UpdateRecord { UserId = userId, Version = version, CreatedDate = DateTime.Now };
                        record.UpdateTime = item.Value<DateTime>("update_time");
                        record.Logs = (item["logs"] as JArray ?? new JArray()).ToObject<List<UpdateLogs>>();
                        record.LogsJson = JsonConvert.SerializeObject(record.Logs);
                        record.ModifyDate = DateTime.Now;
                        // OfflineId 0 marks a row not yet stored. Every version is saved before
                        // filtering, including old, ignored and unparsable ones.
                        if (record.OfflineId == 0)
                        {
                            record.OfflineId = db.Id("UpdateRecord");
                            db.Add(record);
                        }
                        else db.Update(record);

                        Version current;
                        // Example with Global.Version 1.2.0 and list 1.3.0, 1.2.5, 1.4.0: 1.3.0 is
                        // kept, 1.2.5 is skipped, 1.4.0 replaces it. Unparsable versions are saved
                        // but never offered.
                        if (record.IsIgnore || !Version.TryParse(version, out current) || current <= Global.Version
                            || (result.Data != null && current <= Version.Parse(result.Data.Item1.Version)))
                            continue;
                        var files = new List<DownloadRecord>();
                        foreach (var file in (item["files"] as JArray ?? new JArray()).OfType<JObject>())
                        {
                            // Path.GetFileName drops any folders in the name, so each file goes
                            // straight into Download/<version>, and that folder is created before
                            // any download.
                            var path = Path.Combine(Environment.CurrentDirectory, "Download", version, Path.GetFileName(file.Value<string>("name")));
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            files.Add(new DownloadRecord { Name = file.Value<string>("name"), Url = file.Value<string>("url"), Hash = file.Value<string>("md5"), FilePath = path });
                        }
                        result.Data = Tuple.Create(record, files);
                    }
                }
                // Success with Data null means no newer version was found.
                result.IsSucc = true;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "检查更新期间，应用程序发生异常！";
            }
            return result;
        }
    }
}
