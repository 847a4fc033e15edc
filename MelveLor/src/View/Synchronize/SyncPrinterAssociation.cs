/*
 * Synchronizes printer association rules between PrintService, Global.Setting.PrinterAssociations
 * and the local database. In foreground mode Sync returns the raw fetch. By default it fetches on
 * a worker thread and hands the list to the dispatcher for a deleting merge and a database write,
 * returning null. ReadDatabase adds a post-load step that turns each row's comma-separated
 * CategoryIdStr into entries in CategoryIds.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Common.Synchronize;
using Selvania.DAL;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveLor.View.Synchronize
{
    /// <summary>
    /// 打印关联设置同步，【可用性】
    /// </summary>
    sealed class SyncPrinterAssociation : SynchronizeListBase<PrinterAssociation>
    {
        private bool? isBackground;

        public override ResultInfo<List<PrinterAssociation>> Sync()
        {
            if (!IsBackground)
                return PrintService.GetPrinterAssociated(Global.Setting.Token);

            ThreadHelper.QueueUserWorkItem(() =>
            {
                var result = PrintService.GetPrinterAssociated(Global.Setting.Token);
                if (!result.IsSucc) return;

                // UpdateGlobal runs first, so UpdateDatabase receives the list with cached
                // instances already swapped in.
                DispatcherHelper.BeginInvoke(a => { UpdateGlobal(a, true); UpdateDatabase(a, true); }, result.Data);
            });
            return null;
        }

        public override void UpdateGlobal(List<PrinterAssociation> printerAssociations, bool canDelete = false)
        {
            if (canDelete)
            {
                // Walks backwards so removals do not shift unvisited items. Any cached association
                // whose OnlineId is missing from the fetch is flagged IsDeleted and dropped.
                for (int i = Global.Setting.PrinterAssociations.Count - 1; i >= 0; i--)
                {
                    var printerAssociation = Global.Setting.PrinterAssociations[i];
                    if (printerAssociations.All(q => q.OnlineId != printerAssociation.OnlineId))
                    {
                        printerAssociation.IsDeleted = true;
                        Global.Setting.PrinterAssociations.RemoveAt(i);
                    }
                }
            }

            for (int i = 0; i < printerAssociations.Count; i++)
            {
                var printerAssociation = printerAssociations[i];
                if (string.IsNullOrEmpty(printerAssociation.UserId))
                    printerAssociation.UserId = Global.Setting.User.UserId;

                // OnlineId is the only match key. New associations are appended, and known ones
                // are reused and updated through CopyTo when PrinterAssociationComparer reports a
                // change.
                var model = Global.Setting.PrinterAssociations.FirstOrDefault(q => q.OnlineId == printerAssociation.OnlineId);
                if (model == null)
                    Global.Setting.PrinterAssociations.Add(printerAssociation);
                else
                {
                    if (new PrinterAssociationComparer().Equals(printerAssociation, model))
                        printerAssociations[i] = model;
                    else
                    {
                        printerAssociation.CopyTo(model);
                        printerAssociations[i] = model;
                    }
                }
            }
        }

        public override ResultInfo<List<PrinterAssociation>> ReadDatabase()
        {
            // Parsing happens only after a successful base read; on failure the result is returned
            // untouched.
            var result = base.ReadDatabase();
            if (result.IsSucc)
            {
                foreach (var item in result.Data)
                {
                    if (string.IsNullOrEmpty(item.CategoryIdStr))
                        continue;

                    // E.g. "12,x,,40" adds 12 and 40; pieces that fail long.TryParse, including
                    // empty ones, are skipped.
                    var array = item.CategoryIdStr.Split(',');

                    foreach (var str in array)
                    {
                        long id;
                        // Ids are appended to whatever CategoryIds already holds.
                        if (long.TryParse(str, out id))
                            item.CategoryIds.Add(id);
                    }
                }
            }

            return result;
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
