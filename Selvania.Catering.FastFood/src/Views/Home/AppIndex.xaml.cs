/*
 * Builds the fast-food home screen as a paged strip. Init creates one ScrollByPageItem for each
 * tab header in panel_tabs, keyed by the header text, and that key decides everything later: which
 * module the container supplies, whether the page may be entered, and what FindIndex returns. The
 * 交接 page is gated by CanPageEnter, and CanSelected reuses that check. Pages handled in
 * OnPageEnter are filled once, those in OnPageShow are resolved again on each call, and leaving a
 * page disposes IDisposable content. The first Loaded opens 点餐 and starts the avatar, secondary
 * screen, socket and serial readers.
 */
#region

using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

#endregion

namespace Selvania.Catering.FastFood.Views.Home
{
    /// <summary>
    ///     AppIndex.xaml 的交互逻辑
    /// </summary>
    public partial class AppIndex : UserControl, IAppIndex
    {
        private IAppIndexViewModel controller;
        private Dictionary<string, int> menu_items;

        public AppIndex(IMenuItemMini menuItemMini, INetwork network)
        {
            InitializeComponent();
            //获取ViewModel
            controller = Global.Ioc<IAppIndexViewModel>();
            //注入View
            controller.Attach(this);

            //初始左侧导航栏
            popup_logo.Child = menuItemMini as UIElement;
            content_network.Content = network;
            // Init must run before FindIndex is called, because the lambda reads menu_items when
            // it runs and the field is null until Init fills it.
            Init();

            //----------
            FindIndex = key => menu_items.ContainsKey(key) ? menu_items[key] : -1;
            // Anything that checks CanSelected gets the same 交接 test as scrolling onto the page,
            // including the prompt when it is refused.
            CanSelected = CanPageEnter;
            //加载完成时触发
            this.ExecuteWhenLoaded(OnFirstLoaded);
        }

        /// <summary>
        ///     选中指定菜单栏
        /// </summary>
        /// <param name="key"></param>
        public void SelectMenu(string key)
        {
            controller.SelectMenu(key);
        }

        /// <summary>
        ///     选中指定菜单栏
        /// </summary>
        public void Display(string key)
        {
            // Unlike SelectMenu, this goes through the controller's command; both take a tab
            // header text as the key.
            controller.DisplayCommand.Execute(key);
        }

        /// <summary>
        ///     菜单收缩开关
        /// </summary>
        public void ToggleNavBar()
        {
            // With the margin at 0 the dock slides left by the nav width, otherwise it slides back
            // to 0. For example, with dock_left 200 wide, one call animates 0 to -200; the next
            // seeds -200 and animates back to 0.
            var expand = dock_main.Margin.Left == 0;
            translate_dock.SetCurrentValue(TranslateTransform.XProperty, dock_main.Margin.Left);
            var ani = new DoubleAnimation
            {
                From = translate_dock.X,
                To = expand ? -dock_left.ActualWidth : 0,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new PowerEase { EasingMode = expand ? EasingMode.EaseIn : EasingMode.EaseOut, Power = 2 }
            };
            ani.Completed += (obj, e) =>
            {
                // The end offset moves into the margin and the translate resets, so the next call
                // reads the new state from Margin.Left.
                dock_main.Margin = new Thickness(ani.To.Value, 0, 0, 0);
                translate_dock.SetCurrentValue(TranslateTransform.XProperty, 0.0);
            };
            translate_dock.BeginAnimation(TranslateTransform.XProperty, ani);
        }

        #region -----

        private void Init()
        {
            // Header texts must be unique, non-null strings. A duplicate makes Add throw, and a
            // child that is not a ContentControl fails when its Content is read.
            menu_items = new Dictionary<string, int>();
            for (int i = 0; i < panel_tabs.Children.Count; i++)
            {
                var content = panel_tabs.Children[i] as ContentControl;
                var key = content.Content as string;
                menu_items.Add(key, i);
                var item = new ScrollByPageItem { Index = i, Name = key };
                item.PrePageEnter += OnPrePageEnter;
                item.PageEnter += OnPageEnter;
                item.PageShow += OnPageShow;
                item.PageLeave += OnPageLeave;
                // Index i keeps the page order the same as the tab order, so one FindIndex value
                // addresses both.
                scroll_by_page.Children.Add(item);
            }
        }
        //根据权限设置切换页面
        private bool OnPrePageEnter(ScrollByPageItem page)
        {
            return CanPageEnter(page.Name);
        }
        //是否可以切换页面
        private bool CanPageEnter(string key)
        {
            // Only 交接 can be refused; every other key passes.
            switch (key)
            {
                case "交接":
                    //没开启交接功能
                    if (!Global.Ioc<IUserManager>().GetUserConfigIsEnable("succession", "succession"))
                    {
                        PromptHelper.Show("未开启交接班功能！");
                        return false;
                    }
                    break;
            }
            return true;
        }
        //初始化加载业务功能时 同步显示加载
        private void OnPageEnter(ScrollByPageItem page)
        {
            //取消注册进入页面事件
            page.PageEnter -= OnPageEnter;
            // The handler unsubscribes itself first, so each of these pages is filled on its first
            // PageEnter and keeps that content afterwards.
            object ui = default(object);
            switch (page.Name)
            {
                case "点餐": ui = Global.Ioc<ICounter>(); break;
                case "会员": ui = Global.Ioc<IMemberModule>(); break;
                case "账单": ui = Global.Ioc<IBillModule>(); break;
                case "订单": ui = Global.Ioc<IOrderModule>(); break;
                case "更多": ui = Global.Ioc<IMoreModule>(); break;
                default: return;
            }
            var item = ui as UIElement;
            //根据情况从原父容器中移除
            if (item != null && LogicalTreeHelper.GetParent(item) != null) TreeHelper.Remove(item);

            page.Content = ui;
        }
        //初始化加载业务功能时 异步显示加载
        private void OnPageShow(ScrollByPageItem page)
        {
            // This handler stays subscribed, so the module is resolved again and permissions are
            // rechecked on every PageShow. A salesclerk whose rights change then gets the new
            // page.
            object ui = default(object);
            //根据权限设置页面
            switch (page.Name)
            {
                case "商品": ui = Global.Ioc<IProductModule>(); break;
                case "交接":
                    // A new WithoutPermission placeholder is built each time the right is missing.
                    ui = Global.Setting.Salesclerk.Permission.SalesclerkOfAnalysis.CanHandover ? (object)Global.Ioc<IHandoverModule>() : new WithoutPermission();
                    break;
                case "打印":
                    ui = Global.Setting.Salesclerk.Permission.SalesclerkOfSystemManage.CanPrintSetting ? (object)Global.Ioc<IPrintModule>() : new WithoutPermission();
                    break;
                case "设置":
                    ui = Global.Setting.Salesclerk.Permission.SalesclerkOfSystemManage.CanModifySystemSettings ? (object)Global.Ioc<ISettingModule>() : new WithoutPermission();
                    break;
                default: return;
            }
            var item = ui as UIElement;
            //根据情况从原父容器中移除
            if (item != null && LogicalTreeHelper.GetParent(item) != null) TreeHelper.Remove(item);

            page.Content = ui;
        }
        private void OnPageLeave(ScrollByPageItem page)
        {
            // Only content that implements IDisposable is disposed. The page keeps its Content
            // reference until a handler sets new content.
            IDisposable d = page.Content as IDisposable;
            if (d != null)
                d.Dispose();
        }
        private void Btn_Logo_Click(object sender, RoutedEventArgs e)
        {
            popup_logo.IsOpen = true;
        }

        /// <summary>
        /// Returns -1 for a header that is not in menu_items.
        /// </summary>
        public Func<string, int> FindIndex { get; }

        public Func<string, bool> CanSelected { get; }
        #endregion

        #region ---- Loaded ----
        //控件首次加载完成时处理
        private void OnFirstLoaded()
        {
            // Ordering (点餐) opens first; the home controller turns it into ICounter.LoadOrder,
            // which selects 点餐 (Selvania.Catering.FastFood CounterPageController).
            controller.DisplayCommand.Execute("点餐");
            //初始化头像
            GetUserHeader();
            //初始化用户名称
            txt_name.Text = Global.Setting.Salesclerk.Name ?? Global.Setting.User.CodeName;
            //初始化副显
            if (Global.Setting.HasSecondaryScreen) Global.Ioc<ISecondaryScreen>().Show();
            //socket轮询
            Global.Ioc<IAppSocket>().InitSocket();
            //串口电子称动态读取
            Global.Ioc<IScalesReader>().Start();
            //串口叫号器动态读取
            Global.Ioc<IOrderReader>().Start();

            // The log update runs on a worker thread so the first load does not wait on it.
            ThreadHelper.QueueUserWorkItem(() => { AppLogger.UpdateLog(); });
        }
        //获取用户头像
        private void GetUserHeader()
        {
            // With no shop avatar, no request is made and the default image stays.
            if (string.IsNullOrEmpty(Global.Setting.User.Shop.Avatar)) return;
            ThreadHelper.QueueUserWorkItem(
                () =>
                {
                    // Loading and resizing to 45×45 run off the UI thread; only the result is
                    // handed to the dispatcher.
                    var resultInfo = ImageHelper.LoadImage(Global.ImagesUrl + Global.Setting.User.Shop.Avatar,
                        stream => ImageHelper.ResizeImage(stream, 45, 45));
                    //线程切换到UI
                    DispatcherHelper.Invoke<ResultInfo<string>>(
                        a =>
                        {
                            if (!a.IsSucc)
                            {
                                PromptHelper.Show(String.Format("获取用户头像失败：{0}",a.Msg));
                                return;
                            }
                            // resultInfo is the same object passed in as a, so Data is the cached
                            // image key that LoadImage returned.
                            img_header.ImageSource = ImageHelper.LoadImageFromCache(resultInfo.Data);
                        }, resultInfo);
                });
        }
        #endregion

        #region ---- override ----

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Escape reaches this only when no element inside the control has already handled the
            // key.
            if (e.Key == Key.Escape) Global.Ioc<IMenuItemMini>().AppExit();
        }
        #endregion
    }
}
