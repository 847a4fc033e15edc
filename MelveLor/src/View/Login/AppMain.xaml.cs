/*
 * Hosts the main window: a content area, an on-screen keyboard and prompts that offer to switch
 * between online and offline mode. A left click on a text box shows the keyboard, and any other
 * click hides it. The keyboard opens in one of two ways, chosen by where the click lands. It
 * either slides up as an overlay or grows a canvas below the content. Both ways run through two
 * reusable storyboards and the shared keyboard_status field. Network events are handled on a
 * worker thread, then on the dispatcher, which shows at most one confirm prompt at a time. Content
 * set through SetContent fades and slides in once it has loaded.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MelveLor.View.Login
{
    public sealed partial class AppMain : Selvania.WPF.Controls.MetroWindow, IAppMain
    {
        /// <summary>
        /// Kept as one delegate instance so that RemoveHandler finds and removes the same handler
        /// that AddHandler registered.
        /// </summary>
        RoutedEventHandler keyboard_MouseLeftButtonDownEventHandler;
        /// <summary>
        /// Set only in the storyboard completion callbacks, so it shows the state reached by the
        /// last finished animation, not the one in progress.
        /// </summary>
        int keyboard_status = 0; //0:main 1:canvas 2:keyboard
        INetwork network;
        /// <summary>
        /// Once true, OnStatusChanged returns at once and no further mode prompts appear.
        /// </summary>
        bool no_more_prompt;
        /// <summary>
        /// The prompt now on screen, or null. Its Tag is false for the offer to go online and true
        /// for the offer to go offline.
        /// </summary>
        IConfirm confirm;
        /// <summary>
        /// Animates keyboard_box's Canvas.Top for the overlay mode. Its children are added per
        /// animation and cleared on completion.
        /// </summary>
        Storyboard sb_keyboard = new Storyboard();
        /// <summary>
        /// Animates the canvas height for the push-up mode, and for switching between the two
        /// modes.
        /// </summary>
        Storyboard sb_canvas = new Storyboard();

        /// <summary>
        /// The network service is kept for pinging and status reads. Its StatusChanged event feeds
        /// the mode prompts.
        /// </summary>
        public AppMain(INetwork network)
        {
            InitializeComponent();

            this.network = network;

            // The window title depends only on the OEM setting.
            Title = Global.Setting.IsOEM ? "智慧门店" : "优铺门店管理系统";

            Global.HasNetChanged += OnGlobalHasNetChanged;
            Global.HasNetSwitched += OnGlobalHasNetSwitched;
            network.StatusChanged += OnStatusChanged;

            // The keyboard and the first page wait until the window has loaded, because the
            // keyboard animations read ActualHeight values that need layout.
            this.ExecuteWhenLoaded(() =>
            {
                //初始化键盘                   
                InitKeyboard();

                SetContent(new AppLogin());
            });
        }

        #region IAppMain members

        public Selvania.Interfaces.IFlyout Flyout { get { return flyout; } }

        /// <summary>
        /// The overlay keyboard (state 1) slides down and the push-up keyboard (state 2) shrinks
        /// away. If nothing is shown (state 0) or an animation is already running, nothing happens.
        /// </summary>
        public void HideKeyboard()
        {
            DispatcherHelper.RunInBackground(new DelegateInfo
            {
                Name = "键盘显示或隐藏",
                Task = new Action(() =>
                {
                    switch (keyboard_status)
                    {
                        case 1:
                            BeginHideKeyboard();
                            break;
                        case 2:
                            BeginHideKeyboardPushUp();
                            break;
                        default:
                            break;
                    }
                }),
            }, true);
        }

        /// <summary>
        /// The click height picks the mode. With grid_display 800 high, a click at Y=300 gives 600
        /// &lt; 800, so the overlay is used. A click at Y=500 gives 1000, so the push-up is used.
        /// From a shown state the keyboard only switches if the click lands in the other half.
        /// </summary>
        public void ShowKeyboard(System.Windows.Input.MouseEventArgs e)
        {
            var info = new DelegateInfo();
            info.Name = "键盘显示或隐藏";
            info.Args = new object[] { e };
            info.Task = new Action<System.Windows.Input.MouseEventArgs>((a) =>
            {
                var pos = a.GetPosition(this.grid_display);
                var flag = pos.Y * 2 < grid_display.ActualHeight;//y在一半以上还是以下
                switch (keyboard_status)
                {
                    case 0:
                        if (flag) BeginShowKeyboard();
                        else BeginShowKeyboardPushUp();
                        break;
                    case 1:
                        if (!flag) SwitchKeyboardPushUp();
                        break;
                    case 2:
                        if (flag) SwitchKeyboard();
                        break;
                    default:
                        break;
                }
            });
            DispatcherHelper.RunInBackground(info, true);
        }

        /// <summary>
        /// Hides the keyboard and stops listening for clicks. OpenKeyboard turns the listening back
        /// on.
        /// </summary>
        public void CloseKeyboard()
        {
            HideKeyboard();
            DetachKeyboard();
        }

        /// <summary>
        /// The handler is created in InitKeyboard, which runs only after the window has loaded.
        /// OpenKeyboard therefore depends on that having happened.
        /// </summary>
        public void OpenKeyboard()
        {
            AttachKeyboard();
        }

        /// <summary>
        /// An element that already has a logical parent is ignored. Elements with a ZIndex above
        /// the message-box level go into grid_main, and all others go into grid_display.
        /// </summary>
        public void AddLay(UIElement element)
        {
            if (System.Windows.LogicalTreeHelper.GetParent(element) != null) return;

            if (Panel.GetZIndex(element) > Global.ZIndexOfMessageBox)
                this.grid_main.Children.Add(element);
            else this.grid_display.Children.Add(element);
        }

        /// <summary>
        /// The grid is picked by the same ZIndex rule as AddLay. If the element's ZIndex changes
        /// between add and remove, the removal looks in the wrong grid and leaves the element in
        /// place.
        /// </summary>
        public void RemoveLay(UIElement element)
        {
            if (Panel.GetZIndex(element) > Global.ZIndexOfMessageBox)
                this.grid_main.Children.Remove(element);
            else this.grid_display.Children.Remove(element);
        }

        /// <summary>
        /// Content that is not a FrameworkElement is shown without the fly-in animation.
        /// </summary>
        public void SetContent(object content)
        {
            display.Content = content;

            var fe = content as FrameworkElement;
            if (fe != null) fe.ExecuteWhenLoaded(DisplayFlyIn);
        }

        #endregion

        /// <summary>
        /// The keyboard comes from the IoC container and sits inside keyboard_box. Click listening
        /// starts only when AttachKeyboard runs.
        /// </summary>
        void InitKeyboard()
        {
            var keyboard = Global.Ioc<Selvania.Interfaces.IAppKeyboard>();
            this.keyboard_box.Content = keyboard;
            keyboard_MouseLeftButtonDownEventHandler = this.OnMouseLeftButtonDownForKeyboard;           
            keyboard.Open();
        }

        /// <summary>
        /// Removing first stops repeated calls from adding the handler twice. The true argument
        /// makes the handler run even for clicks that a text box has already marked handled.
        /// </summary>
        void AttachKeyboard()
        {
            this.grid_display.RemoveHandler(UIElement.MouseLeftButtonDownEvent, this.keyboard_MouseLeftButtonDownEventHandler);
            this.grid_display.AddHandler(UIElement.MouseLeftButtonDownEvent, this.keyboard_MouseLeftButtonDownEventHandler, true);
        }

        void DetachKeyboard()
        {
            this.grid_display.RemoveHandler(UIElement.MouseLeftButtonDownEvent, this.keyboard_MouseLeftButtonDownEventHandler);
        }

        /// <summary>
        /// The original source's type name tells clicks on a text box's inner view apart from all
        /// other clicks. While Global.LockerOfKeyboard is set, clicks are ignored.
        /// </summary>
        void OnMouseLeftButtonDownForKeyboard(object sender, RoutedEventArgs e)
        {
            if (Global.LockerOfKeyboard) return;
            if (e.OriginalSource != null && e.OriginalSource.ToString().StartsWith("System.Windows.Controls.TextBoxView", StringComparison.Ordinal))
            {
                ShowKeyboard(e as System.Windows.Input.MouseEventArgs);
            }
            else
            {
                HideKeyboard();
            }
        }

        /// <summary>
        /// Overlay show, state 0 to 1. The keyboard is moved from Top 0 to minus its own height.
        /// UpdateLayout runs first so that ActualHeight is measured after the control becomes
        /// visible.
        /// </summary>
        void BeginShowKeyboard()
        {
            if (!CanAnimate()) return;

            var top = Canvas.GetTop(this.keyboard_box);
            // An unset Top reads as NaN, which cannot be an animation start, so it is set to 0.
            if (double.IsNaN(top))
            {
                top = 0d;
                Canvas.SetTop(this.keyboard_box, 0);
            }

            this.keyboard_box.Visibility = Visibility.Visible;
            this.keyboard_box.UpdateLayout();
            var ani = new DoubleAnimation
            {
                From = top,
                To = -this.keyboard_box.ActualHeight,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new PowerEase
                {
                    EasingMode = EasingMode.EaseOut,
                    Power = 2
                }
            };
            Storyboard.SetTarget(ani, this.keyboard_box);
            Storyboard.SetTargetProperty(ani, new System.Windows.PropertyPath(Canvas.TopProperty));
            // After completion the final Top is written as a local value. The storyboard is then
            // removed and cleared, so the position stays without the animation holding it.
            this.sb_keyboard.ExecuteWhenCompleted(a =>
            {
                keyboard_status = 1;
                Canvas.SetTop(this.keyboard_box, ani.To.Value);
                a.Remove(); a.Children.Clear();
            }, sb_keyboard);
            this.sb_keyboard.Children.Add(ani);
            this.sb_keyboard.Begin();
        }

        /// <summary>
        /// Push-up to overlay, state 2 to 1. The canvas shrinks to 0, then the keyboard's Top is
        /// set to minus its height so it stays on screen as an overlay.
        /// </summary>
        void SwitchKeyboard()
        {
            if (!CanAnimate()) return;
            // Clears the Top of 0 left by the push-up mode, so the keyboard does not jump while
            // the canvas shrinks.
            this.keyboard_box.ClearValue(Canvas.TopProperty);

            var ani = new DoubleAnimation
            {
                From = this.canvas.Height,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new PowerEase
                {
                    EasingMode = EasingMode.EaseIn,
                    Power = 2
                }
            };
            Storyboard.SetTarget(ani, this.canvas);
            Storyboard.SetTargetProperty(ani, new System.Windows.PropertyPath(HeightProperty));
            this.sb_canvas.ExecuteWhenCompleted(a =>
            {
                keyboard_status = 1;
                Canvas.SetTop(this.keyboard_box, -this.keyboard_box.ActualHeight);
                this.canvas.Height = ani.To.Value;
                a.Remove(); a.Children.Clear();
            }, sb_canvas);
            this.sb_canvas.Children.Add(ani);
            this.sb_canvas.Begin();
        }

        /// <summary>
        /// Push-up show, state 0 to 2. The canvas height grows from its current value to the
        /// keyboard's measured height, and the keyboard's Top stays as it is.
        /// </summary>
        void BeginShowKeyboardPushUp()
        {
            if (!CanAnimate()) return;

            this.keyboard_box.Visibility = Visibility.Visible;
            this.keyboard_box.UpdateLayout();
            var ani = new DoubleAnimation
            {
                From = this.canvas.Height,
                To = this.keyboard_box.ActualHeight,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new PowerEase
                {
                    EasingMode = EasingMode.EaseOut,
                    Power = 2
                }
            };
            Storyboard.SetTarget(ani, this.canvas);
            Storyboard.SetTargetProperty(ani, new System.Windows.PropertyPath(HeightProperty));
            this.sb_canvas.ExecuteWhenCompleted(a =>
            {
                keyboard_status = 2;
                this.canvas.Height = ani.To.Value;
                a.Remove(); a.Children.Clear();
            }, sb_canvas);
            this.sb_canvas.Children.Add(ani);
            this.sb_canvas.Begin();
        }

        /// <summary>
        /// Overlay to push-up, state 1 to 2. The overlay offset is cleared, the canvas grows to the
        /// keyboard height, and Top is then set to 0.
        /// </summary>
        void SwitchKeyboardPushUp()
        {
            if (!CanAnimate()) return;
            this.keyboard_box.ClearValue(Canvas.TopProperty);

            var ani = new DoubleAnimation
            {
                From = this.canvas.Height,
                To = this.keyboard_box.ActualHeight,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new PowerEase
                {
                    EasingMode = EasingMode.EaseOut,
                    Power = 2
                }
            };
            Storyboard.SetTarget(ani, this.canvas);
            Storyboard.SetTargetProperty(ani, new System.Windows.PropertyPath(HeightProperty));
            this.sb_canvas.ExecuteWhenCompleted(a =>
            {
                keyboard_status = 2;
                Canvas.SetTop(this.keyboard_box, 0);
                this.canvas.Height = ani.To.Value;
                a.Remove(); a.Children.Clear();
            }, sb_canvas);
            this.sb_canvas.Children.Add(ani);
            this.sb_canvas.Begin();
        }

        /// <summary>
        /// Overlay hide, state 1 to 0. Top animates back to 0 and the keyboard is collapsed.
        /// FillBehavior.Stop lets go of the property, and the completion callback then sets 0 as a
        /// local value.
        /// </summary>
        void BeginHideKeyboard()
        {
            if (!CanAnimate()) return;

            var ani = new DoubleAnimation
            {
                From = Canvas.GetTop(this.keyboard_box),
                To = 0,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new PowerEase
                {
                    EasingMode = EasingMode.EaseIn,
                    Power = 2
                },
                FillBehavior = FillBehavior.Stop
            };
            Storyboard.SetTarget(ani, this.keyboard_box);
            Storyboard.SetTargetProperty(ani, new System.Windows.PropertyPath(Canvas.TopProperty));
            this.sb_keyboard.ExecuteWhenCompleted(a =>
            {
                keyboard_status = 0;
                Canvas.SetTop(this.keyboard_box, ani.To.Value);
                this.keyboard_box.Visibility = Visibility.Collapsed;
                a.Remove(); a.Children.Clear();
            }, sb_keyboard);
            this.sb_keyboard.Children.Add(ani);
            this.sb_keyboard.Begin();
        }

        /// <summary>
        /// Push-up hide, state 2 to 0. The canvas shrinks to 0 and the keyboard is then collapsed.
        /// </summary>
        void BeginHideKeyboardPushUp()
        {
            if (!CanAnimate()) return;

            var ani = new DoubleAnimation
            {
                From = this.canvas.Height,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new PowerEase
                {
                    EasingMode = EasingMode.EaseIn,
                    Power = 2
                }
            };
            Storyboard.SetTarget(ani, this.canvas);
            Storyboard.SetTargetProperty(ani, new System.Windows.PropertyPath(HeightProperty));
            this.sb_canvas.ExecuteWhenCompleted(a =>
            {
                keyboard_status = 0;
                this.canvas.Height = ani.To.Value;
                this.keyboard_box.Visibility = Visibility.Collapsed;
                a.Remove(); a.Children.Clear();
            }, sb_canvas);
            this.sb_canvas.Children.Add(ani);
            this.sb_canvas.Begin();
        }

        /// <summary>
        /// Returns false while either storyboard has children and is active, so a click during an
        /// animation is dropped rather than queued. Otherwise each idle storyboard is stopped and
        /// removed before a new animation is added.
        /// </summary>
        bool CanAnimate()
        {
            if (sb_keyboard.Children.Count > 0 && sb_keyboard.GetCurrentState() == ClockState.Active) return false;
            else
            {
                sb_keyboard.Stop();
                sb_keyboard.Remove();
            }
            if (sb_canvas.Children.Count > 0 && sb_canvas.GetCurrentState() == ClockState.Active) return false;
            else
            {
                sb_canvas.Stop();
                sb_canvas.Remove();
            }
            return true;
        }

        /// <summary>
        /// The command parameter holds the key codes as a string. Null or empty parameters are
        /// skipped.
        /// </summary>
        void Keys_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var virtualKeyCode = e.Parameter as string;
            if (string.IsNullOrEmpty(virtualKeyCode)) return;

            SendInputHelper.SendKeyCodes(virtualKeyCode);
        }

        void UnicodeKey_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var key = e.Parameter as string;
            if (string.IsNullOrEmpty(key)) return;

            // Each UTF-16 char is cast to Int16, which keeps the same 16 bits. For example, U+4E2D
            // (20013) fits as is, and chars above 32767 become negative shorts.
            foreach (char w in key)
            {
                SendInputHelper.SendUnicode((Int16)w);
            }
        }

        /// <summary>
        /// Runs on a worker thread so that Ping does not block the UI. When the network is lost,
        /// HasNet and RoundtripTime are set on the dispatcher, with long.MaxValue marking the round
        /// trip as unreachable.
        /// </summary>
        void OnGlobalHasNetChanged(bool flag)
        {
            ThreadHelper.QueueUserWorkItem<bool>(state =>
            {
                if (state) network.Ping();
                else DispatcherHelper.Invoke(() => { network.HasNet = false; network.RoundtripTime = long.MaxValue; }, System.Windows.Threading.DispatcherPriority.Normal);
            }, flag);
        }

        /// <summary>
        /// Unlike OnGlobalHasNetChanged, this also re-checks the prompts. After a ping, statuses 0
        /// and 1 are replayed into OnStatusChanged. When the network is lost, HasNet is cleared and
        /// the current status is replayed.
        /// </summary>
        void OnGlobalHasNetSwitched(bool flag)
        {
            ThreadHelper.QueueUserWorkItem<bool>(state =>
            {
                if (state)
                {
                    network.Ping();
                    DispatcherHelper.Invoke(() => { var s = network.Status; if (s == 0 || s == 1) OnStatusChanged(s); }, System.Windows.Threading.DispatcherPriority.Normal);
                }
                else DispatcherHelper.Invoke(() => { network.HasNet = false; OnStatusChanged(network.Status); }, System.Windows.Threading.DispatcherPriority.Normal);
            }, flag);
        }

        /// <summary>
        /// Uses the current global offline flag as the mode.
        /// </summary>
        void OnStatusChanged(int status)
        {
            OnStatusChanged(status, Global.IsOffline);
        }

        void OnStatusChanged(int status, bool is_offline)
        {
            // No prompt appears after "no more prompt" was chosen. It also does not appear while a
            // user is signed in, unless the local config enables the offline feature.
            if (no_more_prompt || (!string.IsNullOrEmpty(Global.Setting.User.UserId) && Global.Ioc<ILocalConfigManager>().IsEnabled("Application", "Offline", false) == false)) return;

            // In offline mode, status 0 or 1 offers to go online and any other status closes the
            // prompt. In online mode, status -1 offers to go offline and any other status closes
            // it.
            if (is_offline)
            {
                if (status == 0 || status == 1)
                {
                    // If the same kind of prompt (Tag false) is already on screen, it is kept. A
                    // shown offline offer is closed and replaced.
                    if (confirm != null && confirm is FrameworkElement && ((FrameworkElement)confirm).Parent != null)
                    {
                        if (!(bool)((FrameworkElement)confirm).Tag) return;
                        confirm.Close();
                    }
                    confirm = Global.Ioc<IConfirm>();
                    confirm.Text = "当前网络良好，是否切换在线模式？";
                    confirm.CancelText = "不再提示";
                    confirm.ShowCancel = true;
                    confirm.Confirmed = ConfirmedOfOnline;
                    confirm.Canceled = NoMorePrompt;
                    (confirm as FrameworkElement).Tag = false;
                    confirm.Show();
                }
                else
                {
                    if (confirm != null) confirm.Close();
                }
            }
            else
            {
                if (status == -1)
                {
                    // A shown offline offer (Tag true) is kept. A shown online offer is closed and
                    // replaced.
                    if (confirm != null && confirm is FrameworkElement && ((FrameworkElement)confirm).Parent != null)
                    {
                        if ((bool)((FrameworkElement)confirm).Tag) return;
                        confirm.Close();
                    }
                    confirm = Global.Ioc<IConfirm>();
                    confirm.Text = "无法连接服务器，是否切换离线模式？" + Environment.NewLine + "（温馨提示：请确保只有一台机器在操作，且当前机器是最新数据！）";
                    confirm.CancelText = "不再提示";
                    confirm.ShowCancel = true;
                    confirm.Confirmed = ConfirmedOfOffline;
                    confirm.Canceled = NoMorePrompt;

                    (confirm as FrameworkElement).Tag = true;
                    confirm.Show();
                }
                else
                {
                    if (confirm != null) confirm.Close();
                }
            }
        }

        /// <summary>
        /// Unsubscribes from switch and status events but stays on HasNetChanged, so pings still
        /// run without prompts.
        /// </summary>
        void NoMorePrompt()
        {
            this.confirm = null;
            no_more_prompt = true;
            Global.HasNetSwitched -= OnGlobalHasNetSwitched;
            network.StatusChanged -= OnStatusChanged;
        }

        /// <summary>
        /// When the login page is the main content, only a prompt is shown. Otherwise the top-down
        /// scan looks for an AppLogin layered over grid_display and adds one if none is found.
        /// </summary>
        void ConfirmedOfOnline()
        {
            this.confirm = null;
            Global.IsOffline = false;
            RefreshLoginMode();
            if (display.Content is AppLogin)
            {
                PromptHelper.Show("", 1000);
            }
            else
            {
                for (int i = grid_display.Children.Count - 1; i > 0; i--)
                {
                    if (grid_display.Children[i] is AppLogin)
                    {
                        PromptHelper.Show("", 1000);
                        return;
                    }
                }
                AddLay(new AppLogin(true));
            }
        }

        /// <summary>
        /// The token is cleared in offline mode, and the top-most AppLogin layer is taken out of
        /// grid_display.
        /// </summary>
        void ConfirmedOfOffline()
        {
            this.confirm = null;
            Global.IsOffline = true;
            Global.Setting.Token = null;
            RefreshLoginMode();
            for (int i = grid_display.Children.Count - 1; i > 0; i--)
            {
                if (grid_display.Children[i] is AppLogin)
                {
                    grid_display.Children.RemoveAt(i);
                    break;
                }
            }
            PromptHelper.Show("当前模式：离线" + Environment.NewLine + "（温馨提示：请不要在其他设备操作！）", 1000);
        }

        /// <summary>
        /// 登录页的“当前模式：离线”随 Global.IsOffline 显示
        /// </summary>
        void RefreshLoginMode()
        {
            ((display.Content as AppLogin)?.DataContext as ViewModel.Login.AppLoginController)?.OnPropertyChanged("IsOffline");
        }

        /// <summary>
        /// The opacity and X offset have no To value, so they animate from 0 and 30 to their base
        /// values. The X path needs display's RenderTransform to be a TranslateTransform. Removing
        /// the storyboard on completion returns both properties to their base values.
        /// </summary>
        void DisplayFlyIn()
        {
            //opacity
            var sb = new Storyboard();
            var da = new DoubleAnimation
            {
                From = 0,
                Duration = TimeSpan.FromSeconds(0.4),
            };
            Storyboard.SetTargetProperty(da, new PropertyPath(UIElement.OpacityProperty));
            Storyboard.SetTarget(da, this.display);
            sb.Children.Add(da);
            da = new DoubleAnimation
            {
                From = 30,
                Duration = TimeSpan.FromSeconds(0.7),
                EasingFunction = new CubicEase
                {
                    EasingMode = EasingMode.EaseOut,
                }
            };
            Storyboard.SetTargetProperty(da, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
            Storyboard.SetTarget(da, this.display);
            sb.Children.Add(da);

            sb.ExecuteWhenCompleted(new Action(sb.Remove));
            sb.Begin();
        }
    }
}
