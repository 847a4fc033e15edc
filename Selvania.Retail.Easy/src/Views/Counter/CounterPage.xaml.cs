/*
 * Cashier page that owns a CounterPageController. LoadOrder, Reset and Settled go to the
 * controller, and each also updates the secondary screen when one is configured. Keys reach
 * controller commands in three ways: arrow and Delete keys in OnPreviewKeyDown, configured hot
 * keys installed as InputBindings while the page is visible, and single unmodified characters
 * typed into an empty search box. Bindings are rebuilt each time the page becomes visible. When it
 * is hidden they are cleared and the order is reset.
 */
#region

using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Retail.Easy.ViewModels.Counter;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace Selvania.Retail.Easy.Views.Counter
{
    /// <summary>
    ///     CounterPage.xaml 的交互逻辑
    /// </summary>
    public sealed partial class CounterPage : UserControl, ICounter
    {
        /// <summary>
        /// Backing field for the static Instance, which creates one shared page on first access.
        /// </summary>
        private static CounterPage instance;
        private CounterPageController controller;

        public CounterPage()
        {
            InitializeComponent();
            //绑定ViewModel;
            controller = new CounterPageController();
            controller.Attach(this);
            IsVisibleChanged += OnIsVisibleChanged;
            // NavCommand is run with a null argument only after the control has loaded, not in the
            // constructor.
            this.ExecuteWhenLoaded(() =>
            {
                //默认页面切换至收银
                controller.NavCommand.Execute(null);
            });
        }
        //加载桌台信息
        public void LoadTable(CateringTable table)
        {
        }
        //初始化订单
        public void LoadOrder(SettleOfOrder order = null)
        {
            // Reset runs first so both screens are cleared before the controller takes the new
            // order. The secondary screen then receives controller.Order rather than the argument,
            // which may be null.
            Reset();
            controller.LoadOrder(order);
            //副显
            if (Global.Setting.HasSecondaryScreen) Global.Ioc<ISecondaryScreen>().LoadOrder(controller.Order);
        }
        //重置
        public void Reset()
        {
            controller.Reset();
            //副显
            if (Global.Setting.HasSecondaryScreen) Global.Ioc<ISecondaryScreen>().Reset();
        }
        //结账
        public void Settled()
        {
            // After settling, the secondary screen is reset instead of being reloaded with the
            // finished order.
            controller.Settled();
            //副显
            if (Global.Setting.HasSecondaryScreen) Global.Ioc<ISecondaryScreen>().Reset();
        }
        //清空时或从输入域detach时 移除快捷键绑定 减少不必要的消耗
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the page drops the current order through Reset as well as removing every key
            // binding. Bindings come back only when it is shown again.
            if ((bool)e.NewValue) AddHotKeysBindings();
            else
            {
                Reset();
                InputBindings.Clear();
            }
        }
        private void Input_Search_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //先处理无文本时 数字键盘的行为
            if (!String.IsNullOrEmpty((sender as TextBox).Text)) return;
            // Input of more than one character at once is ignored.
            if (e.Text.Length > 1) return;
            // Matches an enabled hot key with no modifier whose Key string equals the typed text
            // exactly. A "+" typed into the empty box matches only a hot key whose Key is
            // literally "+".
            var hotKey = Global.Setting.HotKeys.FirstOrDefault(q => q.IsEnabled && String.IsNullOrEmpty(q.ModifierKeys) && q.Key == e.Text);
            // The character is swallowed only when a command actually ran; otherwise it goes into
            // the box as normal.
            if (hotKey == null || !DealWithHotKey(hotKey.Name)) return;
            e.Handled = true;
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Being a preview handler, this sees keys before the focused child does. Up and Down
            // pass false and true to IndexCommand, Left and Right pass -1 and +1 to CountCommand.
            // A key is marked handled only when its command can execute, so otherwise it still
            // reaches the child control.
            switch (e.Key)
            {
                case Key.Up:
                    if (controller.IndexCommand.CanExecute(false))
                    {
                        controller.IndexCommand.Execute(false);
                        e.Handled = true;
                    }
                    break;
                case Key.Down:
                    if (controller.IndexCommand.CanExecute(true))
                    {
                        controller.IndexCommand.Execute(true);
                        e.Handled = true;
                    }
                    break;
                case Key.Left:
                    if (controller.CountCommand.CanExecute(-1))
                    {
                        controller.CountCommand.Execute(-1);
                        e.Handled = true;
                    }
                    break;
                case Key.Right:
                    if (controller.CountCommand.CanExecute(1))
                    {
                        controller.CountCommand.Execute(1);
                        e.Handled = true;
                    }
                    break;
                case Key.Delete:
                    if (controller.DeleteCommand.CanExecute(null))
                    {
                        controller.DeleteCommand.Execute(null);
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }
        //处理快捷键
        private bool DealWithHotKey(string name)
        {
            HotKeys hotKey;
            // Returns true only when a command was executed. Names that are not HotKeys members,
            // or whose command cannot execute, return false.
            if (!Enum.TryParse(name, out hotKey)) return false;
            switch (hotKey)
            {
                case HotKeys.PAY_BY_CASH:
                    if (controller.PayCommand.CanExecute("现金"))
                    {
                        controller.PayCommand.Execute("现金");
                        return true;
                    }
                    break;
                case HotKeys.PAY_BY_PREPAIDCARD:
                    if (controller.PayCommand.CanExecute("储值卡"))
                    {
                        controller.PayCommand.Execute("储值卡");
                        return true;
                    }
                    break;
                case HotKeys.PAY_BY_WECHAT:
                    // When online and WeChat payment is enabled in the user config, the method is
                    // "微信"; otherwise it falls back to "微信记账". It is worked out again on every key
                    // press.
                    var wxPay = !Global.IsOffline && Global.Setting.User.UserConfig.PayByWeChatIsEnabled ? "微信" : "微信记账";
                    if (controller.PayCommand.CanExecute(wxPay))
                    {
                        controller.PayCommand.Execute(wxPay);
                        return true;
                    }
                    break;
                case HotKeys.PAY_BY_ALIPAY:
                    // Same online-and-enabled choice as WeChat, between "支付宝" and "支付宝记账".
                    var aliPay = !Global.IsOffline && Global.Setting.User.UserConfig.PayByAlipayIsEnabled ? "支付宝" : "支付宝记账";
                    if (controller.PayCommand.CanExecute(aliPay))
                    {
                        controller.PayCommand.Execute(aliPay);
                        return true;
                    }
                    break;
                case HotKeys.SELECT_MEMBER:
                    if (controller.MemberCommand.CanExecute(null))
                    {
                        controller.MemberCommand.Execute(null);
                        return true;
                    }
                    break;
                case HotKeys.OPEN_CASHBOX:
                    if (controller.SettleController.CashBoxCommand.CanExecute(null))
                    {
                        controller.SettleController.CashBoxCommand.Execute(null);
                        return true;
                    }
                    break;
                case HotKeys.CONFIRMORDER_COUNT:
                    // Passes 0 to CountCommand, unlike the ±1 used by the arrow keys.
                    if (controller.CountCommand.CanExecute(0))
                    {
                        controller.CountCommand.Execute(0);
                        return true;
                    }
                    break;
                case HotKeys.PLACE_ORDER:
                    if (controller.PlaceOrderCommand.CanExecute(null))
                    {
                        controller.PlaceOrderCommand.Execute(null);
                        return true;
                    }
                    break;
                default:
                    return false;
            }
            return false;
        }
        //添加快捷键绑定
        private void AddHotKeysBindings()
        {
            // Clearing first keeps repeated visibility changes from stacking duplicate bindings.
            InputBindings.Clear();
            // Only enabled entries whose Key parses as a WPF Key are kept; the rest are skipped
            // without notice.
            var list = Global.Setting.HotKeys.Where(q =>
            {
                Key key;
                return q.IsEnabled && Enum.TryParse<Key>(q.Key, out key);
            }).ToList();
            foreach (var hotKey in list)
            {
                HotKeys key;
                // Entries whose Name is not a HotKeys member are skipped.
                if (!Enum.TryParse(hotKey.Name, out key))
                {
                    continue;
                }
                // ToKeyBinding reports failure through ResultInfo.IsSucc. A failed conversion
                // simply adds no binding.
                ResultInfo<KeyBinding> resultInfo = null;
                switch (key)
                {
                    case HotKeys.PAY_BY_CASH:
                        resultInfo = hotKey.ToKeyBinding(controller.PayCommand, "现金");
                        if (resultInfo.IsSucc) InputBindings.Add(resultInfo.Data);
                        break;
                    case HotKeys.PAY_BY_PREPAIDCARD:
                        resultInfo = hotKey.ToKeyBinding(controller.PayCommand, "储值卡");
                        if (resultInfo.IsSucc) InputBindings.Add(resultInfo.Data);
                        break;
                    case HotKeys.PAY_BY_WECHAT:
                        // The method string is fixed when the binding is built. It reflects the
                        // offline state and config at the time the page last became visible,
                        // whereas DealWithHotKey re-evaluates it on each press.
                        var _wechat = !Global.IsOffline && Global.Setting.User.UserConfig.PayByWeChatIsEnabled ? "微信" : "微信记账";
                        resultInfo = hotKey.ToKeyBinding(controller.PayCommand, _wechat);
                        if (resultInfo.IsSucc) InputBindings.Add(resultInfo.Data);
                        break;
                    case HotKeys.PAY_BY_ALIPAY:
                        var _aliPay = !Global.IsOffline && Global.Setting.User.UserConfig.PayByAlipayIsEnabled ? "支付宝" : "支付宝记账";
                        resultInfo = hotKey.ToKeyBinding(controller.PayCommand, _aliPay);
                        if (resultInfo.IsSucc) InputBindings.Add(resultInfo.Data);
                        break;
                    case HotKeys.SELECT_MEMBER:
                        resultInfo = hotKey.ToKeyBinding(controller.MemberCommand);
                        if (resultInfo.IsSucc) InputBindings.Add(resultInfo.Data);
                        break;
                    case HotKeys.OPEN_CASHBOX:
                        resultInfo = hotKey.ToKeyBinding(controller.SettleController.CashBoxCommand);
                        if (resultInfo.IsSucc) InputBindings.Add(resultInfo.Data);
                        break;
                    case HotKeys.CONFIRMORDER_COUNT:
                        // The bound parameter 0 matches what DealWithHotKey passes for the same
                        // hot key.
                        resultInfo = hotKey.ToKeyBinding(controller.CountCommand, 0);
                        if (resultInfo.IsSucc) InputBindings.Add(resultInfo.Data);
                        break;
                    case HotKeys.PLACE_ORDER:
                        resultInfo = hotKey.ToKeyBinding(controller.PlaceOrderCommand);
                        if (resultInfo.IsSucc) InputBindings.Add(resultInfo.Data);
                        break;
                    default:
                        break;
                }
            }
        }
        //获取数据上下文
        public SettleOfOrder Order => controller.Order;
        public CateringTable Table => null;
        //
        public static CounterPage Instance => instance ?? (instance = new CounterPage());
    }
}
