/*
 * Shows the settlement popup. It builds the list of payment methods from the user's payment
 * config, sizes its border to the window, and turns configured hotkeys into key bindings and
 * single-key shortcuts that run the view model's commands. The view model from the Ioc container
 * owns the payment collection and the commands; this view fills that collection and renames its
 * entries. A snapshot of the config, the offline state and the WeChat/Alipay switches is taken on
 * each full load and compared on every LoadOrder, so the list is rebuilt or only renamed when
 * those change.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MelveLor.View.Counter
{
    /// <summary>
    /// SettlementPageIPadStyle.xaml 的交互逻辑
    /// </summary>
    public sealed partial class SettlementPageIPadStyle : UserControl, ISettle
    {
        /// <summary>
        /// Random per-instance id used as the Name of each background size-calculation task.
        /// </summary>
        private string guid;
        /// <summary>
        /// Resolved from the Ioc container; owns PaymentMethods, the pay, search, cash-box and
        /// settle commands, and the current member.
        /// </summary>
        private ISettleViewModel controller;
        /// <summary>
        /// TuuPle【配置】:配置;离线状态;是否开启微信;是否开启支付宝记账
        /// </summary>
        private Tuple<UserModuleConfigOnline, bool, bool, bool> tuuple_status;

        public SettlementPageIPadStyle()
        {
            InitializeComponent();

            // The view model is resolved and attached before Init runs, since LoadPaymentMethods
            // inside Init reads and fills its PaymentMethods collection.
            controller = Global.Ioc<ISettleViewModel>();
            controller.Attach(this);

            // Assigned before Init so any size task scheduled from there already carries this
            // instance's id.
            guid = Guid.NewGuid().ToString();
            Init();
        }
        /// <summary>
        /// 加载订单
        /// </summary>
        public void LoadOrder(SettleOfOrder order)
        {
            // Brings the payment list in line with the current config and switches first, so the
            // order is loaded against an up-to-date set of methods.
            CheckToUpdatePaymentMethods();
            controller.LoadOrder(order);
        }
        public void Reset()
        {
            controller.Reset();
        }
        #region 界面切换
        /// <summary>
        /// 显示
        /// </summary>
        public void Show()
        {
            // Returns early when already hosted, so the layer is never added twice and BeginSettle
            // is not repeated.
            if (Parent != null) return;
            // Clearing the amount box raises TextChanged, but null text fails to parse, so
            // ChangedPaymentMoneyA is not called with a stale amount.
            input_pay.Text = null;
            controller.BeginSettle();
            Global.Ioc<IAppMain>().AddLay(this);
        }
        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            // Only a control that is currently hosted ends settlement, so a second Close does
            // nothing.
            if (Parent == null) return;
            controller.EndSettle();
            Global.Ioc<IAppMain>().RemoveLay(this);
        }
        #endregion
        #region 初始化
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Size is computed once the control has loaded and again on every size change.
            this.ExecuteWhenLoaded(BeginCalculateSize);
            SizeChanged += OnSizeChanged;
            // Key bindings exist only while the page is visible; see OnIsVisibleChanged.
            IsVisibleChanged += OnIsVisibleChanged;

            // Builds the initial payment list and the status snapshot that
            // CheckToUpdatePaymentMethods later compares against.
            LoadPaymentMethods();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            BeginCalculateSize();
        }
        /// <summary>
        /// 开始计算大小
        /// </summary>
        private void BeginCalculateSize()
        {
            // Schedules CalculateSize through DispatcherHelper, tagged with this instance's guid,
            // instead of running it inline.
            DispatcherHelper.RunInBackground(new DelegateInfo
            {
                Name = guid,
                Task = new Action(CalculateSize)
            }, true);
        }
        /// <summary>
        /// 计算大小
        /// </summary>
        private void CalculateSize()
        {
            // Within 50 pixels of 1024x750 in both directions, the border fills the control with
            // square corners. For example, 1000x760 gives a 1000x760 border, while 1280x800 (width
            // off by 256) falls back to a fixed 1024x750 with corners rounded by 10.
            if (Math.Abs(ActualWidth - 1024) <= 50 && Math.Abs(ActualHeight - 750) <= 50)
            {
                //小于50像素差满足要求
                border.Width = ActualWidth;
                border.Height = ActualHeight;
                border.CornerRadius = new CornerRadius(0);
            }
            else
            {
                //其余情况使用固定大小
                border.Width = 1024;
                border.Height = 750;
                border.CornerRadius = new CornerRadius(10);
            }
        }
        /// <summary>
        /// 关闭界面按钮点击
        /// </summary>
        private void Button_Back_Click(object sender, RoutedEventArgs e)
        {
            // Goes through Close, so EndSettle runs and the layer is removed only if the page is
            // hosted.
            Close();
        }
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue true means the page just became visible, so bindings are rebuilt from the
            // current hotkey settings; on hide, every input binding is removed.
            if ((bool)e.NewValue) AddHotKeysBindings();
            else InputBindings.Clear();
        }


        /// <summary>
        /// 获得支付方式
        /// </summary>
        private void LoadPaymentMethods(UserModuleConfigOnline detail = null)
        {
            // The collection belongs to the view model and is cleared and refilled in place, so
            // anything bound to it sees the new entries.
            ObservableCollection<PaymentInfo> result = controller.PaymentMethods;
            result.Clear();
            //创建图片
            var imageOfCash = GetImageAndMargin("现金");
            var imageOfStatedCard = GetImageAndMargin("储值卡");
            var imageOfScanCode = GetImageAndMargin("扫码支付");
            var imageOfWeChat = GetImageAndMargin("微信");
            var imageOfAlipay = GetImageAndMargin("支付宝");
            var imageOfBankCard = GetImageAndMargin("银行卡");
            var imageOfKouBei = GetImageAndMargin("口碑");
            var imageOfShanHui = GetImageAndMargin("闪惠");
            var imageOfMeiTuan = GetImageAndMargin("美团");
            var imageOfCoupon = GetImageAndMargin("优惠券");
            var imageOfCredit = GetImageAndMargin("赊账");
            //配置对象
            PaymentPattern pattern = null;
            // With no argument the config is fetched from the user manager;
            // CheckToUpdatePaymentMethods passes in the one it already fetched.
            if (detail == null) detail = Global.Ioc<IUserManager>().GetUserConfigDetail("CashPaymentMethod", "CashPaymentMethodConfig");
            // A missing, disabled or empty config falls back to a default PaymentPattern instead
            // of being deserialized.
            if (detail == null || !detail.IsEnabled || string.IsNullOrEmpty(detail.Value)) pattern = new PaymentPattern();
            else pattern = JsonConvert.DeserializeObject<PaymentPattern>(detail.Value);
            // Taken before the entries are built, so the names chosen below and later comparisons
            // use the same offline state and switch values.
            tuuple_status = new Tuple<UserModuleConfigOnline, bool, bool, bool>(detail, Global.IsOffline, Global.Setting.User.UserConfig.PayByWeChatIsEnabled, Global.Setting.User.UserConfig.PayByAlipayIsEnabled);
            //根据通用的支付方式返回对应项
            if (pattern.p_cashpay)
            {
                result.Add(new PaymentInfo
                {
                    Name = "现金",
                    Image = imageOfCash.Item1,
                    MarginOfImage = imageOfCash.Item2,
                });
            }
            if (pattern.p_cardpay)
            {
                result.Add(new PaymentInfo
                {
                    Name = "储值卡",
                    Image = imageOfStatedCard.Item1,
                    MarginOfImage = imageOfStatedCard.Item2,
                });
            }
            if (pattern.p_scanpay)
            {
                result.Add(new PaymentInfo
                {
                    Name = "扫码支付",
                    Image = imageOfScanCode.Item1,
                    MarginOfImage = imageOfScanCode.Item2,
                });
            }
            if (pattern.p_weChatpay)
            {
                // Offline, or with WeChat payment switched off, the entry gets the bookkeeping
                // name 微信记账; only online with the switch on gives 微信. UpdatePaymentMethods and the
                // hotkey code use the same rule, so the names keep matching.
                result.Add(new PaymentInfo
                {
                    Name = (tuuple_status.Item2 || !tuuple_status.Item3) ? "微信记账" : "微信",
                    Image = imageOfWeChat.Item1,
                    MarginOfImage = imageOfWeChat.Item2,
                });
            }
            if (pattern.p_alipay)
            {
                // Same rule as WeChat, driven by the Alipay switch in Item4.
                result.Add(new PaymentInfo
                {
                    Name = (tuuple_status.Item2 || !tuuple_status.Item4) ? "支付宝记账" : "支付宝",
                    Image = imageOfAlipay.Item1,
                    MarginOfImage = imageOfAlipay.Item2,
                });
            }
            if (pattern.p_bank)
            {
                result.Add(new PaymentInfo
                {
                    Name = "银行卡",
                    Image = imageOfBankCard.Item1,
                    MarginOfImage = imageOfBankCard.Item2,
                });
            }
            if (pattern.p_koubei)
            {
                result.Add(new PaymentInfo
                {
                    Name = "口碑",
                    Image = imageOfKouBei.Item1,
                    MarginOfImage = imageOfKouBei.Item2,
                });
            }
            if (pattern.p_meituan55)
            {
                result.Add(new PaymentInfo
                {
                    Name = "闪惠",
                    Image = imageOfShanHui.Item1,
                    MarginOfImage = imageOfShanHui.Item2,
                });
            }
            if (pattern.p_meituan)
            {
                result.Add(new PaymentInfo
                {
                    Name = "美团",
                    Image = imageOfMeiTuan.Item1,
                    MarginOfImage = imageOfMeiTuan.Item2,
                });
            }
            if (pattern.p_coupon)
            {
                result.Add(new PaymentInfo
                {
                    Name = "优惠券",
                    Image = imageOfCoupon.Item1,
                    MarginOfImage = imageOfCoupon.Item2,
                });
            }
            if (pattern.p_shezhang)
            {
                result.Add(new PaymentInfo
                {
                    Name = "赊账",
                    Image = imageOfCredit.Item1,
                    MarginOfImage = imageOfCredit.Item2,
                });
            }
            //根据自定义配置
            if (pattern.c_custorm_payment != null)
            {
                // Custom methods follow the fixed ones in config order; disabled entries are
                // skipped.
                foreach (var number in pattern.c_custorm_payment)
                {
                    if (!number.enable) continue;
                    Tuple<BitmapImage, Thickness> tuuple = null;
                    string key;
                    // The icon key picks one of the built-in images; any other key gets
                    // GetImageAndMargin(null), which means no image and a zero margin.
                    switch (key = number.icon)
                    {
                        case "xe636;": tuuple = imageOfScanCode; break;
                        case "xe607;": tuuple = imageOfCoupon; break;
                        case "xe61a;": tuuple = imageOfMeiTuan; break;
                        case "xe65f;": tuuple = imageOfKouBei; break;
                        case "xe600;": tuuple = imageOfShanHui; break;
                        case "xe627;": tuuple = imageOfBankCard; break;
                        default: tuuple = GetImageAndMargin(null); break;
                    }
                    // The display name is taken as-is from the custom config entry.
                    result.Add(new PaymentInfo
                    {
                        Name = number.name,
                        Image = tuuple.Item1,
                        MarginOfImage = tuuple.Item2,
                    });
                }
            }
        }
        /// <summary>
        /// 获得图片地址以及边距
        /// </summary>
        private Tuple<BitmapImage, Thickness> GetImageAndMargin(string name)
        {
            // Maps a fixed payment name to its shared image and a left/right margin; top and
            // bottom are always 0. Unknown names, null included, give a null image and a default
            // Thickness.
            switch (name)
            {
                case "现金": return new Tuple<BitmapImage, Thickness>(PublicResources.ImageOfCash, new Thickness(8, 0, 8, 0));
                case "储值卡": return new Tuple<BitmapImage, Thickness>(PublicResources.ImageOfStatedCard, new Thickness(5, 0, 5, 0));
                case "扫码支付": return new Tuple<BitmapImage, Thickness>(PublicResources.ImageOfScanCode, new Thickness(4, 0, 4, 0));
                case "微信": return new Tuple<BitmapImage, Thickness>(PublicResources.ImageOfWeChat, new Thickness(4, 0, 4, 0));
                case "支付宝": return new Tuple<BitmapImage, Thickness>(PublicResources.ImageOfAlipay, new Thickness(4, 0, 4, 0));
                case "银行卡": return new Tuple<BitmapImage, Thickness>(PublicResources.ImageOfBankCard, new Thickness(4, 0, 4, 0));
                case "口碑": return new Tuple<BitmapImage, Thickness>(PublicResources.ImageOfKouBei, new Thickness(2, 0, 2, 0));
                case "闪惠": return new Tuple<BitmapImage, Thickness>(PublicResources.ImageOfShanHui, new Thickness(2, 0, 2, 0));
                case "美团": return new Tuple<BitmapImage, Thickness>(PublicResources.ImageOfMeiTuan, new Thickness(2, 0, 2, 0));
                case "优惠券": return new Tuple<BitmapImage, Thickness>(PublicResources.ImageOfCoupon, new Thickness(4, 0, 4, 0));
                case "赊账": return new Tuple<BitmapImage, Thickness>(PublicResources.ImageOfCredit, new Thickness(3, 0, 3, 0));
                default: return new Tuple<BitmapImage, Thickness>(null, default(Thickness));
            }
        }
        #endregion
        #region 支付方式处理(界面显示的支付方式更新)
        /// <summary>
        /// 检查显示的支付方式是否需要更新
        /// </summary>
        private void CheckToUpdatePaymentMethods()
        {
            // The config is re-fetched on every call, even when nothing has changed.
            UserModuleConfigOnline detail = Global.Ioc<IUserManager>().GetUserConfigDetail("CashPaymentMethod", "CashPaymentMethodConfig");
            // A config object that differs from the one in the snapshot triggers a full rebuild,
            // which also retakes the snapshot.
            if (detail != tuuple_status.Item1)
            {
                LoadPaymentMethods(detail);
                return;
            }
            // With the same config but a changed offline state or WeChat/Alipay switch, only the
            // snapshot is renewed and the two names are swapped in place, without rebuilding the
            // list.
            if (Global.IsOffline != tuuple_status.Item2 || Global.Setting.User.UserConfig.PayByWeChatIsEnabled != tuuple_status.Item3 || Global.Setting.User.UserConfig.PayByAlipayIsEnabled != tuuple_status.Item4)
            {
                //线下和设置改变
                tuuple_status = new Tuple<UserModuleConfigOnline, bool, bool, bool>(detail, Global.IsOffline, Global.Setting.User.UserConfig.PayByWeChatIsEnabled, Global.Setting.User.UserConfig.PayByAlipayIsEnabled);
                UpdatePaymentMethods();
            }
        }
        /// <summary>
        /// 更新显示的支付方式
        /// </summary>
        private void UpdatePaymentMethods()
        {
            var methods = controller.PaymentMethods;

            // A true flag means real WeChat payment is available, so an entry named 微信记账 is
            // renamed to 微信; otherwise 微信 becomes 微信记账. For example, going offline makes the flag
            // false and turns 微信 into 微信记账.
            var flag = !tuuple_status.Item2 && tuuple_status.Item3;
            PaymentInfo pay = methods.FirstOrDefault(q => q.Name == (flag ? "微信记账" : "微信"));
            // Only the first matching entry is renamed. If none matches (the name is already
            // right, or the method is not configured), nothing changes.
            if (pay != null) pay.Name = flag ? "微信" : "微信记账";

            // Same swap for Alipay, driven by Item4.
            flag = !tuuple_status.Item2 && tuuple_status.Item4;
            pay = methods.FirstOrDefault(q => q.Name == (flag ? "支付宝记账" : "支付宝"));
            if (pay != null) pay.Name = flag ? "支付宝" : "支付宝记账";
        }
        #endregion
        #region 快捷键处理
        /// <summary>
        /// 添加热键
        /// </summary>
        private void AddHotKeysBindings()
        {
            // Cleared first, so repeated visibility changes never stack duplicate bindings.
            InputBindings.Clear();
            // Only enabled hotkeys whose Key text parses as a WPF Key are considered.
            var hotkeys = Global.Setting.HotKeys.Where(q => q.IsEnabled && Enum.TryParse(q.Key, out Key _)).ToList();
            foreach (var hotkey in hotkeys)
            {
                // Entries whose Name is not a HotKeys member are skipped.
                if (!Enum.TryParse(hotkey.Name, out HotKeys type)) continue;
                ResultInfo<KeyBinding> result = null;
                switch (type)
                {
                    case HotKeys.现金:
                        // Payment hotkeys bind PayCommand with the payment name as the parameter;
                        // a failed ToKeyBinding result is dropped.
                        result = hotkey.ToKeyBinding(controller.PayCommand, "现金");
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;
                    case HotKeys.储值卡:
                        result = hotkey.ToKeyBinding(controller.PayCommand, "储值卡");
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;
                    case HotKeys.微信:
                        // Reads the live offline flag and switch rather than the snapshot, picking
                        // the same name LoadPaymentMethods would show.
                        var text4 = (Global.IsOffline || !Global.Setting.User.UserConfig.PayByWeChatIsEnabled) ? "微信记账" : "微信";
                        result = hotkey.ToKeyBinding(controller.PayCommand, text4);
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;
                    case HotKeys.支付宝:
                        var text5 = (Global.IsOffline || !Global.Setting.User.UserConfig.PayByAlipayIsEnabled) ? "支付宝记账" : "支付宝";
                        result = hotkey.ToKeyBinding(controller.PayCommand, text5);
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;
                    case HotKeys.扫码支付:
                        result = hotkey.ToKeyBinding(controller.PayCommand, "扫码支付");
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;
                    case HotKeys.银行卡:
                        result = hotkey.ToKeyBinding(controller.PayCommand, "银行卡");
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;
                    case HotKeys.口碑:
                        result = hotkey.ToKeyBinding(controller.PayCommand, "口碑");
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;
                    case HotKeys.闪惠:
                        result = hotkey.ToKeyBinding(controller.PayCommand, "闪惠");
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;
                    case HotKeys.美团:
                        result = hotkey.ToKeyBinding(controller.PayCommand, "美团");
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;
                    case HotKeys.优惠券:
                        result = hotkey.ToKeyBinding(controller.PayCommand, "优惠券");
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;
                    case HotKeys.赊账:
                        result = hotkey.ToKeyBinding(controller.PayCommand, "赊账");
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;

                    case HotKeys.搜索会员:
                        // The last three cases bind their commands with no parameter; 会员登记 maps to
                        // SettleCommand.
                        result = hotkey.ToKeyBinding(controller.SearchCommand);
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;
                    case HotKeys.钱箱:
                        result = hotkey.ToKeyBinding(controller.CashBoxCommand);
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;
                    case HotKeys.会员登记:
                        result = hotkey.ToKeyBinding(controller.SettleCommand);
                        if (result.IsSucc) InputBindings.Add(result.Data);
                        break;
                }
            }
        }

        /// <summary>
        /// 输入收款金额：按实收计算找零
        /// </summary>
        private void Input_Pay_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only numeric text updates the received amount; text that does not parse, such as an
            // empty box, leaves the previous amount in the view model.
            if (double.TryParse(input_pay.Text, out double pay)) controller.ChangedPaymentMoneyA(pay);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Single-key shortcuts apply only while the amount box is empty, so once a character
            // has been entered, later keys go into the amount as normal.
            if (!string.IsNullOrEmpty((sender as TextBox).Text)) return;//text不为空
            if (e.Text.Length > 1) return; //字符太长
            //没有修饰按钮，且是字符中的快捷键
            var hotkey = Global.Setting.HotKeys.FirstOrDefault(q => q.IsEnabled && string.IsNullOrEmpty(q.ModifierKeys) && q.Key == e.Text);
            // The typed character is swallowed only when a command actually ran; otherwise it is
            // entered into the box.
            if (hotkey == null || !DealWithHotKey(hotkey.Name)) return;
            e.Handled = true;
        }
        /// <summary>
        /// 处理快捷键
        /// </summary>
        private bool DealWithHotKey(string name)
        {
            // Returns true only when a command was executed. Unparsable names, commands that
            // cannot execute, and HotKeys values not handled here all return false.
            if (!Enum.TryParse(name, out HotKeys type)) return false;
            var retult = true;
            switch (type)
            {
                case HotKeys.现金:
                    if (!controller.PayCommand.CanExecute("现金")) retult = false;
                    else controller.PayCommand.Execute("现金");
                    break;
                case HotKeys.储值卡:
                    if (!controller.PayCommand.CanExecute("储值卡")) retult = false;
                    else controller.PayCommand.Execute("储值卡");
                    break;

                case HotKeys.微信:
                    // Same name rule as the key bindings and the displayed list.
                    var text4 = (Global.IsOffline || !Global.Setting.User.UserConfig.PayByWeChatIsEnabled) ? "微信记账" : "微信";
                    if (!controller.PayCommand.CanExecute(text4)) retult = false;
                    else controller.PayCommand.Execute(text4);
                    break;
                case HotKeys.支付宝:
                    var text5 = (Global.IsOffline || !Global.Setting.User.UserConfig.PayByAlipayIsEnabled) ? "支付宝记账" : "支付宝";
                    if (!controller.PayCommand.CanExecute(text5)) retult = false;
                    else controller.PayCommand.Execute(text5);
                    break;
                case HotKeys.扫码支付:
                    if (!controller.PayCommand.CanExecute("扫码支付")) retult = false;
                    else controller.PayCommand.Execute("扫码支付");
                    break;
                case HotKeys.银行卡:
                    if (!controller.PayCommand.CanExecute("银行卡")) retult = false;
                    else controller.PayCommand.Execute("银行卡");
                    break;
                case HotKeys.口碑:
                    if (!controller.PayCommand.CanExecute("口碑")) retult = false;
                    else controller.PayCommand.Execute("口碑");
                    break;
                case HotKeys.闪惠:
                    if (!controller.PayCommand.CanExecute("闪惠")) retult = false;
                    else controller.PayCommand.Execute("闪惠");
                    break;
                case HotKeys.美团:
                    if (!controller.PayCommand.CanExecute("美团")) retult = false;
                    else controller.PayCommand.Execute("美团");
                    break;
                case HotKeys.优惠券:
                    if (!controller.PayCommand.CanExecute("优惠券")) retult = false;
                    else controller.PayCommand.Execute("优惠券");
                    break;
                case HotKeys.赊账:
                    if (!controller.PayCommand.CanExecute("赊账")) retult = false;
                    else controller.PayCommand.Execute("赊账");
                    break;

                case HotKeys.搜索会员:
                    // Non-payment commands are checked and run with a null parameter.
                    if (!controller.SearchCommand.CanExecute(null)) retult = false;
                    else controller.SearchCommand.Execute(null);
                    break;
                case HotKeys.钱箱:
                    if (!controller.CashBoxCommand.CanExecute(null)) retult = false;
                    else controller.CashBoxCommand.Execute(null);
                    break;
                case HotKeys.会员登记:
                    if (!controller.SettleCommand.CanExecute(null)) retult = false;
                    else controller.SettleCommand.Execute(null);
                    break;
                default:
                    retult = false;
                    break;
            }
            return retult;
        }

        #endregion

        //提供给支付页面的支付成功和获取会员等信息的定制接口
        /// <summary>
        /// 获取当前会员
        /// </summary>
        public Selvania.Model.Member Member => controller.Member;
    }
}
