/*
 * Edits one printer's name, IP, port, enabled flag and template selection on its own fields and on
 * a copied template list, so the printer passed in stays unchanged until a save succeeds.
 * SaveExecute builds an edited copy and sends it to the server. Only after the server accepts it
 * does the copy go back onto the printer, which then gets the server id, is written to the local
 * database and is registered in the global printer list before Saved is raised. CloseCommand only
 * raises Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Model;
using Selvania.Model.Map;

namespace MelveLor.ViewModel.Operation
{
    /// <summary>
    /// 打印机详情：名称、IP、端口、启用与勾选的模板，保存到服务端与本地配置
    /// </summary>
    internal sealed class PrinterSettingDetailController : ViewModelBase<object>
    {
        private readonly PrinterConfig printer;
        private string name;
        private string printerIp;
        private int port;
        private bool isEnabled;

        public PrinterSettingDetailController(PrinterConfig printer)
        {
            this.printer = printer;
            name = printer.Name;
            printerIp = printer.PrinterIp;
            // A port of zero or below falls back to 9100, so a printer with no port opens with
            // that value.
            port = printer.Port > 0 ? printer.Port : 9100;
            isEnabled = printer.IsEnabled;
            // 编辑的是副本，取消时打印机不变
            Templates = (printer.Templates ?? new List<PrintTemplateInfo>())
                .Select(q => new PrintTemplateInfo { Code = q.Code, Name = q.Name, Copies = q.Copies, IsSelected = q.IsSelected }).ToList();
            // 其余模板供勾选，编码与同步保存的一样为模板的数值（服务端的模板编码至 LabelD）
            foreach (var type in Enum.GetValues(typeof(PrinterTemplateType)).Cast<PrinterTemplateType>().Distinct())
            {
                var code = ((int)type).ToString();
                // Each enum value up to LabelD that is not listed yet is added unselected with one
                // copy. For example, a value 2 not yet present becomes a template with Code "2".
                // Templates already loaded keep their selection and copies.
                if (type <= PrinterTemplateType.LabelD && Templates.All(q => q.Code != code))
                    Templates.Add(new PrintTemplateInfo { Code = code, Name = type.GetName(), Copies = 1 });
            }
        }

        public ICommand SaveCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        public Action Closed { get; set; }

        public Action Saved { get; set; }

        public List<PrintTemplateInfo> Templates { get; private set; }

        public string Name { get { return name; } set { this.Set(ref name, value, q => q.Name); } }

        public string PrinterIp { get { return printerIp; } set { this.Set(ref printerIp, value, q => q.PrinterIp); } }

        public int Port { get { return port; } set { this.Set(ref port, value, q => q.Port); } }

        public bool IsEnabled { get { return isEnabled; } set { this.Set(ref isEnabled, value, q => q.IsEnabled); } }

        protected override void InitCommand()
        {
            base.InitCommand();
            SaveCommand = new DelegateCommand(obj => SaveExecute());
            CloseCommand = new DelegateCommand(obj => Closed?.Invoke());
        }

        private void SaveExecute()
        {
            // Both name and IP must hold non-blank text. The check runs before anything is copied
            // or sent.
            if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(PrinterIp))
            {
                PromptHelper.Show("请输入打印机名称和IP", 1000);
                return;
            }
            try
            {
                // 改在副本上，服务端保存成功后才写回打印机
                var edited = printer.Copy();
                edited.Name = Name.Trim();
                edited.PrinterIp = PrinterIp.Trim();
                edited.Port = Port;
                edited.IsEnabled = IsEnabled;
                edited.Templates = Templates;
                // The templates are stored both as the list and as its JSON text, so the saved
                // record carries the selection in serialized form.
                edited.TemplatesJson = JsonConvert.SerializeObject(Templates);
                edited.UserId = Global.Setting.User.UserId;
                edited.ModifyDate = DateTime.Now;
                // 先保存到服务端，同步时才不会当作已删除
                var result = PrintService.SavePrinterModel(Global.Setting.Token, edited);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg, 1000);
                    return;
                }
                // Copying back happens only after IsSucc, so a server failure leaves the printer
                // and the local data untouched.
                edited.CopyTo(printer);
                printer.OnlineId = result.Data;
                using (var db = new Database())
                {
                    // A positive OfflineId marks a printer that is already stored locally, so it
                    // is updated; any other printer is inserted.
                    if (printer.OfflineId > 0) db.Update(printer);
                    else db.Add(printer);
                }
                // The Contains check stops a printer from being registered twice when it is saved
                // again.
                if (!Global.Setting.PrinterConfigs.Contains(printer))
                    Global.Setting.PrinterConfigs.Add(printer);
                Saved?.Invoke();
            }
            catch (Exception ex)
            {
                // An exception in the copy, the server call or the database write is logged and
                // shown as one generic prompt, and Saved is not raised.
                AppLogger.Error(ex.Message, ex);
                PromptHelper.Show("保存打印机失败", 1000);
            }
        }
    }
}
