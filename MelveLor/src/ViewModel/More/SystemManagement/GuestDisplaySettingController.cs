/*
 * Backs the customer display settings page. LoadedExecute fills the COM port list and reads the
 * stored enable flag, port and baud from the "Set_Hardware_CusDisplay" config group. SwitchCommand
 * and SaveCommand send the flag or the values to LoginService on a ThreadHelper thread while an
 * ILoading view is shown, then close the view and prompt on the dispatcher unless the view was
 * cancelled. TestCommand writes one of four amounts straight to the display through EventHelper.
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
    internal sealed class GuestDisplaySettingController : ViewModelBase<object>
    {
        #region Object

        private List<string> comList;
        private bool switchOfGuestDisplay;
        /// <summary>
        /// Index into ComList, not a port name; -1 means nothing is chosen or the stored port is
        /// not in the current list.
        /// </summary>
        private int comOfGuestDisplay;
        private int baudOfGuestDisplay;
        /// <summary>
        /// These four amounts are read only by TestOfGuestDisplay, as sample values to send.
        /// </summary>
        private double unitPriceOfGuestDisplay;
        private double totalOfGuestDisplay;
        private double receiptOfGuestDisplay;
        private double changeOfGuestDisplay;

        #endregion

        #region Commands

        public ICommand SwitchCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public ICommand TestCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();

            SwitchCommand = new DelegateCommand((obj) => this.SwitchExecute());
            SaveCommand = new DelegateCommand((obj) => this.SaveExecute());
            // The command parameter picks which amount TestOfGuestDisplay sends, from 1 to 4.
            TestCommand = new DelegateCommand((obj) => this.TestExecute(obj));
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);

            ComList = ComHelper.GetComList();
            var userManager = Global.Ioc<IUserManager>();
            SwitchOfGuestDisplay = userManager.GetUserConfigIsEnable("Set_Hardware_CusDisplay", "Set_Hardware_CusDisplay_Port", false);
            // A port saved earlier that GetComList no longer returns yields -1 here, which Save
            // and Test reject with a prompt.
            ComOfGuestDisplay = ComList.IndexOf(userManager.GetUserConfigValue("Set_Hardware_CusDisplay", "Set_Hardware_CusDisplay_Port", ""));
            BaudOfGuestDisplay = userManager.GetUserConfigValue("Set_Hardware_CusDisplay", "Set_Hardware_CusDisplay_Baud", "").ToObject<int>();
        }

        #endregion

        #region Private

        #region Executes

        private void SwitchExecute()
        {
            SwitchOfGuestDisplayChanging();
        }

        private void SaveExecute()
        {
            SaveOfGuestDisplay();
        }

        private void TestExecute(object obj)
        {
            TestOfGuestDisplay(obj.ToObject<int>());
        }

        #endregion

        #region Methods

        private void SwitchOfGuestDisplayChanging()
        {
            // The new state is computed up front but assigned only after the server accepts it, so
            // the bound switch keeps its old value on failure.
            var value = !this.SwitchOfGuestDisplay;
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                var configs = new List<Tuple<string, string, bool>>();
                // The port and baud entries get the same enable flag in one request.
                configs.Add(new Tuple<string, string, bool>("Set_Hardware_CusDisplay", "Set_Hardware_CusDisplay_Port", value));
                configs.Add(new Tuple<string, string, bool>("Set_Hardware_CusDisplay", "Set_Hardware_CusDisplay_Baud", value));
                var result = LoginService.UpdateUserConfigsIsEnable(Global.Setting.Token, configs);
                DispatcherHelper.Invoke(() =>
                {
                    // After a cancel the result is dropped without a prompt, and
                    // SwitchOfGuestDisplay keeps its old value even if the server call succeeded.
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg, 1000);
                        return;
                    }
                    PromptHelper.Show("开启成功", 1000);
                    SwitchOfGuestDisplay = value;
                });
            }, ThreadPriority.Normal);
        }

        private void SaveOfGuestDisplay()
        {
            if (this.ComOfGuestDisplay == -1)
            {
                PromptHelper.Show("请选择端口号", 1000);
                return;
            }
            // The port name is taken on the UI thread before the worker starts. The baud, by
            // contrast, is read inside the worker when the list is built.
            string port = ComList[this.ComOfGuestDisplay];
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                var configs = new List<Tuple<string, string, string>>();
                configs.Add(new Tuple<string, string, string>("Set_Hardware_CusDisplay", "Set_Hardware_CusDisplay_Port", port));
                configs.Add(new Tuple<string, string, string>("Set_Hardware_CusDisplay", "Set_Hardware_CusDisplay_Baud", this.BaudOfGuestDisplay.ToString()));
                // Runs on the worker thread; only the loading view, the prompt and properties are
                // touched back on the dispatcher.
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

        private void TestOfGuestDisplay(int type)
        {
            if (this.ComOfGuestDisplay == -1)
            {
                PromptHelper.Show("请选择端口号", 1000);
                return;
            }
            string port = ComList[this.ComOfGuestDisplay];
            string content = null;
            // Maps the type to one amount; for example, type 3 sends the ToString() text of
            // ReceiptOfGuestDisplay. Any value outside 1 to 4 shows a prompt and sends nothing.
            switch (type)
            {
                case 1:
                    content = this.UnitPriceOfGuestDisplay.ToString();
                    break;
                case 2:
                    content = this.TotalOfGuestDisplay.ToString();
                    break;
                case 3:
                    content = this.ReceiptOfGuestDisplay.ToString();
                    break;
                case 4:
                    content = this.ChangeOfGuestDisplay.ToString();
                    break;
                default:
                    PromptHelper.Show("无效的类型", 1000);
                    return;
            }
            // Runs on the calling UI thread with no loading view, and the type number is passed
            // along with the text. The confirmation below is shown as soon as the call returns,
            // with no result checked.
            new EventHelper().CustomerDisplay(port, BaudOfGuestDisplay, "One", 8, type, content);
            PromptHelper.Show("已发送", 1000);
        }

        #endregion

        #endregion

        #region Properties

        public List<string> ComList
        {
            get { return this.comList; }
            set { this.Set(ref this.comList, value, q => q.ComList); }
        }

        public bool SwitchOfGuestDisplay
        {
            get { return this.switchOfGuestDisplay; }
            set { this.Set(ref this.switchOfGuestDisplay, value, q => q.SwitchOfGuestDisplay); }
        }

        public int ComOfGuestDisplay
        {
            get { return this.comOfGuestDisplay; }
            set { this.Set(ref this.comOfGuestDisplay, value, q => q.ComOfGuestDisplay); }
        }

        public int BaudOfGuestDisplay
        {
            get { return this.baudOfGuestDisplay; }
            set { this.Set(ref this.baudOfGuestDisplay, value, q => q.BaudOfGuestDisplay); }
        }

        public double UnitPriceOfGuestDisplay
        {
            get { return this.unitPriceOfGuestDisplay; }
            set { this.Set(ref this.unitPriceOfGuestDisplay, value, q => q.UnitPriceOfGuestDisplay); }
        }

        public double TotalOfGuestDisplay
        {
            get { return this.totalOfGuestDisplay; }
            set { this.Set(ref this.totalOfGuestDisplay, value, q => q.TotalOfGuestDisplay); }
        }

        public double ReceiptOfGuestDisplay
        {
            get { return this.receiptOfGuestDisplay; }
            set { this.Set(ref this.receiptOfGuestDisplay, value, q => q.ReceiptOfGuestDisplay); }
        }

        public double ChangeOfGuestDisplay
        {
            get { return this.changeOfGuestDisplay; }
            set { this.Set(ref this.changeOfGuestDisplay, value, q => q.ChangeOfGuestDisplay); }
        }

        #endregion
    }
}
