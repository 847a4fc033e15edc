/*
 * Switches the content area of the update section and starts the version check and the restore
 * window. DisplayExecute shows the shared DownloadPage instance for one key; for any other key it
 * gets a page from ctrls.GetOrAdd, with GetDisplay as the factory. DetectVersion asks for the
 * latest version on a worker thread. If one is returned, it opens an About window whose callback
 * shows the download page and passes the returned data to DownloadPage.Instance.Download. Reduce
 * opens the restore window only when the Backup folder has files and contains update.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using MelveLor.View.More.Update;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.ViewModel.More.Update
{
    internal sealed class UpdateMainController : ViewModelBase<Object>
    {
        /// <summary>
        /// Pages keyed by their display name, filled through GetDisplay.
        /// </summary>
        private Dictionary<String, FrameworkElement> ctrls = new Dictionary<String, FrameworkElement>();

        public ICommand DisplayCommand { get; private set; }

        public ICommand VersionCommand { get; private set; }

        public ICommand DetectCommand { get; private set; }

        public ICommand ReduceCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            DisplayCommand = new DelegateCommand(obj => DisplayExecute(obj));
            VersionCommand = new DelegateCommand(obj => VersionExecute());
            DetectCommand = new DelegateCommand(obj => DetectExecute());
            ReduceCommand = new DelegateCommand(obj => ReduceExecute());
        }

        private void DisplayExecute(object obj)
        {
            var param = obj as String;
            switch (param)
            {
                case "下载中心":
                    // The shared page is detached from its current parent before being shown
                    // again, because a WPF element can have only one logical parent; DisplayName
                    // is left unchanged in this case.
                    if (DownloadPage.Instance.Parent != null)
                        DownloadPage.Instance.Remove();
                    Display = DownloadPage.Instance;
                    break;
                default:
                    // GetDisplay builds a page only for the update-record key and returns null for
                    // any other key, leaving the display empty.
                    Display = ctrls.GetOrAdd(param, GetDisplay);
                    DisplayName = param;
                    break;
            }
        }

        private void VersionExecute()
        {
            var about = new About(0);
            // The callback lets the About window switch this view to the download page.
            about.DownloadCallback = () =>
            {
                DisplayExecute("下载中心");
            };
            about.Show();
        }

        private void DetectExecute()
        {
            DetectVersion();
        }

        private void ReduceExecute()
        {
            Reduce();
        }

        private FrameworkElement GetDisplay(string key)
        {
            switch (key)
            {
                case "更新记录":
                    return new UpdateRecordPage();
                default:
                    return null;
            }
        }

        #region function

        private void DetectVersion()
        {
            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在检查更新...";
            loading.Show();

            ThreadHelper.CreateThread(() =>
            {
                var result = AboutController.GetLatestVersion();
                DispatcherHelper.Invoke(a =>
                {
                    // A cancelled check returns at once, without closing the indicator or
                    // prompting.
                    if (loading.IsCanceled)
                        return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        if (!loading.IsCanceled)
                            PromptHelper.Show(result.Msg);
                        return;
                    }
                    // A successful result with null Data means there is no newer version. Item1
                    // goes to the About window, and Item2 is passed to
                    // DownloadPage.Instance.Download when the user chooses to download.
                    if (result.Data != null)
                    {
                        new About(1, result.Data.Item1)
                        {
                            DownloadCallback = () =>
                            {
                                DisplayExecute("下载中心");
                                DownloadPage.Instance.Download(result.Data.Item2);
                            }
                        }.Show();
                    }
                    else
                    {
                        PromptHelper.Show("已是最新版本");
                    }
                }, result);
            });
        }

        private void Reduce()
        {
            // Creating the folder first keeps the DirectoryInfo check valid on a first run;
            // CreateDirectory does nothing if the folder exists.
            Directory.CreateDirectory("Backup");
            DirectoryInfo d = new DirectoryInfo("Backup");
            string path = @"Backup\update.xml";
            // Both conditions are required: the Backup folder must hold files and must contain
            // update.xml.
            if (!d.HasFile() || !File.Exists(path))
            {
                PromptHelper.Show("还没有还原数据，不需要还原哦。");
                return;
            }
            var frm = new About(3);
            frm.Show();
        }

        #endregion

        #region properties

        public FrameworkElement Display
        {
            get { return display; }
            set { this.Set(ref this.display, value); }
        }

        private FrameworkElement display;

        public String DisplayName
        {
            get { return displayName; }
            set { this.Set(ref this.displayName, value); }
        }

        private String displayName;

        #endregion
    }
}
