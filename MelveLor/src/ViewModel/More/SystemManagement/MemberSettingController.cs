/*
 * Lets the user toggle two member settings, automatic member-id generation and disabling manual
 * input, and keeps two view-model properties in step with the stored user configuration.
 * LoadedExecute reads both values from IUserManager. SwitchCommand passes a switch code, and
 * SwitchExecute routes that code to the matching toggle method. Each toggle computes the flipped
 * value and shows a loading panel. It then writes the value through LoginService with the session
 * token inside ThreadHelper.CreateThread. The dispatcher callback closes the panel and assigns the
 * new value only when the write succeeded.
 */
using System.Windows.Input;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;

namespace MelveLor.ViewModel.More.SystemManagement
{
    /// <summary>
    /// 会员设置控制器
    /// </summary>
    internal sealed class MemberSettingController : ViewModelBase<object>
    {
        #region 指令
        /// <summary>
        /// 开关指令
        /// </summary>
        public ICommand SwitchCommand { get; private set; }
        protected override void InitCommand()
        {
            base.InitCommand();

            //修改开关
            SwitchCommand = new DelegateCommand(obj => SwitchExecute(obj));
        } 
        #endregion

        #region 事件
        /// <summary>
        /// 加载事件
        /// </summary>
        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);

            //读取设置
            var config = Global.Ioc<IUserManager>();
            // Section and key are both the switch code, which is the same pair the toggle methods
            // pass to LoginService, so the loaded state reflects what they write.
            SwitchOfAutomaticallyGenerateMemberId = config.GetUserConfigIsEnable("AutomaticallyGenerateMemberId", "AutomaticallyGenerateMemberId", false);
            SwitchOfDisableManualInput = config.GetUserConfigIsEnable("DisableManualInput", "DisableManualInput", false);
        }
        /// <summary>
        /// 开关切换
        /// </summary>
        private void SwitchExecute(object obj)
        {
            // A parameter that is not a string becomes null here and lands in the default branch.
            var code = obj as string;
            switch (code)
            {
                case "AutomaticallyGenerateMemberId":
                    SwitchOfAutomaticallyGenerateMemberIdChanging();
                    break;
                case "DisableManualInput":
                    SwitchOfDisableManualInputChanging();
                    break;
                default:
                    // An unknown or null code only produces a prompt with the code appended, and
                    // no setting changes.
                    PromptHelper.Show("@开发者：无此开关" + obj);
                    break;
            }
        }
        #endregion

        #region 功能
        /// <summary>
        /// 自动分配切换
        /// </summary>
        private void SwitchOfAutomaticallyGenerateMemberIdChanging()
        {
            // The target is fixed before the worker starts. A switch that is currently off yields
            // true, so the server is asked to enable it, while the visible value stays off until
            // the write succeeds.
            var target = !SwitchOfAutomaticallyGenerateMemberId;
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                //更改开关
                var result = LoginService.UpdateUserConfigIsEnable(Global.Setting.Token, "AutomaticallyGenerateMemberId", "AutomaticallyGenerateMemberId", target);
                DispatcherHelper.Invoke(() =>
                {
                    // If the user cancelled the loading panel, the finished call's result is
                    // dropped: no prompt appears and the property keeps its old value.
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                    PromptHelper.Show();
                    // Assigning only after a successful result means a failed write leaves the
                    // switch showing its previous state, and the prompt carries the returned
                    // message instead.
                    SwitchOfAutomaticallyGenerateMemberId = target;
                });
            });
        }
        /// <summary>
        /// 添加禁用修改会员开关切换
        /// </summary>
        private void SwitchOfDisableManualInputChanging()
        {
            // Follows the same flow as the automatic-id toggle, but writes under the
            // DisableManualInput code.
            var target = !SwitchOfDisableManualInput;
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                //更改开关
                var result = LoginService.UpdateUserConfigIsEnable(Global.Setting.Token, "DisableManualInput", "DisableManualInput", target);
                DispatcherHelper.Invoke(() =>
                {
                    if (loading.IsCanceled) return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg);
                        return;
                    }
                    PromptHelper.Show();
                    SwitchOfDisableManualInput = target;
                });
            });
        }
        #endregion
        #region Properties
        /// <summary>
        /// 自动分配开关
        /// </summary>
        public bool SwitchOfAutomaticallyGenerateMemberId
        {
            get { return switchOfAutomaticallyGenerateMemberId; }
            // The setter goes through the base Set helper with a selector that names this
            // property; both switches here share this pattern.
            set { this.Set(ref switchOfAutomaticallyGenerateMemberId, value, q => q.SwitchOfAutomaticallyGenerateMemberId, true); }
        }
        private bool switchOfAutomaticallyGenerateMemberId;

        /// <summary>
        /// 添加禁用修改会员开关
        /// </summary>
        public bool SwitchOfDisableManualInput
        {
            get { return switchOfDisableManualInput; }
            set { this.Set(ref switchOfDisableManualInput, value, q => q.SwitchOfDisableManualInput, true); }
        }
        private bool switchOfDisableManualInput; 
        #endregion
    }
}
