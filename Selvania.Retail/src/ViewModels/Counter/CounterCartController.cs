/*
 * Drives the retail counter cart. It mirrors the current order's products into view elements on
 * the CounterCart and derives a status from the product count. It maps that status to four
 * operation slots. A string key sent to OperateExecute picks an order, clears the cart, places the
 * order, opens settlement or adds a quick item. LoadOrder and Reset swap the order, and the Order
 * setter moves the collection subscription so later adds, removes and clears keep the view list in
 * step. Placing an order calls the service on a worker thread and finishes on the UI thread.
 */
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Retail.Views.Counter;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Selvania.Retail.ViewModels.Counter
{
    /// <summary>
    /// 收银练控制层
    /// </summary>
    internal sealed class CounterCartController : ViewModelBase<Views.Counter.CounterCart>
    {
        #region Constructor

        /// <summary>
        /// 构造函数
        /// </summary>
        public CounterCartController()
        {
            // Each instance gets its own identifier, which Update passes as the task name whenever
            // it queues work in the background.
            guid = Guid.NewGuid().ToString();
            // Four placeholder slots are created up front because OnStatusChanged assigns by index
            // 0 to 3, and indexing an empty collection would throw. The slots stay null until
            // Status first changes.
            Operations = new ObservableCollection<string>() { null, null, null, null };
            var orderReader = Global.Ioc<IOrderReader>();
            // The handler keeps CountOfWaitToReceive equal to the count the reader reports, and
            // the starting value is read only after subscribing.
            orderReader.ReceivedCallback += (a, b) => CountOfWaitToReceive = a.Count;
            CountOfWaitToReceive = orderReader.Count;
            SettleViewModel = Global.Ioc<ISettleViewModel>();
        }

        #endregion
        #region Property

        /// <summary>
        /// 搜索命令
        /// </summary>
        public ICommand SearchCommand { get; private set; }
        /// <summary>
        /// 操作命令
        /// </summary>
        public ICommand OperateCommand { get; private set; }
        /// <summary>
        /// 菜单命令
        /// </summary>
        public ICommand NavCommand { get; private set; }
        /// <summary>
        /// 挂单命令
        /// </summary>
        public ICommand PlaceOrderCommand { get; private set; }
        /// <summary>
        /// 收款命令
        /// </summary>
        public ICommand SettleCommand { get; private set; }

        #endregion
        #region Initialize

        /// <summary>
        /// 初始化命令
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
            SearchCommand = new DelegateCommand(obj => SearchExecute());
            OperateCommand = new DelegateCommand(obj => OperateExecute(obj));
            NavCommand = new DelegateCommand(obj => NavExecute());
            PlaceOrderCommand = new DelegateCommand(obj => PlaceOrderExecute(obj));
            // Settling is enabled only with items in the cart (Status 2) and an empty search box.
            SettleCommand = new DelegateCommand(obj => SettleExecute(obj), obj => SettleCanExecute(obj));
        }

        #endregion
        #region Method

        /// <summary>
        /// 搜索执行方法
        /// </summary>
        private void SearchExecute()
        {
            // The text is trimmed before it reaches the Search delegate, so " 123 " is passed as
            // "123" and whitespace alone as an empty string. With no delegate assigned, nothing is
            // searched.
            if (Search != null) Search(SearchTxt == null ? null : SearchTxt.Trim());
            // Cleared in every case, which also meets the empty-search condition in
            // SettleCanExecute.
            SearchTxt = null;
        }

        /// <summary>
        /// 操作执行方法
        /// </summary>
        /// <param name="obj"></param>
        private void OperateExecute(object obj)
        {
            var operate = obj as string;
            // Keys are the same strings OnStatusChanged puts in Operations; a null or unknown key
            // does nothing.
            switch (operate)
            {
                case "反结账单":
                    PickOrder(true);
                    break;
                case "取单":
                    PickOrder(false);
                    break;
                case "清空":
                    // Clearing raises a Reset on the order's collection, and
                    // OnProductsCollectionChanged answers it by disposing and removing every cart
                    // element.
                    Order.Products.Clear();
                    break;
                case "挂单":
                    PlaceOrder();
                    break;
                case "收款":
                    Global.Ioc<ISettle>().Show();
                    break;
                case "快速收银":
                    AddQuickProduct();
                    break;
                default: break;
            }
        }

        /// <summary>
        /// 菜单导航执行方法
        /// </summary>
        private void NavExecute()
        {
            Global.Ioc<IAppIndex>().ToggleNavBar();
        }

        /// <summary>
        /// 挂单命令执行方法
        /// </summary>
        /// <param name="obj"></param>
        private void PlaceOrderExecute(object obj)
        {
            // With Status 1 (empty cart) the button picks a held order; with any other status it
            // places the current one.
            OperateExecute(Status == 1 ? "取单" : "挂单");
        }

        /// <summary>
        /// 结算命令可执行方法
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool SettleCanExecute(object arg)
        {
            return Status == 2 && string.IsNullOrEmpty(SearchTxt);
        }

        /// <summary>
        /// 结算执行方法
        /// </summary>
        /// <param name="obj"></param>
        private void SettleExecute(object obj)
        {
            OperateExecute("收款");
        }

        /// <summary>
        /// 加载账单
        /// </summary>
        /// <param name="order"></param>
        public void LoadOrder(SettleOfOrder order)
        {
            // Assigning Order moves the collection-changed handler to the new order before the
            // view list is rebuilt from it.
            Order = order;
            Update();
            UpdateProducts();
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            Order = null;
            ClearProducts();
            CountInShopping = 0;
            // Status 1 is the empty-cart state, and OnStatusChanged runs only if the status was
            // different before.
            Status = 1;
        }

        /// <summary>
        /// 更新
        /// </summary>
        private void Update()
        {
            // Count and status are computed in a background task, so they reflect Order when the
            // task runs, not when Update was called.
            DispatcherHelper.RunInBackground(new DelegateInfo {
                Name = guid,
                Task = new Action(() =>
                {
                    // Reset may have set Order to null before the task runs.
                    if (Order == null) return;
                    CountInShopping = Order.Products.Count;
                    // For example, 3 products give CountInShopping 3 and Status 2; removing them
                    // all gives Status 1.
                    Status = CountInShopping > 0 ? 2 : 1;
                })
            }, true);
        }

        /// <summary>
        /// 状态改变触发的事件
        /// </summary>
        private void OnStatusChanged()
        {
            // Status 1 leaves slot 2 null, so that position has no operation. Any status other
            // than 1 or 2 leaves Operations unchanged.
            switch (Status)
            {
                case 1:
                    Operations[0] = "反结账单";
                    Operations[1] = "取单";
                    Operations[2] = null;
                    Operations[3] = "快速收银";
                    break;
                case 2:
                    Operations[0] = "清空";
                    Operations[1] = "反结账单";
                    Operations[2] = "挂单";
                    Operations[3] = "收款";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 购物车集合改变触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProductsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Count and status are refreshed for every kind of change, before the view list is
            // synced.
            Update();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    // A Reset carries no item list, so the whole view list is discarded.
                    ClearProducts();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems == null) break;
                    foreach (SettleOfProduct product in e.OldItems)
                    {
                        // Matches by reference on the wrapped product and removes only the first
                        // match for each removed item.
                        for (var i = 0; i < AssociatedObject.Products.Count; i++)
                        {
                            var goods = AssociatedObject.Products[i] as IGoods;
                            if (goods.Product != product) continue;
                            var disposable = goods as IDisposable;
                            // Elements that hold resources are disposed before they leave the view
                            // list.
                            if (disposable != null) disposable.Dispose();
                            AssociatedObject.Products.RemoveAt(i);
                            break;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems == null) break;
                    foreach (SettleOfProduct product in e.NewItems)
                    {
                        // Each insert goes to index 0, so several items added at once appear in
                        // reverse order.
                        AddProduct(product);
                    }
                    break;
                // Replace and Move changes are not mirrored into the view list.
                default: break;
            }
        }

        /// <summary>
        /// 清空商品
        /// </summary>
        private void ClearProducts()
        {
            // Walking from the last index down keeps RemoveAt from shifting elements that have not
            // been visited yet.
            for (var i = AssociatedObject.Products.Count - 1; i >= 0; i--)
            {
                var goods = AssociatedObject.Products[i] as IGoods;
                var disposable = goods as IDisposable;
                if (disposable != null) disposable.Dispose();
                AssociatedObject.Products.RemoveAt(i);
            }
        }

        /// <summary>
        /// 添加商品
        /// </summary>
        /// <param name="product"></param>
        private void AddProduct(SettleOfProduct product)
        {
            // The newest item goes to the top, and the view element wraps the same SettleOfProduct
            // instance the Remove branch matches on.
            AssociatedObject.Products.Insert(0, new FoodsOfNew(product));
        }

        /// <summary>
        /// 更新货物
        /// </summary>
        private void UpdateProducts()
        {
            // Because AddProduct inserts at the top, an order with products A, B, C is shown as C,
            // B, A.
            ClearProducts();
            foreach (var product in Order.Products)
            {
                AddProduct(product);
            }
        }

        /// <summary>
        /// 添加快速商品
        /// </summary>
        private void AddQuickProduct()
        {
            var numberKeypad = Global.Ioc<INumberKeypad>();
            numberKeypad.Title = "金额";
            numberKeypad.Tips = "请输入快收金额";
            // Only amounts greater than zero are accepted; otherwise the message is shown.
            numberKeypad.Verify = val => new ResultInfo<bool> { IsSucc = val > 0, Msg = "请输入大于0的金额" };
            numberKeypad.Confirmed = val =>
            {
                // A quick item is marked by OnlineId -1 and carries the entered amount as its
                // original unit price.
                var quickProduct = new Product { OnlineId = -1, Name = "无码商品", UnitPriceOfOriginal = val };
                // The discount comes from the member currently set on the settlement module, and
                // falls back to 1 when GetDiscount returns null.
                var product = quickProduct.ToSettleOfProduct(1, quickProduct.GetDiscount(Global.Ioc<ISettle>().Member) ?? 1);
                product.IsNew = true;
                // Quick items merge when their name and original price match: entering 5 twice
                // gives one line with more quantity, while 5 then 8 gives two lines.
                var sameProduct = Order.Products.FirstOrDefault(q => q.Product.OnlineId == -1 && q.Product.Name == product.Product.Name && q.Product.UnitPriceOfOriginal == product.Product.UnitPriceOfOriginal);
                // Adding raises an Add on the order, which inserts a view element and schedules
                // Update.
                if (sameProduct == null) Order.Products.Add(product);
                else
                {
                    // Merging adds no item to the collection, so no CollectionChanged fires and
                    // CountInShopping, which counts lines, stays the same.
                    sameProduct.QuantityOfBuy += product.QuantityOfBuy;
                    sameProduct.CalculatePrice();
                }
            };
            numberKeypad.Show();
        }

        /// <summary>
        /// 取单
        /// </summary>
        /// <param name="isAntiSettlement"></param>
        private void PickOrder(bool isAntiSettlement)
        {
            var orderPicker = Global.Ioc<IOrderPicker>();
            orderPicker.IsAntiSettlement = isAntiSettlement;
            // Type is 0 only for a normal pick while CountOfWaitToReceive is nonzero, and -1
            // otherwise.
            orderPicker.Type = isAntiSettlement == false && CountOfWaitToReceive != 0 ? 0 : -1;
            // A taken order and a received one are both loaded through the counter module.
            orderPicker.Taked = Global.Ioc<ICounter>().LoadOrder;
            orderPicker.Received = Global.Ioc<ICounter>().LoadOrder;
            orderPicker.Show();
        }

        /// <summary>
        /// 挂单
        /// </summary>
        private void PlaceOrder()
        {
            // Without the place-order permission a prompt is shown and no confirmation is asked.
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanPlaceOrder)
            {
                PromptHelper.Show(SharedResources.NO_AUTHORITY, 1000);
                return;
            }
            var confirm = Global.Ioc<IConfirm>();
            confirm.Text = "是否确认挂单？";
            confirm.Confirmed = ConfirmedOfPlaceOrder;
            confirm.Show();
        }

        /// <summary>
        /// 确认挂单后的处理方法
        /// </summary>
        private void ConfirmedOfPlaceOrder()
        {
            // Set on the UI thread before the worker starts; the worker receives the Order
            // reference held at this moment as its state.
            Order.ShopName = Global.Setting.User.Shop.Name;
            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在挂单...";
            loading.Show();
            ThreadHelper.CreateThread<SettleOfOrder>((state) =>
            {
                var result = new ResultInfo<string>();
                try
                {
                    // A serial number is fetched only for orders that have none, offline or from
                    // the server depending on Global.IsOffline.
                    if (string.IsNullOrEmpty(state.SerialNo))
                    {
                        var resultOfSerialNo = Global.IsOffline ? ProductService.GetSerialNoOffline() : ProductService.GetSerialNo(Global.Setting.Token);
                        // If the loader was canceled during the fetch, the submit is skipped; the
                        // finally block still runs, and IsCanceled suppresses its error prompt.
                        if (loading.IsCanceled) return;
                        if (!resultOfSerialNo.IsSucc)
                        {
                            result.Msg = resultOfSerialNo.Msg;
                            return;
                        }
                        state.SerialNo = resultOfSerialNo.Data;
                    }
                    // Anti-settlement orders keep their existing order time; only items flagged
                    // IsNew get the current time and the order's serial number.
                    if (!state.IsAntiSettlement) state.OrderTime = DateTime.Now;
                    foreach (var product in state.Products.Where(q => q.IsNew))
                    {
                        product.OrderTime = DateTime.Now;
                        product.SerialNo = state.SerialNo;
                    }
                    // Status 3 sends the order through AntiSettlement and copies its outcome into
                    // the string result; any other value uses PlaceOrder.
                    if (state.StatusOfWithoutList == 3)
                    {
                        var resultOfAntiSettlement = ProductService.AntiSettlement(Global.Setting.Token, state);
                        result.IsSucc = resultOfAntiSettlement.IsSucc;
                        result.Msg = resultOfAntiSettlement.Msg;
                        if (resultOfAntiSettlement.IsSucc) result.Data = resultOfAntiSettlement.Data.ToString();
                    }
                    else result = ProductService.PlaceOrder(Global.Setting.Token, state);
                }
                finally
                {
                    // The finally block hands the result and the order back to the UI thread on
                    // every path out of the try, including the early returns.
                    DispatcherHelper.Invoke((a, b) =>
                    {
                        loading.Close();
                        if (!a.IsSucc)
                        {
                            // Failures are prompted unless the user canceled the loader.
                            if (!loading.IsCanceled) PromptHelper.Show(a.Msg, 1000);
                            return;
                        }
                        PromptHelper.Show(SharedResources.COMMITED_SUCCESSFULLY, 1000);
                        // On success the returned data becomes the order's serial number before
                        // completion prints and hands the counter a null order.
                        b.SerialNo = a.Data;
                        CompletedOfPlaceOrder();
                    }, result, state);
                }
            }, Order);
        }

        /// <summary>
        /// 完成挂单后的处理方法
        /// </summary>
        private void CompletedOfPlaceOrder()
        {
            // Printing comes before the counter is given a null order because Print reads Order.
            Print();
            Global.Ioc<ICounter>().LoadOrder(null);
        }

        /// <summary>
        /// 打印
        /// </summary>
        private void Print()
        {
            var printerTemplateData = Order.ToPrinterTemplateDataFromWithoutList(Global.Setting.User.Shop);
            printerTemplateData.Title = "宾客单";
            var printBuilder = Global.Ioc<IPrintBuilder>();
            printBuilder.PrinterTemplateData = printerTemplateData;
            printBuilder.PrinterTemplateType = PrinterTemplateType.DineIn;
            printBuilder.Print();
        }

        #endregion
        #region Property

        private SettleOfOrder order;
        /// <summary>
        /// 账单
        /// </summary>
        public SettleOfOrder Order
        {
            get { return order; }
            set
            {
                // The previous order is captured before Set so its handler can be removed. Both
                // handler changes happen only when the value actually changes, so assigning the
                // same order twice does not subscribe twice.
                var orginalValue = order;
                if (this.Set(ref order, value, q => q.Order))
                {
                    if (orginalValue != null) orginalValue.Products.CollectionChanged -= OnProductsCollectionChanged;
                    if (value != null) value.Products.CollectionChanged += OnProductsCollectionChanged;
                }
            }
        }

        private string searchTxt;
        /// <summary>
        /// 搜索文本
        /// </summary>
        public string SearchTxt
        {
            get { return searchTxt; }
            set { this.Set(ref searchTxt, value, q => q.SearchTxt); }
        }

        /// <summary>
        /// 搜索方法
        /// </summary>
        public Action<string> Search { get; set; }

        private int status;
        /// <summary>
        /// 状态
        /// </summary>
        public int Status
        {
            get { return status; }
            set
            {
                // OnStatusChanged runs only when the value differs, so repeated Update calls with
                // the same count leave Operations untouched.
                if (this.Set(ref status, value, q => q.Status)) OnStatusChanged();
            }
        }

        /// <summary>
        /// 结算视图模型
        /// </summary>
        public ISettleViewModel SettleViewModel { get; set; }

        /// <summary>
        /// 操作集合
        /// </summary>
        public ObservableCollection<string> Operations { get; private set; }

        private int countInShopping;
        /// <summary>
        /// 购物车中商品的数量
        /// </summary>
        public int CountInShopping
        {
            get { return countInShopping; }
            set { this.Set(ref countInShopping, value, q => q.CountInShopping); }
        }

        private int countOfWaitToReceive;
        /// <summary>
        /// 待取得宾客单数量
        /// </summary>
        public int CountOfWaitToReceive
        {
            get { return countOfWaitToReceive; }
            set { this.Set(ref countOfWaitToReceive, value, q => q.CountOfWaitToReceive); }
        }

        public ObservableCollection<KeyValuePair<SettleOfProduct, FrameworkElement>> Products { get; } 
            = new ObservableCollection<KeyValuePair<SettleOfProduct, FrameworkElement>>();

        private string guid;

        #endregion
    }
}
