/*
 * Drives the print settings page by swapping the view in the content area and tracking which
 * template group is expanded. DisplayCommand takes a menu title string, disposes the current view
 * if it is disposable, and sets Display to the view for that title. The view is either a
 * printer-setting page for a module or a template editor for a ticket or label type. OpenCommand
 * takes a group title and expands at most one of three groups: counter, label and kitchen. Showing
 * any page collapses all three groups first. A clerk without the print-setting permission gets a
 * no-permission view for titles ending with "设置", while template titles still open.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Frame.Mvvm;
using Selvania.Model;
using Selvania.WPF.Controls;

namespace MelveLor.ViewModel.Print
{
    /// <summary>
    /// 打印设置与模板设置导航控制
    /// </summary>
    internal sealed class PrintMainController : ViewModelBase<object>
    {
        /// <summary>
        /// The view now shown in the content area; each DisplayCommand disposes it if it implements
        /// IDisposable and then replaces it.
        /// </summary>
        private FrameworkElement display;
        /// <summary>
        /// Expansion flags for the counter, label and kitchen template groups; OpenExecute sets
        /// each by its own comparison, so at most one is true at a time.
        /// </summary>
        private bool isOpendOfCounter;
        private bool isOpendOfLabel;
        private bool isOpendOfKitchen;

        public ICommand DisplayCommand { get; private set; }

        public ICommand OpenCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            // Both commands hand the command parameter, expected to be a title string, straight to
            // their handler.
            DisplayCommand = new DelegateCommand(obj => DisplayExecute(obj));
            OpenCommand = new DelegateCommand(obj => OpenExecute(obj));
        }

        private void DisplayExecute(object obj)
        {
            // Clearing every expansion flag first means choosing any page also collapses whichever
            // template group was open.
            IsOpendOfLabel = IsOpendOfKitchen = IsOpendOfCounter = false;

            string title = obj as string;
            (Display as IDisposable)?.Dispose();
            // The gate applies only to titles ending in "设置", the three printer-setting pages:
            // "前台设置" is blocked for a clerk lacking the permission, while "结账单" falls through to
            // the switch.
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfSystemManage.CanPrintSetting)
            {
                if (title.EndsWith("设置", StringComparison.Ordinal))
                {
                    Display = new WithoutPermission();
                    return;
                }
            } 
            // Each title maps to one view: the three setting titles to PrinterSetting with a
            // module, the ticket titles to PrintTemplateOfFront and the label titles to
            // PrintTemplateOfLabel, each given its template type; a title with no case leaves
            // Display as it was.
            switch (title)
            {
                case "前台设置": Display = new View.Print.PrinterSetting(PrinterModule.Counter); break;
                case "标签设置": Display = new View.Print.PrinterSetting(PrinterModule.Label); break;
                case "后厨设置": Display = new View.Print.PrinterSetting(PrinterModule.Kitchen); break;
                case "日报表":Display = new View.Print.PrintTemplateOfFront(PrinterTemplateType.DaySellDetailReport);break;
                case "结账单":Display = new View.Print.PrintTemplateOfFront(PrinterTemplateType.CheckOutTicket);break;
                case "预结单":Display = new View.Print.PrintTemplateOfFront(PrinterTemplateType.PreCheckOut);break;
                case "宾客单":Display = new View.Print.PrintTemplateOfFront(PrinterTemplateType.GuestTicket);break;
                case "充值小票":Display = new View.Print.PrintTemplateOfFront(PrinterTemplateType.TopUpTicket);break;
                case "小票总单":Display = new View.Print.PrintTemplateOfFront(PrinterTemplateType.PosDoc);break;
                case "外卖单":Display = new View.Print.PrintTemplateOfFront(PrinterTemplateType.TakeoutTicket);break;
                case "配送单":Display = new View.Print.PrintTemplateOfFront(PrinterTemplateType.DistributionTicket);break;
                case "厨打单":Display = new View.Print.PrintTemplateOfFront(PrinterTemplateType.KitchenDoc);break;
                case "换台单":Display = new View.Print.PrintTemplateOfFront(PrinterTemplateType.ChangeTableTicket);break;
                case "餐饮标签":Display = new View.Print.PrintTemplateOfLabel(PrinterTemplateType.Label);break;
                case "奶茶标签":Display = new View.Print.PrintTemplateOfLabel(PrinterTemplateType.MilkTeaLable);break;
                case "标签A":Display = new View.Print.PrintTemplateOfLabel(PrinterTemplateType.Label_A);break;
                case "标签B":Display = new View.Print.PrintTemplateOfLabel(PrinterTemplateType.Label_B);break;
                case "标签C":Display = new View.Print.PrintTemplateOfLabel(PrinterTemplateType.Label_C);break;
                case "标签D":Display = new View.Print.PrintTemplateOfLabel(PrinterTemplateType.Label_D);break;
            }
        }

        private void OpenExecute(object obj)
        {
            string title = obj as string;
            // A title matching none of the three closes every group; opening one group closes the
            // other two.
            IsOpendOfCounter = title == "前台模板";
            IsOpendOfLabel = title == "标签模板";
            IsOpendOfKitchen = title == "后厨模板";
        }

        /// <summary>
        /// Display, like the flags below, raises change notification through Set so the bound view
        /// updates.
        /// </summary>
        public FrameworkElement Display
        {
            get { return display; }
            set { this.Set(ref display, value, p => p.Display); }
        }

        public bool IsOpendOfCounter
        {
            get { return isOpendOfCounter; }
            set { this.Set(ref isOpendOfCounter, value, p => p.IsOpendOfCounter); }
        }

        public bool IsOpendOfLabel
        {
            get { return isOpendOfLabel; }
            set { this.Set(ref isOpendOfLabel, value, p => p.IsOpendOfLabel); }
        }

        public bool IsOpendOfKitchen
        {
            get { return isOpendOfKitchen; }
            set { this.Set(ref isOpendOfKitchen, value, p => p.IsOpendOfKitchen); }
        }
    }
}
