/*
 * Backs the scales settings screen. On load it fills the port list and the fixed type list, then
 * reads the master switch, type, port and baud from user configuration and the two auto-read
 * switches from local configuration. Each switch command saves the opposite of one boolean on a
 * background thread. Back on the UI thread it updates the bound property only if that save
 * succeeded. The save command sends type, port and baud in one user-configuration update and then
 * starts the scales reader, which is resolved in the constructor and also started and stopped by
 * the master switch.
 */
using System;
using System.Collections.Generic;
using Selvania.DAL;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Frame.Mvvm;
using Selvania.Common.Command;
using Selvania.Interfaces;
using Selvania.Model;
using System.Windows.Input;
using Selvania.Model.Setting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Configuration;
using Selvania.WPF.Controls;


namespace MelveLor.ViewModel.More.SystemManagement
{
    /// <summary>
    /// 电子称
    /// </summary>
    internal sealed class ScalesSettingController : ViewModelBase<object>
    {
        #region 变量
        /// <summary>
        /// Port names from ComHelper, rebuilt on every load; ComOfScales is a position in this
        /// list, so the two must be refreshed together.
        /// </summary>
        private List<string> comList;
        private bool switchOfScales;
        private bool switchOfAutoReadWhileStable;
        private List<string> scalesTypes;
        /// <summary>
        /// Held as an int parsed from user configuration, with "-1" passed as the default when the
        /// key has no value.
        /// </summary>
        private int scalesType;
        /// <summary>
        /// Position in comList, or -1 when the stored port name is not in the current list;
        /// SaveOfScales rejects -1 unless ScalesType is 2.
        /// </summary>
        private int comOfScales;
        private int baudOfScales;
        /// <summary>
        /// Resolved once from the container in the constructor; the master switch and a successful
        /// save both call into this same instance.
        /// </summary>
        private IScalesReader scalesReader;
        private bool switchOfWeightAutoRead;
        #endregion

        #region 属性
        /// <summary>
        /// The command parameter is a string naming which switch to flip; see SwitchExecute.
        /// </summary>
        public ICommand SwitchCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }

        public List<string> ComList
        {
            get { return comList; }
            set { this.Set(ref comList, value, q => q.ComList); }
        }

        public bool SwitchOfScales
        {
            get { return switchOfScales; }
            set { this.Set(ref switchOfScales, value, q => q.SwitchOfScales); }
        }

        public bool SwitchOfAutoReadWhileStable
        {
            get { return switchOfAutoReadWhileStable; }
            set { this.Set(ref switchOfAutoReadWhileStable, value, q => q.SwitchOfAutoReadWhileStable); }
        }

        public List<string> ScalesTypes
        {
            get { return scalesTypes; }
            set { this.Set(ref scalesTypes, value, q => q.ScalesTypes); }
        }

        public int ScalesType
        {
            get { return scalesType; }
            set { this.Set(ref scalesType, value, q => q.ScalesType); }
        }

        public int ComOfScales
        {
            get { return comOfScales; }
            set { this.Set(ref comOfScales, value, q => q.ComOfScales); }
        }

        public int BaudOfScales
        {
            get { return baudOfScales; }
            set { this.Set(ref baudOfScales, value, q => q.BaudOfScales); }
        }

        public bool SwitchOfWeightAutoRead
        {
            get { return switchOfWeightAutoRead; }
            set { this.Set(ref switchOfWeightAutoRead, value, q => q.SwitchOfWeightAutoRead); }
        }
        #endregion

        #region 构造函数

        public ScalesSettingController()
        {
            scalesReader = Global.Ioc<IScalesReader>();
        }

        #endregion

        #region 方法
        /// <summary>
        /// 初始化命令
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
            // SwitchCommand forwards its parameter so one command serves all three switches, while
            // SaveCommand ignores it.
            this.SwitchCommand = new DelegateCommand(obj => this.SwitchExecute(obj));
            this.SaveCommand = new DelegateCommand(obj => this.SaveExecute());
        }

        /// <summary>
        /// 加载命令
        /// </summary>
        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);

            // Refreshed before ComOfScales is computed below, because the stored port is looked up
            // by its position in this list.
            this.ComList = ComHelper.GetComList();
            this.ScalesTypes = new List<string>()
            {
                "顶尖",
                "大华",
                "有安"
            };

            ILocalConfigManager localConfigManager = Global.Ioc<ILocalConfigManager>();
            IUserManager userManager = Global.Ioc<IUserManager>();
            
            // The enabled flag is read from the Type key, which is the same key
            // SwitchOfScalesChanging writes through LoginService; the auto-read switches come from
            // local configuration and are written back there.
            this.SwitchOfScales = userManager.GetUserConfigIsEnable("Set_Hareware_Scale", "Set_Hareware_Scale_Type", false);
            this.SwitchOfAutoReadWhileStable = localConfigManager.IsEnabled("Weight", "AutoReadWhileStable", true);
            // List.IndexOf gives -1 when the saved port is absent, e.g. stored "COM3" while
            // ComList is ["COM1", "COM2"] yields -1.
            this.ComOfScales = ComList.IndexOf(userManager.GetUserConfigValue("Set_Hareware_Scale", "Set_Hareware_Scale_Port", ""));
            this.ScalesType = userManager.GetUserConfigValue("Set_Hareware_Scale", "Set_Hareware_Scale_Type", "-1").ToObject<int>();
            this.BaudOfScales = userManager.GetUserConfigValue("Set_Hareware_Scale", "Set_Hareware_Scale_Baud", "").ToObject<int>();
            this.SwitchOfWeightAutoRead = localConfigManager.IsEnabled("Weight", "AutoRead", true);
        }

        private void SwitchExecute(object obj)
        {
            string str = obj as string;
            // Any other parameter only shows a developer prompt containing the value, so a
            // mistyped parameter in the view shows up at once.
            switch (str)
            {
                case "Scales":
                    this.SwitchOfScalesChanging();
                    break;
                case "AutoReadWhileStable":
                    this.SwitchOfAutoReadWhileStableChanging();
                    break;
                case "WeightAutoRead":
                    this.SwitchOfWeightAutoReadChanging();
                    break;
                default:
                    PromptHelper.Show("@开发者：无此开关" + str, 1000);
                    break;
            }
        }

        private void SaveExecute()
        {
            this.SaveOfScales();
        }

        /// <summary>
        /// 电子秤开关变更
        /// </summary>
        private void SwitchOfScalesChanging()
        {
            // The new value is computed up front from the bound property, which changes only after
            // the save succeeds, so a failed or cancelled save leaves the switch showing the
            // stored state.
            bool newSwitch = !this.SwitchOfScales;
            ILoading loading = Global.Ioc<ILoading>();

            loading.Show();

            // The configuration call runs off the UI thread; every property change and reader call
            // is marshalled back through DispatcherHelper.Invoke.
            ThreadHelper.CreateThread(() =>
                {
                    ResultInfo<bool> result = LoginService.UpdateUserConfigIsEnable(Global.Setting.Token, "Set_Hareware_Scale", "Set_Hareware_Scale_Type", newSwitch);

                    DispatcherHelper.Invoke(() =>
                        {
                            // A cancelled loading overlay drops the result entirely: no prompt, no
                            // property change and no reader start or stop, even when the save
                            // itself succeeded.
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

                                this.SwitchOfScales = newSwitch;

                                // The reader follows the switch at once, so turning the scales off
                                // stops reading without a restart.
                                if (newSwitch)
                                    scalesReader.Start();
                                else
                                    scalesReader.Stop();
                            }
                        });
                });
        }

        /// <summary>
        /// 电子称稳定自动读数开关变更
        /// </summary>
        private void SwitchOfAutoReadWhileStableChanging()
        {
            // Same toggle pattern as the master switch, but written to local configuration and
            // with no effect on the reader.
            bool newSwitch = !this.SwitchOfAutoReadWhileStable;
            ILoading loading = Global.Ioc<ILoading>();

            loading.Show();

            ThreadHelper.CreateThread(() =>
            {
                ResultInfo<bool> result = Global.Ioc<ILocalConfigManager>().UpdateIsEnabled("Weight", "AutoReadWhileStable", newSwitch);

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

                        this.SwitchOfAutoReadWhileStable = newSwitch;
                    }
                });
            });
        }

        /// <summary>
        /// 保存电子秤设置
        /// </summary>
        private void SaveOfScales()
        {
            string port = null;

            // When ScalesType is 2 no port is needed and null is sent as the port; every other
            // type requires a selected port.
            if (ScalesType != 2)
            {
                if (this.ComOfScales == -1)
                {
                    PromptHelper.Show("", 1000);
                    return;
                }

                // The index is turned into a name on the UI thread before the worker starts, so
                // the worker only sees the captured string.
                port = ComList[ComOfScales];
            }

            ILoading loading = Global.Ioc<ILoading>();

            loading.Show();

            ThreadHelper.CreateThread(() =>
                {
                    // All three values go in one UpdateUserConfigsValue call; ScalesType and
                    // BaudOfScales are read here on the worker thread when it runs, while port was
                    // captured earlier.
                    List<Tuple<string, string, string>> configValues = new List<Tuple<string, string, string>>();

                    configValues.Add(new Tuple<string, string, string>("Set_Hareware_Scale", "Set_Hareware_Scale_Type", ScalesType.ToString()));
                    configValues.Add(new Tuple<string, string, string>("Set_Hareware_Scale", "Set_Hareware_Scale_Port", port));
                    configValues.Add(new Tuple<string, string, string>("Set_Hareware_Scale", "Set_Hareware_Scale_Baud", this.BaudOfScales.ToString()));

                    ResultInfo<bool> result = LoginService.UpdateUserConfigsValue(Global.Setting.Token, configValues);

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

                                // Start is called after every successful save, whatever
                                // SwitchOfScales currently shows.
                                scalesReader.Start();
                            }
                        });
                });
        }

        /// <summary>
        /// 电子称重量自动读取开关变更
        /// </summary>
        private void SwitchOfWeightAutoReadChanging()
        {
            // Same pattern as the stable-reading switch, for the local Weight/AutoRead key.
            bool newSwitch = !this.SwitchOfWeightAutoRead;
            ILoading loading = Global.Ioc<ILoading>();

            loading.Show();

            ThreadHelper.CreateThread(() =>
            {
                ResultInfo<bool> result = Global.Ioc<ILocalConfigManager>().UpdateIsEnabled("Weight", "AutoRead", newSwitch);

                DispatcherHelper.Invoke(()=>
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

                        this.SwitchOfWeightAutoRead = newSwitch;
                    }
                });               
            });
        }
        #endregion
    }
}
