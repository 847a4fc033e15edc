/*
 * Backs the printer settings screen by holding a list of printer configurations, the selected one
 * and a screen mode, and by wiring commands that open detail, association and confirmation layers.
 * Adding builds a new enabled configuration and refreshes the view once it is saved. Deleting
 * first asks for confirmation, then calls the remote print service on a background thread and
 * removes the printer locally only if the call succeeds. A print test sends a sample label
 * directly for mode 0 and otherwise runs a network test through IPrintBuilder off the UI thread,
 * reporting the outcome in a short prompt.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.ViewModel.Print
{
    /// <summary>
    ///     打印机设置
    /// </summary>
    internal sealed class PrinterSettingController : ViewModelBase<View.Print.PrinterSetting>
    {
        /// <summary>
        /// Copied into every configuration created by AddExecute, so the screen mode must be set
        /// before adding.
        /// </summary>
        private int mode;
        /// <summary>
        /// Currently selected printer; the Delete, Edit and Attach commands can only execute while
        /// this is non-null.
        /// </summary>
        private PrinterConfig printerConfig;
        public ObservableCollection<PrinterConfig> PrinterConfigs { get; } = new ObservableCollection<PrinterConfig>();

        public ICommand AddCommand { get; private set; }

        public ICommand DeleteCommand { get; private set; }

        public ICommand EditCommand { get; private set; }

        public ICommand AttachCommand { get; private set; }

        public ICommand PrintCommand { get; private set; }

        /// <summary>
        ///     0系统打印机，1第三方打印机
        /// </summary>
        public int Mode
        {
            get { return mode; }
            set { this.Set(ref mode, value, q => q.Mode); }
        }

        public PrinterConfig PrinterConfig
        {
            get { return printerConfig; }
            set { this.Set(ref printerConfig, value, q => q.PrinterConfig); }
        }

        protected override void InitCommand()
        {
            base.InitCommand();

            AddCommand = new DelegateCommand(obj => AddExecute());
            // These can-execute checks keep the handlers from dereferencing a missing selection;
            // PrintCommand has no such check because it takes its printer from the command
            // parameter instead.
            DeleteCommand = new DelegateCommand(obj => DeleteExecute(), obj => PrinterConfig != null);
            EditCommand = new DelegateCommand(obj => EditExecute(), obj => PrinterConfig != null);
            AttachCommand = new DelegateCommand(obj => AttachExecute(), obj => PrinterConfig != null);
            PrintCommand = new DelegateCommand(obj => PrintExecute(obj));
        }

        /// <summary>
        ///     添加第三方打印机
        /// </summary>
        private void AddExecute()
        {
            // Type is fixed at 2, and Mode comes from the current screen mode rather than from any
            // selection.
            var model = new PrinterConfig
            {
                Type = 2,
                Mode = Mode,
                IsEnabled = true
            };
            // Unlike EditExecute, this sets Saved so that the view reloads after the new entry is
            // stored.
            var layer = new View.Print.PrinterSettingDetail(model)
            {
                Saved = AssociatedObject.Refresh
            };
            layer.Show();
        }

        /// <summary>
        ///     删除打印机
        /// </summary>
        private void DeleteExecute()
        {
            var confirm = Global.Ioc<IConfirm>();
            confirm.Text = string.Format("确认删除{0}？", PrinterConfig.Name);
            // Nothing is deleted unless the user confirms; BeginDelete reads PrinterConfig only at
            // that point.
            confirm.Confirmed = BeginDelete;
            confirm.Show();
        }

        /// <summary>
        ///     编辑第三方打印机
        /// </summary>
        private void EditExecute()
        {
            var layer = new View.Print.PrinterSettingDetail(PrinterConfig);
            layer.Show();
        }

        /// <summary>
        ///     绑定第三方打印机
        /// </summary>
        private void AttachExecute()
        {
            var layer = new View.Print.PrinterAssociation(PrinterConfig.OnlineId);
            layer.Show();
        }

        /// <summary>
        ///     打印测试
        /// </summary>
        /// <param name="obj"></param>
        private void PrintExecute(object obj)
        {
            // The printer comes from the command parameter rather than the selection, so a printer
            // can be tested without being selected.
            var state = obj as PrinterConfig;
            PrintTest(state);
        }

        /// <summary>
        ///     开始删除
        /// </summary>
        private void BeginDelete()
        {
            var load = Global.Ioc<ILoading>();
            load.Text = "正在删除打印机";
            load.Show();
            // PrinterConfig is evaluated when the thread is created and handed in as the printer
            // argument, so the work targets the printer that was selected when the deletion began.
            ThreadHelper.CreateThread(printer =>
                                      {
                                          ResultInfo<bool> result = PrintService.DeletePrinterModel(
                                              Global.Setting.Token, printer.OnlineId);

                                          // List changes are marshalled to the UI thread; if the
                                          // loading layer was canceled, the result is dropped and
                                          // neither list changes.
                                          DispatcherHelper.Invoke(() =>
                                                                  {
                                                                      if (load.IsCanceled)
                                                                          return;

                                                                      load.Close();
                                                                      if (!result.IsSucc)
                                                                      {
                                                                          PromptHelper.Show(result.Msg, 1000);
                                                                          return;
                                                                      }

                                                                      // Removing the printer from both the global settings
                                                                      // and the bound collection keeps the stored settings
                                                                      // and the screen in step.
                                                                      Global.Setting.PrinterConfigs.Remove(printer);
                                                                      PrinterConfigs.Remove(printer);
                                                                  });
                                      }, PrinterConfig);
        }

        /// <summary>
        ///     打印测试
        /// </summary>
        /// <param name="printer"></param>
        private void PrintTest(PrinterConfig printer)
        {
            // Mode 0 prints a fixed sample weighing label synchronously on the calling thread,
            // addressing the printer by PrinterIp; the returned flag chooses between the success
            // and failure texts.
            if (printer.Mode == 0)
            {
                var model = new LabelTemplateData
                {
                    Title = "原味奶茶",
                    UnitPrice = 18,
                    Barcode = "1234567890123",
                    Specs = "红色,XL"
                };
                bool flag = new PageInfoOfLabelToPrintDocumentBuilder(model.ToTemplate(PrinterTemplateType.秤重标签, false))
                    .Print(printer.PrinterIp, 1);
                PromptHelper.Show(printer.Name + (flag ? "测试成功" : "测试失败"), 1000);
            }
            else
            {
                var load = Global.Ioc<ILoading>();
                load.Text = "尝试打印中...";
                load.Show();
                // Other modes run the test on a background thread using both the IP and the port,
                // so the UI stays responsive while the printer answers.
                ThreadHelper.CreateThread(state =>
                                          {
                                              var result =
                                                  Global.Ioc<IPrintBuilder>()
                                                        .Test(state.PrinterIp, state.Port,
                                                              "打印机测试");

                                              DispatcherHelper.Invoke(() =>
                                                                      {
                                                                          // The loading layer is closed before the cancel
                                                                          // check, so it closes in every case, but a canceled
                                                                          // test shows no prompt.
                                                                          load.Close();
                                                                          if (load.IsCanceled)
                                                                              return;

                                                                          PromptHelper.Show(state.Name +
                                                                                            (result
                                                                                                 ? "测试成功"
                                                                                                 : "测试失败"),
                                                                                            1000);
                                                                      });
                                          }, printer);
            }
        }
    }
}
