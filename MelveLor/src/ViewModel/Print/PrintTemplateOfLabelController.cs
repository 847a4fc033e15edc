/*
 * Backs the editor for one label print template type. Init builds fixed sample label data, and the
 * Loaded handler turns it into a PageInfoOfLabel on a worker thread. Back on the UI thread it
 * wraps the layout in a TemplateOfLabel preview and selects the page for editing. Clicking in the
 * preview sets DisplayDataContext to the clicked element's DataContext, and each change of that
 * selection swaps Display to the page or block settings view. Users can add custom text blocks
 * keyed "Custom" plus a number and can delete only those; both edits rebuild the preview. Print
 * hands the layout to the print builder, and Save stores it under the type off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.Frame.Mvvm;
using System.Windows;
using Selvania.Interfaces;
using Selvania.Model;
using MelveLor.View.Print.Templates;
using System.Linq;

namespace MelveLor.ViewModel.Print
{
    /// <summary>
    /// 标签打印模板设置控制类
    /// </summary>
    internal sealed class PrintTemplateOfLabelController : ViewModelBase<object>
    {
        private FrameworkElement display;
        /// <summary>
        /// The preview control; its setter moves the MouseDown handler from the old preview to the
        /// new one, so only the current preview drives selection.
        /// </summary>
        private TemplateOfLabel template;
        private PageInfoOfLabel pageInfo;
        /// <summary>
        /// The current selection, either the page or one of its BlockInfoOfLabel blocks; changing
        /// it swaps the settings view.
        /// </summary>
        private object displayDataContext;
        private PrinterTemplateType type;
        /// <summary>
        /// Sample label data, created once in the constructor and reused on every load.
        /// </summary>
        private LabelTemplateData ltd;

        public PrintTemplateOfLabelController(PrinterTemplateType type)
        {
            this.type = type;
            Init();
        }

        public ICommand PrintCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public ICommand RefreshCommand { get; private set; }

        public ICommand CustomCommand { get; private set; }

        public ICommand DeleteCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            PrintCommand = new DelegateCommand(obj => PrintExecute());
            SaveCommand = new DelegateCommand(obj => SaveExecute());
            RefreshCommand = new DelegateCommand(obj => RefreshExecute());
            CustomCommand = new DelegateCommand(obj => CustomExecute());
            // Unlike the other commands, Delete receives its parameter directly and is enabled
            // only through CanDeleteExecute.
            DeleteCommand = new DelegateCommand(DeleteExecute, CanDeleteExecute);
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            bool is_default = obj.ToObject<bool>();
            ILoading loading = Global.Ioc<ILoading>();
            loading.Show();

            ThreadHelper.CreateThread(() =>
            {
                try
                {
                    // The Loaded parameter converted to bool is passed as is_default to
                    // ToTemplate.
                    PageInfo = ltd.ToTemplate(type, is_default);
                }
                finally
                {          
                    DispatcherHelper.Invoke(() =>
                    {
                        // A cancelled overlay leaves the preview and selection untouched and is
                        // not closed here.
                        if (loading.IsCanceled) return;

                        loading.Close();
                        // A new preview is built from the layout; the Template setter hooks its
                        // click handler.
                        Template = new TemplateOfLabel(PageInfo);
                        // Selecting the page opens the page settings view through
                        // OnDisplayDataContextChanged.
                        DisplayDataContext = PageInfo;
                    });
                }
            });
        }

        private void PrintExecute()
        {
            if (PageInfo == null)
            {
                PromptHelper.Show("", 1000);
            }
            else
            {
                IPrintBuilder builder = Global.Ioc<IPrintBuilder>();
                builder.PageInfoOfLabel = PageInfo;
                builder.PrinterTemplateType = type;
                builder.CanRecord = false;
                builder.Print();
            }
        }

        private void SaveExecute()
        {
            // Saving is refused with a prompt until a layout exists.
            if (PageInfo == null)
            {
                PromptHelper.Show("", 1000);
                return;
            }

            ILoading loading = Global.Ioc<ILoading>();
            loading.Show();

            ThreadHelper.CreateThread(() =>
            {
                ResultInfo<bool> result = PageInfo.SaveTemplate(type);

                DispatcherHelper.Invoke(() =>
                {
                    if (loading.IsCanceled) return;

                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg, 1000);
                        return;
                    }
                    // The success prompt shows only when the overlay was not cancelled and the
                    // result reports success.
                    PromptHelper.Show("", 1000);
                });
            });
        }

        private void RefreshExecute()
        {
            DispatcherHelper.RunInBackground(new DelegateInfo()
            {
                Name = "刷新打印模板",
                Task = new Action(() =>
                {
                    // A fresh preview is built from the same PageInfo, so added or removed blocks
                    // appear; the setter unhooks the old preview's click handler.
                    Template = new TemplateOfLabel(PageInfo);
                })
            }, true);
        }

        private void CustomExecute()
        {
            IInputText inputText = Global.Ioc<IInputText>();
            inputText.Label = "请输入自定义字段";
            inputText.Confirmed = ConfirmOfCustom;
            inputText.Show();
        }

        /// <summary>
        /// Delete is allowed only when the selection is a block found in PageInfo.Blocks under a
        /// key starting with "Custom", so blocks that come with the template cannot be removed.
        /// </summary>
        private bool CanDeleteExecute(object arg)
        {
            if (PageInfo == null) return false;

            BlockInfoOfLabel info = DisplayDataContext as BlockInfoOfLabel;
            if (info != null)
            {
                foreach (var pair in PageInfo.Blocks)
                {
                    if (pair.Value != info) continue;

                    // The first entry whose value matches the selection decides the answer.
                    return pair.Key.StartsWith("Custom");
                }
            }
            return false;
        }

        /// <summary>
        /// Looks up the selected block's key, removes that entry, moves the selection back to the
        /// page and rebuilds the preview; it relies on CanDeleteExecute having found a matching
        /// key.
        /// </summary>
        private void DeleteExecute(object obj)
        {
            BlockInfoOfLabel info = DisplayDataContext as BlockInfoOfLabel;
            string key = null;

            foreach (var pair in PageInfo.Blocks)
            {
                if (pair.Value != info) continue;
                key = pair.Key;
                break;
            }

            PageInfo.Blocks.Remove(key);
            DisplayDataContext = PageInfo;
            RefreshExecute();
        }

        private void Init()
        {
            ltd = new LabelTemplateData() 
            {
                ShopName = Global.Setting.User.Shop.Name,
                NumberOfDishes = "1/1",
                Title = "原味奶茶",
                Taste = new List<string>()
                {
                    "大杯",
                    "少冰",
                    "微糖"
                },
                UnitPrice = 18,
                UnitPriceOfMember = 12,
                TotalPrice = 18,
                SerialNo = "A019",
                OrderNo = "0143",
                TableNo = "2",
                Phone = Global.Setting.User.Shop.Phone,
                OrderTime = DateTime.Now,
                Address = Global.Setting.User.Shop.FullAddress,
                ShelfLife = "12小时",
                ProductionDate = DateTime.Now,
                ProductionAddress = "示例市示例区示例街3号",
                Barcode = "1234567890123",
                Specs = "红色,XL"
            };
        }

        private void Template_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The DataContext of the element actually clicked becomes the selection, so clicking a
            // block's content selects that block.
            DisplayDataContext = (e.OriginalSource as FrameworkElement).DataContext;
        }

        /// <summary>
        /// A selection that is neither the page nor a block leaves the current settings view in
        /// place.
        /// </summary>
        private void OnDisplayDataContextChanged()
        {
            PageInfoOfLabel info = DisplayDataContext as PageInfoOfLabel;
            if (info != null)
            {
                Display = new View.Print.PrintTemplateSetting.SettingOfPageInfoOfLabel(info);
                return;
            }

            BlockInfoOfLabel blockInfo = DisplayDataContext as BlockInfoOfLabel;
            if (blockInfo != null)
            {
                Display = new View.Print.PrintTemplateSetting.SettingOfBlockInfoOfLabel(blockInfo);
                return;
            }
        }

        private void ConfirmOfCustom(string text)
        {
            // The new number starts at the count of Custom keys plus one and moves up past numbers
            // already taken: with Custom1 and Custom3, count is 2, Custom3 exists so count becomes
            // 3, and the new key is Custom4.
            int count = PageInfo.Blocks.Keys.Where(q => q.StartsWith("Custom")).Count();
            while (PageInfo.Blocks.ContainsKey("Custom" + (count + 1).ToString())) count++;
            BlockInfoOfLabel block = new BlockInfoOfLabel()
            {
                Text = text
            };
            PageInfo.Blocks.Add("Custom" + (count + 1).ToString(), block);
            // The new block becomes the selection, so its settings view opens straight away.
            DisplayDataContext = block;
            RefreshExecute();
        }

        public FrameworkElement Display
        {
            get { return display; }
            set { this.Set(ref display, value, p => p.Display); }
        }

        public TemplateOfLabel Template
        {
            get { return template; }
            set
            {
                var old = template;
                // Handlers are moved only when Set reports that the value really changed.
                if (this.Set(ref template, value, p => p.Template))
                {
                    if (old != null)
                        old.MouseDown -= Template_MouseDown;
                    if (value != null)
                        value.MouseDown += Template_MouseDown;
                }
            }
        }

        public PageInfoOfLabel PageInfo
        {
            get { return pageInfo; }
            set { this.Set(ref pageInfo, value, p => p.PageInfo); }
        }

        public object DisplayDataContext
        {
            get { return displayDataContext; }
            // The settings view is rebuilt only when Set reports a change, so selecting the same
            // element again keeps the current view.
            set { if (this.Set(ref displayDataContext, value, p => p.DisplayDataContext)) OnDisplayDataContextChanged(); }
        }
    }
}
