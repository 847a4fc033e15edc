/*
 * Backs the IC card reader settings page. LoadedExecute fills the port list and the three reader
 * choices, then reads the stored port, card type and password from the "SetTardware" config group.
 * SwitchCommand and SaveCommand send the enable flag or the values to LoginService, while
 * InitializeCommand and TestCommand branch on CardType to URFHelper or ICHelper calls. Each server
 * or device call shows an ILoading view and works on a ThreadHelper thread. It then closes the
 * view and prompts on the dispatcher, skipping that step when the view was cancelled.
 */
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelveLor.ViewModel.More.SystemManagement
{
    internal sealed class ICCardSettingController : ViewModelBase<object>
    {
        #region Object

        private List<string> comList;
        private bool switchOfIC;
        /// <summary>
        /// Index into ComList; -1 means no port is chosen or the stored port is no longer listed.
        /// </summary>
        private int comOfIC;
        private List<string> iCCardTypes;
        /// <summary>
        /// Index into ICCardTypes, or -1 for none; the switches in InitializeOfIC and TestOfIC
        /// branch on this value.
        /// </summary>
        private int cardType;
        private string pwdOfIC;

        #endregion

        #region Commands

        public ICommand SwitchCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public ICommand InitializeCommand { get; private set; }

        public ICommand TestCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();

            SwitchCommand = new DelegateCommand((obj) => this.SwitchExecute());
            SaveCommand = new DelegateCommand((obj) => this.SaveExecute());
            InitializeCommand = new DelegateCommand((obj) => this.InitializeExecute());
            TestCommand = new DelegateCommand((obj) => this.TestExecute());
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);

            ComList = ComHelper.GetComList();
            // The position of each entry is the CardType value that is saved and branched on, so
            // reordering this list changes what stored values mean.
            ICCardTypes = new List<string>()
            {
                "明华URF-R330 感应式IC（M1芯片）",
                "接触式IC卡（4442芯片）-URD-R310 USB读卡器",
                "接触式IC卡（4442芯片）-串口读卡器"
            };
            var userManager = Global.Ioc<IUserManager>();
            SwitchOfIC = userManager.GetUserConfigIsEnable("SetTardware", "SetTardware_port", false);
            ComOfIC = ComList.IndexOf(userManager.GetUserConfigValue("SetTardware", "SetTardware_port", ""));
            // Save, Initialize and Test each stop with a prompt when this yields -1.
            this.CardType = userManager.GetUserConfigValue("SetTardware", "SetTardware_type", "-1").ToObject<int>();
            this.PwdOfIC = userManager.GetUserConfigValue("SetTardware", "SetTardware_pwd", "");
        }

        #endregion

        #region Private

        #region Executes

        private void SwitchExecute()
        {
            SwitchOfICChanging();
        }

        private void SaveExecute()
        {
            SaveOfIC();
        }

        private void InitializeExecute()
        {
            InitializeOfIC();
        }

        private void TestExecute()
        {
            TestOfIC();
        }

        #endregion

        #region Methods

        private void SwitchOfICChanging()
        {
            // The new state is computed here but assigned only after the server accepts it, so a
            // failed request leaves the switch unchanged.
            var value = !this.SwitchOfIC;
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                var configs = new List<Tuple<string, string, bool>>();
                // The port, type and password entries all get the same enable flag in one request.
                configs.Add(new Tuple<string, string, bool>("SetTardware", "SetTardware_port", value));
                configs.Add(new Tuple<string, string, bool>("SetTardware", "SetTardware_type", value));
                configs.Add(new Tuple<string, string, bool>("SetTardware", "SetTardware_pwd", value));
                var result = LoginService.UpdateUserConfigsIsEnable(Global.Setting.Token, configs);
                DispatcherHelper.Invoke(() =>
                {
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg, 1000);
                        return;
                    }
                    PromptHelper.Show("开启成功", 1000);
                    // Not reached when the loading view was cancelled, so the switch then keeps
                    // its old value even if the server accepted the change.
                    SwitchOfIC = value;
                });
            }, ThreadPriority.Normal);
        }

        private void SaveOfIC()
        {
            // The port is checked before the card type, so with neither chosen only the port
            // prompt appears.
            if (this.ComOfIC == -1)
            {
                PromptHelper.Show("请选择端口号", 1000);
                return;
            }
            if (this.CardType == -1)
            {
                PromptHelper.Show("请选择IC卡类型", 1000);
                return;
            }
            string port = ComList[this.ComOfIC];
            // Saved as the list index text; for example, "1" stands for the second reader choice.
            string type = this.CardType.ToString();
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                var configs = new List<Tuple<string, string, string>>();
                configs.Add(new Tuple<string, string, string>("SetTardware", "SetTardware_port", port));
                configs.Add(new Tuple<string, string, string>("SetTardware", "SetTardware_type", type));
                // PwdOfIC is read inside the worker, so its value at the moment the thread runs is
                // saved, unlike the port and type captured above.
                configs.Add(new Tuple<string, string, string>("SetTardware", "SetTardware_pwd", this.PwdOfIC));
                var result = LoginService.UpdateUserConfigsValue(Global.Setting.Token, configs);
                DispatcherHelper.Invoke(() =>
                {
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg, 1000);
                        return;
                    }
                    PromptHelper.Show("保存成功", 1000);
                });
            }, ThreadPriority.Normal);
        }

        private void InitializeOfIC()
        {
            // Only types 0 and 1 reach a device call. A value outside -1 to 2 matches no case, and
            // nothing happens.
            switch (this.CardType)
            {
                case -1:
                    PromptHelper.Show("请选择IC卡类型", 1000);
                    break;
                case 0:
                    // Only the password is passed, so the reset uses its default port 1 and baud
                    // 9600 and ignores the selected port. The pwd default applies only when that
                    // argument is omitted, which this class never does.
                    this.URFResetICCard(this.PwdOfIC);
                    break;
                case 1:
                    if (this.ComOfIC == -1)
                    {
                        PromptHelper.Show("请选择端口号", 1000);
                        break;
                    }
                    string port = ComList[this.ComOfIC];
                    // Names that don't start with COM, in any letter case, are refused, because
                    // the port number is parsed out of the text.
                    if (!port.StartsWith("COM", System.StringComparison.OrdinalIgnoreCase))
                    {
                        PromptHelper.Show("请选择正确的端口号", 1000);
                        break;
                    }
                    // For example, "com3" becomes "COM3", then "3", then the short 3 that is
                    // passed as the reader port.
                    short port2 = port.ToUpper().Replace("COM", string.Empty).ToObject<short>();
                    // Writes an empty card number and an empty password through the reader on that
                    // port at the default 9600 baud.
                    this.WriteICCardNoWithPwd(string.Empty, string.Empty, port2);
                    break;
                case 2:
                    {
                        PromptHelper.Show("该选项未完成，请选择其他选项", 1000);
                        break;
                    }
            }
        }

        private void URFResetICCard(string pwd = "FFFFFFFFFFFF", short port = 1, int baud = 9600)
        {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                string msg = null;
                try
                {
                    // Runs on the worker thread; the helper's Message becomes the text shown to
                    // the user.
                    var result = URFHelper.URFResetICCard(pwd, port, baud);
                    msg = result.Message;
                }
                catch (System.Exception ex)
                {
                    // The exception is logged and replaced by a fixed message, so it does not
                    // escape the worker thread.
                    AppLogger.Error(ex.Message, ex);
                    msg = "IC卡初始化期间，应用程序发生错误";
                }
                finally
                {
                    // This runs inside finally, whether the helper returned or threw, so msg holds
                    // either the helper's message or the fallback text. The loading view is closed
                    // in both cases unless it was cancelled.
                    DispatcherHelper.Invoke(() =>
                    {
                        if (loading.IsCanceled) return;
                        loading.Close();
                        PromptHelper.Show(msg, 1000);
                    }, DispatcherPriority.Normal);
                }
            }, ThreadPriority.Normal);
        }

        private void WriteICCardNoWithPwd(string cardNo, string pwd, short port = 0, int baud = 9600)
        {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                string msg = null;
                try
                {
                    // Follows the same pattern as URFResetICCard: the helper's message or, on an
                    // exception, the logged fallback text is shown once the dispatcher step runs.
                    var result = ICHelper.WriteICCardNo(cardNo, pwd, port, baud);
                    msg = result.Message;
                }
                catch (System.Exception ex)
                {
                    AppLogger.Error(ex.Message, ex);
                    msg = "IC卡初始化期间，应用程序发生错误";
                }
                finally
                {
                    DispatcherHelper.Invoke(() =>
                    {
                        if (loading.IsCanceled) return;
                        loading.Close();
                        PromptHelper.Show(msg, 1000);
                    }, DispatcherPriority.Normal);
                }
            }, ThreadPriority.Normal);
        }

        private void TestOfIC()
        {
            // The port is checked and parsed before CardType is looked at. So testing needs a COM
            // port for type 0 too, unlike initialization, and with neither chosen only the port
            // prompt appears.
            if (this.ComOfIC == -1)
            {
                PromptHelper.Show("请选择端口号", 1000);
                return;
            }
            string port = ComList[this.ComOfIC];
            if (!port.StartsWith("COM", System.StringComparison.OrdinalIgnoreCase))
            {
                PromptHelper.Show("请选择正确的端口号", 1000);
                return;
            }
            short port2 = port.ToUpper().Replace("COM", string.Empty).ToObject<short>();
            switch (this.CardType)
            {
                case -1:
                    PromptHelper.Show("请选择IC卡类型", 1000);
                    return;
                case 0:
                    // Checks the reader on the parsed port at the default 9600 baud and shows the
                    // helper's message.
                    this.CheckICDevice(port2);
                    return;
                case 1:
                    // A password is required only when PwdOfIC is non-empty; for example, "" gives
                    // needpwd false, and the empty text is still passed as pwd.
                    this.ReadICCardNoWithPwd(this.PwdOfIC, !string.IsNullOrEmpty(this.PwdOfIC), port2);
                    return;
                case 2:
                    {
                        PromptHelper.Show("该选项未完成，请选择其他选项", 1000);
                        return;
                    }
                default:
                    return;
            }
        }

        private void CheckICDevice(short port = 0, int baud = 9600)
        {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                string msg = null;
                try
                {
                    // Any exception here ends in the same logged fallback text as
                    // ReadICCardNoWithPwd, and the dispatcher step in finally shows it.
                    var result = ICHelper.CheckICDevice(port, baud);
                    msg = result.Message;
                }
                catch (System.Exception ex)
                {
                    AppLogger.Error(ex.Message, ex);
                    msg = "检查IC卡连接设备，应用程序发生错误";
                }
                finally
                {
                    DispatcherHelper.Invoke(() =>
                    {
                        if (loading.IsCanceled) return;
                        loading.Close();
                        PromptHelper.Show(msg, 1000);
                    }, DispatcherPriority.Normal);
                }
            }, ThreadPriority.Normal);
        }

        private void ReadICCardNoWithPwd(string pwd, bool needpwd = false, short port = 0, int baud = 9600)
        {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                string msg = null;
                try
                {
                    // Reads the card number through ICHelper. Only the result's Message is shown,
                    // and the number itself is not kept by this class.
                    var result = ICHelper.ReadICCardNo(pwd, needpwd, port, baud);
                    msg = result.Message;
                }
                catch (System.Exception ex)
                {
                    AppLogger.Error(ex.Message, ex);
                    msg = "检查IC卡连接设备，应用程序发生错误";
                }
                finally
                {
                    DispatcherHelper.Invoke(() =>
                    {
                        if (loading.IsCanceled) return;
                        loading.Close();
                        PromptHelper.Show(msg, 1000);
                    }, DispatcherPriority.Normal);
                }
            }, ThreadPriority.Normal);
        }

        #endregion

        #endregion

        #region Properties

        public List<string> ComList
        {
            get { return this.comList; }
            set { this.Set(ref this.comList, value, q => q.ComList); }
        }

        public bool SwitchOfIC
        {
            get { return this.switchOfIC; }
            set { this.Set(ref this.switchOfIC, value, q => q.SwitchOfIC); }
        }

        public int ComOfIC
        {
            get { return this.comOfIC; }
            set { this.Set(ref this.comOfIC, value, q => q.ComOfIC); }
        }

        public List<string> ICCardTypes
        {
            get { return this.iCCardTypes; }
            set { this.Set(ref this.iCCardTypes, value, q => q.ICCardTypes); }
        }

        public int CardType
        {
            get { return this.cardType; }
            set { this.Set(ref this.cardType, value, q => q.CardType); }
        }

        public string PwdOfIC
        {
            get { return this.pwdOfIC; }
            set { this.Set(ref this.pwdOfIC, value, q => q.PwdOfIC); }
        }

        #endregion
    }
}
