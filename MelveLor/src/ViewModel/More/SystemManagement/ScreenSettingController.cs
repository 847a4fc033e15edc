/*
 * Backs the second-screen settings: an on/off switch kept in user configuration, and an image list
 * whose paths are stored comma-separated in one user-configuration value. On load the stored paths
 * are fetched as images in the background. Add appends locally picked files to the displayed list
 * and remembers their paths, and Reset empties both. Save uploads the remembered files and writes
 * the returned paths either after the stored ones or, after a Reset, instead of them. The fields
 * files, hasImages and isClear carry this state between commands, so Save decides what to write
 * from what was added or reset since the last load or save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selvania.DAL;
using Selvania.Common;
using Selvania.Frame.Mvvm;
using Selvania.Common.Command;
using Selvania.Interfaces;
using Selvania.Model;
using System.Windows.Input;
using System.Windows.Media;
using Selvania.Model.Setting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Configuration;
using Selvania.WPF.Controls;


namespace MelveLor.ViewModel.More.SystemManagement
{
    /// <summary>
    /// 第二屏幕设置 的ViewModel
    /// </summary>
    internal sealed class ScreenSettingController : ViewModelBase<object>
    {
        #region 变量
        /// <summary>
        /// Images currently shown; after load it holds the stored images and Add appends to it, but
        /// only the paths in files are uploaded by Save.
        /// </summary>
        private List<ImageSource> imagesOfSecondScreen = new List<ImageSource>();
        /// <summary>
        /// Local paths picked since the last successful save or reset; AddOfScreen uses it to skip
        /// repeated picks, and SaveOfScreen uses it as the upload list.
        /// </summary>
        private List<string> files = new List<string>();
        #endregion

        #region 属性
        public ICommand SwitchCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand AddCommand { get; private set; }
        public ICommand ResetCommand { get; private set; }

        private bool switchOfSecondScreen;
        public bool SwitchOfSecondScreen
        {
            get { return switchOfSecondScreen; }
            set { this.Set(ref switchOfSecondScreen, value, q => q.SwitchOfSecondScreen); }
        }

        public List<ImageSource> ImagesOfSecondScreen
        {
            get { return imagesOfSecondScreen; }
            set { this.Set(ref imagesOfSecondScreen, value, q => q.ImagesOfSecondScreen); }
        }

        /// <summary>
        /// hasImages is true when stored images loaded or the display was non-empty after the last
        /// successful save; isClear is true from a Reset until a successful save. SaveOfScreen
        /// combines both to allow saving with no new files only when stored images are being
        /// cleared.
        /// </summary>
        private bool hasImages;
        private bool isClear;
        #endregion

        #region 方法
        /// <summary>
        /// 初始化命令
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
            this.SwitchCommand = new DelegateCommand(obj => this.SwitchExecute());
            this.SaveCommand = new DelegateCommand(obj => this.SaveExecute());
            this.AddCommand = new DelegateCommand(obj => this.AddExecute());
            this.ResetCommand = new DelegateCommand(obj => this.ResetExecute());
        }

        /// <summary>
        /// 加载命令
        /// </summary>
        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);

            // Read with default false; SwitchOfScreenChanging writes the same section and key
            // pair.
            this.SwitchOfSecondScreen = Global.Ioc<IUserManager>().GetUserConfigIsEnable("Set_Hardware_SecondScreen", "Set_Hardware_SecondScreen_URL", false);

            // Loading runs in the background, so ImagesOfSecondScreen and hasImages are set later,
            // after this method has returned.
            this.LoadImagesOfSecondScreen();
        }

        private void SwitchExecute()
        {
            this.SwitchOfScreenChanging();
        }

        private void SaveExecute()
        {
            this.SaveOfScreen();
        }

        private void AddExecute()
        {
            this.AddOfScreen();
        }

        private void ResetExecute()
        {
            this.ResetOfScreen();
        }

        private void LoadImagesOfSecondScreen()
        {
            string imgUrls = Global.Ioc<IUserManager>().GetUserConfigValue("WpfShufflingFigure", "WpfShufflingFigure", "");

            // With nothing stored, the list is emptied directly and hasImages keeps its current
            // value.
            if (string.IsNullOrWhiteSpace(imgUrls))
            {
                this.ImagesOfSecondScreen = new List<ImageSource>();
            }
            else
            {
                ThreadHelper.QueueUserWorkItem(() =>
                    {
                        List<ImageSource> images = new List<ImageSource>();

                        try
                        {
                            #region 加载图片

                            // The stored value is comma-separated paths relative to
                            // Global.ImagesUrl; empty entries are dropped, so "a.jpg,,b.jpg" gives
                            // two loads.
                            string[] urls = imgUrls.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string url in urls)
                            {
                                ResultInfo<string> result = ImageHelper.LoadImage(Global.ImagesUrl + url, null);

                                if (!result.IsSucc)
                                {
                                    // An image that fails to load is skipped, so the displayed
                                    // list can be shorter than the stored path list.
                                    continue;
                                }

                                images.Add((ImageSource)ImageHelper.LoadImageFromCache(result.Data));
                            }

                            #endregion
                        }
                        finally
                        {
                            // Queued from finally so the display gets whatever loaded, even if the
                            // loop throws part way; the list is passed as an argument and copied
                            // with ToList on the UI thread.
                            DispatcherHelper.BeginInvoke(imgs =>
                                {
                                    this.ImagesOfSecondScreen = imgs.ToList();
                                    hasImages = imgs.Count > 0;
                                }, images);
                        }
                    });
            }
        }

        /// <summary>
        /// 第二屏幕开关变更
        /// </summary>
        private void SwitchOfScreenChanging()
        {
            // Same toggle pattern as the other switches: the property flips only after the
            // user-configuration update succeeds and the overlay was not cancelled.
            bool newSwitch = !this.SwitchOfSecondScreen;
            ILoading loading = Global.Ioc<ILoading>();

            loading.Show();

            ThreadHelper.CreateThread(() =>
                {
                    ResultInfo<bool> result = LoginService.UpdateUserConfigIsEnable(Global.Setting.Token, "Set_Hardware_SecondScreen", "Set_Hardware_SecondScreen_URL", newSwitch);

                    DispatcherHelper.Invoke(() =>
                        {
                            if (loading.IsCanceled)
                                return;

                            loading.Close();

                            if (!result.IsSucc)
                            {
                                PromptHelper.Show(result.Msg, 1000);
                            }
                            else
                            {
                                PromptHelper.Show("", 1000);

                                this.SwitchOfSecondScreen = newSwitch;
                            }
                        });
                });
        }

        /// <summary>
        /// 选择图片
        /// </summary>
        private void AddOfScreen()
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog()
            {
                Multiselect = true,
                Title = "请选择图片",
                Filter = "图片|*.jpg;*.png;*.jpeg;*.bmp"
            };

            // Nothing happens unless the user confirms the dialog.
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            ILoading loading = Global.Ioc<ILoading>();

            loading.Show();

            ThreadHelper.QueueUserWorkItem(() =>
                {
                    ResultInfo<List<ImageSource>> result = new ResultInfo<List<ImageSource>>();

                    try
                    {
                        List<ImageSource> images = new List<ImageSource>();

                        // Paths are matched as exact strings against files, so only a path already
                        // picked since the last save or reset is skipped; files is updated here on
                        // the worker thread, before the cancel check.
                        foreach (string filePath in dialog.FileNames)
                        {
                            if (files.Contains(filePath))
                            {
                                continue;
                            }

                            images.Add((ImageSource)ImageHelper.LoadImageFromCache(filePath));
                            files.Add(filePath);
                        }

                        // Returning inside try still runs finally, so the duplicate message goes
                        // through the same UI-thread path as other outcomes.
                        if (images.Count == 0)
                        {
                            result.Msg = "已重复添加";
                            return;
                        }
                        
                        result.Data = images;
                        result.IsSucc = true;
                    }
                    catch (Exception e)
                    {
                        AppLogger.Error(e.Message, e, true);
                        result.Msg = "加载图片出错，请确认图片是否正确！";
                    }
                    finally
                    {
                        DispatcherHelper.Invoke(() =>
                            {
                                if (loading.IsCanceled)
                                    return;

                                loading.Close();

                                if (!result.IsSucc)
                                {
                                    PromptHelper.Show(result.Msg, 1000);
                                }
                                else
                                {
                                    // The current images are inserted ahead of the new ones, so
                                    // new picks appear at the end: showing [A, B] and adding C, D
                                    // gives [A, B, C, D].
                                    result.Data.InsertRange(0, ImagesOfSecondScreen);

                                    ImagesOfSecondScreen = result.Data;
                                }
                            });
                    }
                });
        }

        /// <summary>
        /// 重置图片
        /// </summary>
        private void ResetOfScreen()
        {
            // Only local state changes; nothing is written until Save, which then sees isClear and
            // replaces the stored value.
            this.ImagesOfSecondScreen = new List<ImageSource>();
            files = new List<string>();
            isClear = true;
        }

        private void SaveOfScreen()
        {
            // With no new files, Save proceeds only when hasImages and isClear are both true.
            // Example: two stored images are loaded, Reset is pressed, and Save writes an empty
            // value, whereas Save without Reset just prompts and returns.
            if (files.Count == 0)
            {
                if (!hasImages || !isClear)
                {
                    PromptHelper.Show("", 1000);
                    return;
                }
            }

            ILoading loading = Global.Ioc<ILoading>();

            loading.Show();

            ThreadHelper.CreateThread(() =>
            {
                ResultInfo<bool> result = new ResultInfo<bool>();

                try
                {
                    #region 查询用户功能配置已配置项

                    // The record's Value holds the comma-separated stored paths; it is changed
                    // here and sent back whole.
                    UserModuleConfigOnline userConfig = Global.Ioc<IUserManager>().GetOrCreateUserConfigDetail("WpfShufflingFigure", "WpfShufflingFigure");
                    
                    if (userConfig == null)
                    {
                        result.Msg = "读取用户功能配置失败";
                        return;
                    }

                    #endregion
                    // Reaching here with no files is the clearing case allowed by the guard above,
                    // so an empty value is saved without any upload.
                    if (files.Count == 0)
                    {
                        userConfig.Value = string.Empty;
                        result = LoginService.SaveUserConfigs(Global.Setting.Token, new List<UserModuleConfigOnline>() { userConfig });
                        return;
                    }

                    // After a Reset the stored paths are dropped, so the uploaded paths replace
                    // them instead of being appended.
                    if (isClear) userConfig.Value = string.Empty;
                    #region 上传并获取新的图片路径
                    
                    List<string> filePaths = new List<string>();

                    foreach (string serverFile in files)
                    {
                        #region 上传图片
                    
                        JObject array = new JObject();
                        // Path.GetExtension includes the dot, which Remove strips: "photo.png"
                        // gives "png", and the upload name is a new GUID plus that extension.
                        string extentsion = Path.GetExtension(serverFile).Remove(0, 1);
                        array.Add("FileName", string.Join(".", Guid.NewGuid().ToString(), extentsion));
                        array.Add("UploadFileType", extentsion);
                        array.Add("UserId", Global.Setting.User.UserId);
                        // Json.NET writes a byte array as a base64 string in the request body.
                        array.Add("ImagesBytes", File.ReadAllBytes(serverFile));

                        HttpHelper http = new HttpHelper() { BaseUrl = Global.ImagesUrl };
                        ResultInfo<string> upImgResult = http.HttpPost<string>(
                               "api/UploadImg/UpLoadKindeditorImgStream",
                               JsonConvert.SerializeObject(array),
                               null
                           );

                        // The first failed upload ends the save without writing the configuration;
                        // files and isClear stay unchanged because the success branch below does
                        // not run.
                        if (!upImgResult.IsSucc)
                        {
                            result.Msg = string.Format("{0}上传失败，错误信息：{1}", serverFile, upImgResult.Msg);
                            return;
                        }

                        #endregion

                        filePaths.Add(upImgResult.Data);
                    }

                    // The stored value, already comma-joined, is kept as one leading entry: stored
                    // "a.png,b.png" plus uploaded "c.png" joins to "a.png,b.png,c.png".
                    if (!string.IsNullOrEmpty(userConfig.Value)) filePaths.Insert(0, userConfig.Value);

                    userConfig.Value = string.Join(",", filePaths);

                    #endregion

                    result = LoginService.SaveUserConfigs(Global.Setting.Token, new List<UserModuleConfigOnline>() { userConfig });
                }
                finally
                {
                    // Runs on every exit from the try, early returns included, so the overlay and
                    // message are handled once; a cancelled overlay also skips the success reset
                    // below.
                    DispatcherHelper.Invoke(() =>
                    {
                        if (loading.IsCanceled)
                            return;

                        loading.Close();

                        if (!result.IsSucc)
                        {
                            PromptHelper.Show(result.Msg, 1000);
                        }
                        else
                        {
                            // Saved: what is shown is what is stored now, so a second save uploads nothing
                            // again, and a reset after it clears the stored images.
                            files = new List<string>();
                            isClear = false;
                            hasImages = ImagesOfSecondScreen.Count > 0;
                            PromptHelper.Show("", 1000);
                        }
                    });
                }
            });
        }
        #endregion
    }
}
