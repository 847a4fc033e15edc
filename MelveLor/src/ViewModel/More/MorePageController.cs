/*
 * Backs the "More" page. Command parameters from the view choose what to show: either a name is
 * handed to the app's navigation service, or a module is resolved from the IoC container and
 * placed in Display. Display owns what it shows: whenever it changes, the previous value is
 * disposed if it implements IDisposable, and Reload clears it the same way. The other commands
 * delegate to the mini menu service, send an empty print job, or open the renewal window unless
 * the shop already has version 5.
 */
using MelveLor.View.Controls;
using MelveLor.View.More;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using System;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Input;

namespace MelveLor.ViewModel.More
{
    /// <summary>
    /// 更多界面
    /// </summary>
    sealed class MorePageController : ViewModelBase<object>, IMorePageViewModel
    {
        /// <summary>
        /// 菜单命令
        /// </summary>
        public ICommand MenuCommand { private set; get; }

        /// <summary>
        /// 显示命令
        /// </summary>
        public ICommand DisplayCommand { private set; get; }

        /// <summary>
        /// 后台管理命令
        /// </summary>
        public ICommand BackstageCommand { private set; get; }

        /// <summary>
        /// 同步命令
        /// </summary>
        public ICommand SyncCommand { private set; get; }

        /// <summary>
        /// 钱箱命令
        /// </summary>
        public ICommand CashBoxCommand { private set; get; }

        /// <summary>
        /// 更新费用命令
        /// </summary>
        public ICommand RenewalFeeCommand { private set; get; }

        /// <summary>
        /// 初始化命令
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
            MenuCommand = new DelegateCommand(MenuExecute);
            DisplayCommand = new DelegateCommand(DisplayExecute);
            BackstageCommand = new DelegateCommand(BackstageExecute);
            SyncCommand = new DelegateCommand(SyncExecute);
            CashBoxCommand = new DelegateCommand(CashBoxExecute);
            RenewalFeeCommand = new DelegateCommand(RenewalFeeExecute);
        }

        /// <summary>
        /// The command parameter is expected to be a string name and is passed on unchanged to
        /// IAppIndex.Display, so a non-string parameter arrives there as null.
        /// </summary>
        private void MenuExecute(object obj)
        {
            var name = obj as string;
            Global.Ioc<IAppIndex>().Display(name);
        }

        private void DisplayExecute(object obj)
        {
            var name = obj as string;
            object ctrl = null;
            // Each recognised name resolves its module from the container; the result is held as
            // object so any module type can be shown.
            switch (name)
            {
                case "我的店铺":
                    ctrl = Global.Ioc<IShopInfoModule>();
                    break;
                case "软件更新":
                    ctrl = Global.Ioc<IUpdateModule>();
                    break;
                case "快捷键设置":
                    ctrl = Global.Ioc<IHotKeyModule>();
                    break;
                case "接单记录":
                    ctrl = Global.Ioc<IOrderNoticeRecardModule>();
                    break;
                case "错误记录":
                    ctrl = Global.Ioc<IErrorModule>();
                    break;
                case "标签打印":
                    ctrl = Global.Ioc<IPrintLabelModule>();
                    break;
                case "打印记录":
                    ctrl = Global.Ioc<IPrintRecordModule>();
                    break;
                // Unrecognised or null names return here, leaving the current Display untouched
                // and undisposed.
                default:
                    return;
            }
            // A WPF element can have only one logical parent, so a module instance that is still
            // attached elsewhere is detached through TreeHelper before being shown here.
            var element = ctrl as UIElement;
            if (element != null && LogicalTreeHelper.GetParent(element) != null)
                TreeHelper.Remove(element);
            // Assigning a different instance makes the Display setter dispose the module shown
            // before it.
            Display = ctrl;
        }

        private void BackstageExecute(object obj)
        {
            Global.Ioc<IMenuItemMini>().OpenBackstage();
        }

        private void SyncExecute(object obj)
        {
            Global.Ioc<IMenuItemMini>().Sync();
        }

        private void CashBoxExecute(object obj)
        {
            // Prints a PrintDocument that has no PrintPage handler, so the job sent to the default
            // printer carries no drawn content; StandardPrintController is set explicitly as the
            // job's controller.
            PrintDocument pd = new PrintDocument();
            pd.PrintController = new StandardPrintController();
            pd.Print();
        }

        private void RenewalFeeExecute(object obj)
        {
            // Version 5 shops get a short prompt and no renewal window; every other version opens
            // the IRenewalFeeModule.
            if (Global.Setting.User.Shop.VersionId == 5)
            {
                PromptHelper.Show("至尊版无需续费！", 1000);
                return;
            }
            var ctrl = Global.Ioc<IRenewalFeeModule>();
            ctrl.Show();
        }

        /// <summary>
        /// 重载界面
        /// </summary>
        public void Reload()
        {
            // Clearing Display disposes the module currently shown, if it is IDisposable, so the
            // next DisplayCommand starts from a fresh assignment.
            Display = null;
        }

        private object display;

        /// <summary>
        /// 显示的控件
        /// </summary>
        public object Display
        {
            set
            {
                // The old value is captured before Set replaces the field, and it is disposed only
                // when Set reports a real change, so re-assigning the same instance leaves it
                // alive.
                var old = display;
                if (Set(ref display, value, () => Display))
                {
                    var dispose = old as IDisposable;
                    if (dispose != null)
                        dispose.Dispose();
                }
            }
            get
            {
                return display;
            }
        }
    }
}
