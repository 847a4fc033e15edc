/*
 * Lets the user choose which top-level product categories a printer handles, sends that choice to
 * a remote print service, and mirrors it into the in-memory settings. On load, CategoryList is
 * built from the printer's non-deleted association as dictionaries keyed "Name", "Id" and
 * "IsSelected". The select commands keep IsAllSelected and the items in step. Saving calls the
 * service on a worker thread, then updates the dispatcher's Global.Setting associations and
 * product printer fields before raising Exiting. PrinterId must be set before the load runs.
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
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelveLor.ViewModel.Print
{
    internal sealed class PrinterAssociationController : ViewModelBase<object>
    {
        /// <summary>
        /// Each dictionary holds "Name", "Id" (the category's OnlineId) and "IsSelected" (a bool);
        /// every command casts "IsSelected" to bool, so that key must always hold one.
        /// </summary>
        private List<Dictionary<string, object>> categoryList = new List<Dictionary<string, object>>();
        private bool isAllSelected = false;

        public ICommand SelectCommand { get; private set; }
        public ICommand SelectAllCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand ExitCommand { get; private set; }

        public long PrinterId { get; set; }

        public List<Dictionary<string, object>> CategoryList
        {
            get { return categoryList; }
            set { this.Set(ref categoryList, value, q => q.CategoryList); }
        }

        public bool IsAllSelected
        {
            get { return isAllSelected; }
            set { this.Set(ref isAllSelected, value, q => q.IsAllSelected); }
        }

        protected override void InitCommand()
        {
            base.InitCommand();
            this.SelectCommand = new DelegateCommand(obj => this.SelectExecute());
            this.SelectAllCommand = new DelegateCommand(obj => this.SelectAllExecute());
            this.SaveCommand = new DelegateCommand(obj => this.SaveExecute());
            this.ExitCommand = new DelegateCommand(obj => this.ExitExecute());
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);

            var categorys = new List<Dictionary<string, object>>();
            // Only the first non-deleted association for this printer is read; with none, every
            // category starts unselected.
            var printerAssociation = Global.Setting.PrinterAssociations.FirstOrDefault(q => q.PrinterId == this.PrinterId && !q.IsDeleted);
            // ParentId == 0 limits the list to top-level categories, the same level that
            // CategoryIdOfFirst is matched against when products are reassigned after saving.
            var productCategorys = Global.Setting.ProductCategories.Where(q => q.ParentId == 0 && !q.IsDeleted).ToList();
            foreach (var productCategory in productCategorys)
            {
                var selected = printerAssociation != null && printerAssociation.CategoryIds.Contains(productCategory.OnlineId);
                var item = new Dictionary<string, object>
                    {
                        { "Name", productCategory.Name },
                        { "Id", productCategory.OnlineId },
                        { "IsSelected", selected }
                    };
                categorys.Add(item);
            }
            this.CategoryList = categorys;
            // All returns true on an empty list, so with no categories the select-all flag starts
            // set.
            this.IsAllSelected = CategoryList.All(q => (bool)q["IsSelected"]);
        }

        private void SelectExecute()
        {
            // Recomputes the select-all flag from the items, so it clears as soon as any single
            // item is unselected.
            this.IsAllSelected = CategoryList.All(q => (bool)q["IsSelected"]);
        }

        private void SelectAllExecute()
        {
            // The copy holds the same dictionaries, which are changed in place; only the list
            // reference passed to Set is new.
            var tmp = CategoryList.ToList();
            tmp.ForEach(item => item["IsSelected"] = this.IsAllSelected);
            this.CategoryList = tmp;
        }

        private void SaveExecute()
        {
            // Ids are stored boxed in the dictionaries, so each is converted back to long with
            // ToObject.
            var ids = CategoryList.Where(q => (bool)q["IsSelected"]).Select(q => q["Id"].ToObject<long>()).ToList();
            // With nothing selected, a prompt is shown and the service is never called.
            if (ids.Count == 0)
            {
                PromptHelper.Show("请选择品类", 1000);
                return;
            }

            var loading = Global.Ioc<ILoading>();
            loading.Show();
            // ids is handed to the thread as its state, so the worker reads that list rather than
            // CategoryList.
            ThreadHelper.CreateThread(state =>
            {
                var categoryList = new List<RapidSetProcutCategoryModel>();
                foreach (var item in state)
                {
                    categoryList.Add(new RapidSetProcutCategoryModel
                    {
                        ProcutCategoryId = item,
                        user_id = Global.Setting.User.UserId,
                        sv_printer_id = this.PrinterId
                    });
                }
                var model = new RapidSetProcutModel
                {
                    ProcutCategoryList = categoryList,
                    sv_printer_id = this.PrinterId,
                    user_id = Global.Setting.User.UserId
                };

                // This call blocks the worker; its result and the ids reach the dispatcher
                // callback as a and b.
                var info = PrintService.RapidSetProcut(Global.Setting.Token, model);
                DispatcherHelper.Invoke((a, b) =>
                {
                    loading.Close();
                    if (!a.IsSucc)
                    {
                        // The failure message is skipped when the loading indicator reports it was
                        // cancelled.
                        if (!loading.IsCanceled) PromptHelper.Show(a.Msg, 1000);
                        return;
                    }
                    PromptHelper.Show("保存成功", 1000);

                    //更新关联，打印机还没有关联时添加
                    if (!Global.Setting.PrinterAssociations.Any(q => q.PrinterId == this.PrinterId && !q.IsDeleted))
                        Global.Setting.PrinterAssociations.Add(new PrinterAssociation { PrinterId = this.PrinterId, UserId = Global.Setting.User.UserId, CategoryIds = b });
                    // Category ownership is exclusive. This printer gets exactly the saved ids,
                    // and each saved id is removed from every other printer's association. For
                    // example, if printer A holds {1,2} and this printer saves {2,3}, A ends with
                    // {1}.
                    foreach (var item in Global.Setting.PrinterAssociations)
                    {
                        if (item.PrinterId == this.PrinterId)
                            item.CategoryIds = b;
                        else
                        {
                            // The loop walks backwards so that RemoveAt does not shift entries
                            // that have not been checked yet.
                            for (var i = item.CategoryIds.Count - 1; i >= 0; i--)
                            {
                                if (b.Contains(item.CategoryIds[i]))
                                    item.CategoryIds.RemoveAt(i);
                            }
                        }
                    }

                    //更新打印机品类
                    var printerConfig = Global.Setting.PrinterConfigs.First(q => q.OnlineId == this.PrinterId);
                    // First throws if no printer config has this OnlineId.
                    foreach (var item in Global.Setting.Products)
                    {
                        // Products tied to this printer by id or IP lose the printer when their
                        // top-level category is no longer selected. Any other product whose
                        // top-level category is selected moves to this printer's id, IP and port.
                        if (item.PrinterId == this.PrinterId || item.PrinterIp == printerConfig.PrinterIp)
                        {
                            if (!b.Contains(item.CategoryIdOfFirst))
                            {
                                item.PrinterId = 0;
                                item.PrinterIp = item.PrinterPort = null;
                            }
                        }
                        else
                        {
                            if (b.Contains(item.CategoryIdOfFirst))
                            {
                                item.PrinterId = printerConfig.OnlineId;
                                item.PrinterIp = printerConfig.PrinterIp;
                                item.PrinterPort = printerConfig.Port.ToString();
                            }
                        }
                    }

                    // The window closes only after a successful save; on failure it stays open.
                    ExitExecute();
                }, info, state, DispatcherPriority.Normal);
            }, ids, ThreadPriority.Normal);
        }

        /// <summary>
        /// Reads Exiting once into a local before invoking it; nothing happens when no handler is
        /// set.
        /// </summary>
        private void ExitExecute()
        {
            var exiting = this.Exiting;
            if (exiting != null) exiting();
        }

        public Action Exiting { get; set; }
    }
}
