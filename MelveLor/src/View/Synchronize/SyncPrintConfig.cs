/*
 * Fetches printer configurations from PrintService and merges them into
 * Global.Setting.PrinterConfigs. In background mode, the default, the fetch runs on a worker
 * thread and the dispatcher then merges with deletion enabled and writes the database, while Sync
 * returns null. In foreground mode Sync returns the raw service result. UpdateGlobal first fills
 * each printer's Templates from TemplatesJson, then removes cached printers that are absent from
 * the fetch and merges the rest by OnlineId.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Common.Synchronize;
using Selvania.DAL;
using Selvania.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveLor.View.Synchronize
{
    /// <summary>
    /// 打印机设置同步，【怪癖】
    /// </summary>
    sealed class SyncPrintConfig : SynchronizeListBase<PrinterConfig>
    {
        private bool? isBackground;

        public override ResultInfo<List<PrinterConfig>> Sync()
        {
            if (!IsBackground)
                return PrintService.GetPrinterConfigs(Global.Setting.Token);

            ThreadHelper.QueueUserWorkItem(() =>
            {
                var result = PrintService.GetPrinterConfigs(Global.Setting.Token);
                // Failures are discarded, and cached printers stay as they were.
                if (!result.IsSucc) return;

                DispatcherHelper.BeginInvoke(a => { UpdateGlobal(a, true); UpdateDatabase(a, true); }, result.Data);
            });
            return null;
        }

        public override void UpdateGlobal(List<PrinterConfig> printers, bool canDelete = false)
        {
            foreach (var printer in printers)
            {
                // Decoding is skipped when Templates already has entries or there is no JSON, so a
                // filled Templates list is never overwritten here.
                if (printer.Templates.Count > 0 || string.IsNullOrEmpty(printer.TemplatesJson))
                    continue;

                // This runs before the merge, so a printer added to the cache already carries its
                // templates.
                printer.Templates = JsonConvert.DeserializeObject<List<PrintTemplateInfo>>(printer.TemplatesJson);
            }

            if (canDelete)
            {
                // The reverse index walk ensures RemoveAt leaves unvisited indices intact.
                for (int i = Global.Setting.PrinterConfigs.Count - 1; i >= 0; i--)
                {
                    var printer = Global.Setting.PrinterConfigs[i];
                    if (printers.All(q => q.OnlineId != printer.OnlineId))
                    {
                        printer.IsDeleted = true;
                        Global.Setting.PrinterConfigs.RemoveAt(i);
                    }
                }
            }

            for (int i = 0; i < printers.Count; i++)
            {
                var printer = printers[i];
                if (string.IsNullOrEmpty(printer.UserId))
                    printer.UserId = Global.Setting.User.UserId;

                var model = Global.Setting.PrinterConfigs.FirstOrDefault(q => q.OnlineId == printer.OnlineId);
                if (model == null)
                    Global.Setting.PrinterConfigs.Add(printer);
                else
                {
                    // In both branches the fetched slot is swapped for the cached instance.
                    if (new PrinterConfigComparer().Equals(printer, model))
                        printers[i] = model;
                    else
                    {
                        printer.CopyTo(model);
                        printers[i] = model;
                    }
                }
            }
        }

        public override bool IsBackground
        {
            get
            {
                // Unset means background.
                return isBackground.HasValue ? isBackground.Value : true;
            }
            set
            {
                isBackground = value;
            }
        }
    }
}
