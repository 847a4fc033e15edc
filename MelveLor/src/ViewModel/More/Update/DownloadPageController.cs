/*
 * Loads the current user's download records from the database and sorts them into three bound
 * collections by status. It also runs downloads one at a time through a single WebClient.
 * Download(record) claims the locker flag, stores the record in a shared field, starts the
 * asynchronous download and spins until OnDownloadFileCompleted clears the flag on the dispatcher,
 * so the progress and completion handlers act on the record held in that field. On completion the
 * file's MD5 is checked against the stored hash, the record is filed as finished or failed, and it
 * is saved on a worker thread. Bulk deletion removes saved rows from the database first and then
 * from the lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Input;
using MelveLor.View.More.Update;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Model.Map;

namespace MelveLor.ViewModel.More.Update
{
    internal sealed class DownloadPageController : ViewModelBase<object>
    {
        /// <summary>
        /// Holds records with status 0 or 1; new downloads are inserted at the front, and completed
        /// ones are removed from here.
        /// </summary>
        public ObservableCollection<DownloadRecord> RecordsOfDownloading { get; } = new ObservableCollection<DownloadRecord>();

        /// <summary>
        /// Holds records with status 2 or 4: loaded ones newest-modified first, with completed
        /// downloads appended.
        /// </summary>
        public ObservableCollection<DownloadRecord> RecordsOfFinish { get; } = new ObservableCollection<DownloadRecord>();

        /// <summary>
        /// Holds records with status 3, which the completion handler sets when a download or its
        /// hash check fails.
        /// </summary>
        public ObservableCollection<DownloadRecord> RecordsOfFail { get; } = new ObservableCollection<DownloadRecord>();

        private int selectedDownloadStatus;

        /// <summary>
        /// Is 0 when no download is running and 1 while one is; Download sets it through
        /// Interlocked and the completion handler clears it.
        /// </summary>
        private int locker = 0;

        /// <summary>
        /// The record currently downloading; both WebClient handlers read it, which is why
        /// downloads must not overlap.
        /// </summary>
        private DownloadRecord record;

        private WebClient web;

        /// <summary>
        /// Every loaded or downloaded record, used to skip duplicate OfflineIds on reload and to
        /// drive DeleteAll.
        /// </summary>
        private List<DownloadRecord> allRecords = new List<DownloadRecord>();

        public DownloadPageController()
        {
            // One WebClient serves every download, and its two handlers are attached once here.
            web = new WebClient();
            web.DownloadFileCompleted += OnDownloadFileCompleted;
            web.DownloadProgressChanged += OnDownloadProgressChanged;
        }

        public ICommand DeleteCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            DeleteCommand = new DelegateCommand(obj => DeleteExecute(obj));
        }

        /// <summary>
        /// A null or non-record parameter means delete everything; otherwise only the given record
        /// is handled.
        /// </summary>
        private void DeleteExecute(object obj)
        {
            var record = obj as DownloadRecord;
            if (record == null)
            {
                DeleteAll();
                return;
            }
            Delete(record);
        }

        /// <summary>
        /// Reads on a worker thread and fills the collections on the dispatcher, with a loading
        /// indicator shown in between.
        /// </summary>
        public void BeginLoadDownloadRecord()
        {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                var result = new ResultInfo<List<DownloadRecord>>();
                try
                {
                    using (var db = new Database())
                    {
                        var list = db.Set<DownloadRecord>().Where(q => q.UserId == Global.Setting.User.UserId).OrderByDescending(q => q.ModifyDate).ToList();
                        foreach (var item in list)
                        {
                            // A finished record whose file no longer exists is moved to status 4
                            // and saved, so it still lists with the finished ones.
                            if (item.Status == 2 && !File.Exists(item.FilePath))
                            {
                                item.Status = 4;
                                item.ModifyDate = DateTime.Now;
                                db.Update(item);
                            }
                        }
                        result.Data = list;
                        result.IsSucc = true;
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.Error(ex.Message, ex, true);
                    result.Msg = "读取下载记录期间，应用程序发生异常！";
                }
                finally
                {
                    // Runs in finally so the indicator closes even after an exception; on failure,
                    // the message is shown only if the user did not cancel.
                    DispatcherHelper.Invoke(a =>
                    {
                        loading.Close();
                        if (!a.IsSucc)
                        {
                            if (!loading.IsCanceled)
                                PromptHelper.Show(a.Msg);
                            return;
                        }
                        foreach (var record in a.Data)
                        {
                            // Records already present with the same OfflineId are skipped, so a
                            // reload adds only new rows; records with any other status are tracked
                            // but not shown.
                            if (allRecords.Any(q => q.OfflineId == record.OfflineId))
                                continue;
                            allRecords.Add(record);
                            switch (record.Status)
                            {
                                case 0:
                                case 1:
                                    RecordsOfDownloading.Add(record);
                                    break;
                                case 2:
                                case 4:
                                    RecordsOfFinish.Add(record);
                                    break;
                                case 3:
                                    RecordsOfFail.Add(record);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }, result);
                }
            });
        }

        public void Download(List<DownloadRecord> records)
        {
            // Inserting from the last item to the first at index 0 keeps the given order on top:
            // for A,B,C, the inserts are C, then B, then A, giving A,B,C.
            DispatcherHelper.BeginInvoke(list =>
            {
                for (var k = list.Count - 1; k >= 0; k--)
                    RecordsOfDownloading.Insert(0, list[k]);
            }, records);
            // Each call waits for the previous download to finish, so the records download one
            // after another.
            foreach (var record in records)
                Download(record);
        }

        /// <summary>
        /// 下载文件相关
        /// </summary>
        /// <param name="record"></param>
        public void Download(DownloadRecord record)
        {
            // Spins until it can change locker from 0 to 1, waiting out any running download.
            while (Interlocked.Exchange(ref locker, 1) != 0)
                Thread.Yield();
            // Set only after the lock is held, because the event handlers read this field.
            this.record = record;
            DispatcherHelper.BeginInvoke(a => a.Status = 1, record);
            // The Url must be absolute, or the Uri constructor throws.
            web.DownloadFileAsync(new Uri(record.Url, UriKind.Absolute), record.FilePath);
            // Returns only after the completion handler resets locker to 0.
            while (Interlocked.CompareExchange(ref locker, 0, 0) != 0)
                Thread.Yield();
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            var delegateInfo = new DelegateInfo();
            delegateInfo.Name = "更新下载进度";
            delegateInfo.Args = new object[] { e };
            delegateInfo.Task = new Action<DownloadProgressChangedEventArgs>(arg =>
            {
                // A total of 0 or less means the length is unknown, so no progress is recorded.
                if (arg.TotalBytesToReceive <= 0L)
                    return;
                // Example: 250 of 1000 bytes gives a Schedule of 0.25.
                double ratio = arg.BytesReceived / (double)arg.TotalBytesToReceive;
                record.Size = arg.TotalBytesToReceive;
                record.Schedule = ratio;
            });
            DispatcherHelper.RunInBackground(delegateInfo, true);
        }

        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DispatcherHelper.BeginInvoke(arg =>
            {
                RecordsOfDownloading.Remove(record);
                var error = arg.Error;
                // The file is checked only when no error occurred and a hash is stored. A
                // mismatch, compared case-insensitively against the trimmed stored hash, is
                // treated like a download error.
                if (error == null && !String.IsNullOrEmpty(record.Hash))
                {
                    var actualHash = FileHelper.GetFileMD5(new FileInfo(record.FilePath));
                    if (!String.Equals(actualHash, record.Hash.Trim(), StringComparison.OrdinalIgnoreCase))
                        error = new InvalidDataException("下载文件校验失败：" + record.FilePath);
                }
                if (error != null)
                {
                    AppLogger.Error(error.Message, error, true);
                    record.Status = 3;
                    RecordsOfFail.Add(record);
                }
                else
                {
                    // If no hash was stored, the MD5 of the downloaded file is recorded instead.
                    if (String.IsNullOrEmpty(record.Hash))
                    {
                        record.Hash = FileHelper.GetFileMD5(new FileInfo(record.FilePath));
                    }
                    record.Status = 2;
                    RecordsOfFinish.Add(record);
                }
                // Starts the save on its own thread and then releases locker, letting a waiting
                // Download call start the next file.
                UpdateRecord(record);
                Interlocked.Exchange(ref locker, 0);
            }, e);
        }

        /// <summary>
        /// Inserts a record that has no OfflineId yet, giving it the user, both timestamps and a
        /// new id from db.Id. Otherwise it refreshes ModifyDate and updates the row. Errors are
        /// only logged.
        /// </summary>
        private void UpdateRecord(DownloadRecord record)
        {
            ThreadHelper.CreateThread(state =>
            {
                try
                {
                    using (var db = new Database())
                    {
                        if (state.OfflineId == 0)
                        {
                            state.UserId = Global.Setting.User.UserId;
                            state.CreatedDate = state.ModifyDate = DateTime.Now;
                            state.OfflineId = db.Id("DownloadRecord");
                            db.Add(state);
                        }
                        else
                        {
                            state.ModifyDate = DateTime.Now;
                            db.Update(record);
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.Error(ex.Message, ex, true);
                }
            }, record);
        }

        private void DeleteAll()
        {
            // Only saved records (OfflineId not 0) count; with none, including an empty list, the
            // user only gets a prompt.
            if (allRecords.All(q => q.OfflineId == 0))
            {
                PromptHelper.Show("还没有下载记录，不需要删除哦。");
                return;
            }
            var loading = Global.Ioc<ILoading>();
            loading.Text = "删除中...";
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                // A single statement removes every row belonging to the current user.
                var result = SQLiteHelper.ExecuteNonQuery("DELETE FROM DownloadRecord WHERE UserId = @UserId;", CommandType.Text, new SQLiteParameter("@UserId", Global.Setting.User.UserId));
                DispatcherHelper.Invoke(a =>
                {
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        if (!loading.IsCanceled)
                            PromptHelper.Show(result.Msg);
                        return;
                    }
                    // Walks backwards so RemoveAt does not shift entries yet to be visited;
                    // unsaved records stay in the list and on screen.
                    for (var i = allRecords.Count - 1; i >= 0; i--)
                    {
                        var r = allRecords[i];
                        if (r.OfflineId == 0)
                            continue;
                        allRecords.RemoveAt(i);
                        switch (r.Status)
                        {
                            case 0:
                            case 1:
                                RecordsOfDownloading.Remove(r);
                                break;
                            case 2:
                            case 4:
                                RecordsOfFinish.Remove(r);
                                break;
                            case 3:
                                RecordsOfFail.Remove(r);
                                break;
                            default:
                                break;
                        }
                    }
                }, result);
            });
        }

        private void Delete(DownloadRecord record)
        {
        }

        public int SelectedDownloadStatus
        {
            get { return this.selectedDownloadStatus; }
            set { this.Set(ref this.selectedDownloadStatus, value); }
        }
    }
}
