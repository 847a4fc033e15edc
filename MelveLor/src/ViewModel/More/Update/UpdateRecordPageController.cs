/*
 * Loads the current user's update history on a worker thread and publishes it through Records on
 * the dispatcher. Only records that are not ignored, have log JSON and have a version no newer
 * than the running application are kept. They are ordered newest version first, with their logs
 * deserialized from LogsJson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveLor.View;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;

namespace MelveLor.ViewModel.More.Update
{
    internal sealed class UpdateRecordPageController : ViewModelBase<object>
    {
        public List<UpdateRecord> Records
        {
            get { return records; }
            set { this.Set(ref records, value); }
        }
        private List<UpdateRecord> records;
        /// <summary>
        /// Shows a loading indicator while it runs; failures are logged and shown unless the user
        /// cancelled.
        /// </summary>
        public void BeginLoadRecord()
        {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                var result = new ResultInfo<List<UpdateRecord>>();
                try
                {
                    using (var db = new Database())
                    {
                        // Version.Parse below throws on a malformed version string, which ends in
                        // the catch block with no records published.
                        var list = db.Set<UpdateRecord>().Where(q => q.IsIgnore == false && !String.IsNullOrEmpty(q.LogsJson) && q.UserId == Global.Setting.User.UserId).ToList();
                        var data = new List<UpdateRecord>();
                        // Example: with the application at 2.1, records for 2.1 and 2.0 are kept
                        // in that order, and one for 2.2 is dropped.
                        foreach (var item in list.Where(q => Version.Parse(q.Version) <= Global.Version).OrderByDescending(q => Version.Parse(q.Version)))
                        {
                            item.Logs = JsonConvert.DeserializeObject<List<UpdateLogs>>(item.LogsJson);
                            data.Add(item);
                        }
                        result.Data = data;
                        result.IsSucc = true;
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.Error(ex.Message, ex, true);
                    result.Msg = "加载更新记录期间，应用程序发生异常！";
                }
                finally
                {
                    // Runs in finally so the indicator closes after an exception too; Records is
                    // replaced as a whole, so one change notification refreshes the view.
                    DispatcherHelper.Invoke(a =>
                    {
                        loading.Close();
                        if (!a.IsSucc)
                        {
                            if (!loading.IsCanceled)
                                PromptHelper.Show(result.Msg);
                            return;
                        }
                        Records = a.Data;
                    }, result);
                }
            });
        }
    }
}
