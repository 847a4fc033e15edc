/*
 * Drives the fast-food counter cart. It tracks the current order, mirrors the order's product
 * collection into the view's product list, and switches the operation buttons by a numeric status
 * between an empty-cart set and an in-order set. Setting Order moves a CollectionChanged
 * subscription to the new order, so additions and removals on the order update the view and
 * recount the cart in the background. Button actions such as take order, anti-settlement, clear,
 * quick checkout, place order and payment reach OperateExecute as their display text. Placing an
 * order gets a serial number if needed and sends the order on a separate thread; the UI thread
 * then prints, updates inventory and clears the counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Selvania.Frame.Mvvm;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Threading;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Common;
using Selvania.Model;
using Selvania.Interfaces;
using Selvania.Common.Command;
using Selvania.Catering.FastFood.Views.Counter;
using Selvania.Catering.FastFood.Views;


namespace Selvania.Catering.FastFood.ViewModels.Counter
{
    class CounterCartController : ViewModelBase<CounterCart>
    {
        #region 字段

        private SettleOfOrder order;//订单
        private string searchTxt;//搜索条件
        private int status;//状态(1.空单-2.在单-0.反结-3.已付款)
        private int countInShopping;//正在点餐的数量
        private int countOfWaitToReceive;//待接收订单的数量
        /// <summary>
        /// Created once per controller and used as the name of the background task that Update
        /// queues.
        /// </summary>
        private string guid;
        #endregion

        #region 属性

        public ObservableCollection<KeyValuePair<SettleOfProduct, FrameworkElement>> Products { get; } = new ObservableCollection<KeyValuePair<SettleOfProduct, FrameworkElement>>();

        #endregion

        #region 构造方法

        public CounterCartController()
        {
            this.guid = Guid.NewGuid().ToString();

            // Six slots start empty. OnStatusChanged fills only the first four, so the last two
            // stay null.
            this.Operations = new ObservableCollection<String> { null, null, null, null, null, null };
            var reader = Global.Ioc<IOrderReader>();
            // The count follows the reader's pending orders, and PickOrder uses it to choose the
            // picker type.
            reader.ReceivedCallback += (a, b) => this.CountOfWaitToReceive = a.Count;
            this.CountOfWaitToReceive = reader.Count;

            this.SettleViewModel = Global.Ioc<ISettleViewModel>();
        }        

        #endregion

        #region 命令

        public ICommand SearchCommand { get; private set; }
        public ICommand OperateCommand { get; private set; }
        public ICommand NavCommand { get; private set; }
        public ICommand PlaceOrderCommand { get; private set; }
        public ICommand SettleCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();

            this.SearchCommand = new DelegateCommand(obj => SearchExecute());
            this.OperateCommand = new DelegateCommand(obj => OperateExecute(obj));
            this.NavCommand = new DelegateCommand(obj => NavExecute());
            this.PlaceOrderCommand = new DelegateCommand(PlaceOrderExecute);
            // Payment can execute only while Status is 2, that is, while the cart holds products.
            this.SettleCommand = new DelegateCommand(SettleExecute, obj => Status == 2);
        }
        private void SearchExecute()
        {
            // The trimmed text goes to whatever handler was set on Search, and the box is then
            // cleared, so each search uses up its text.
            this.Search?.Invoke(this.SearchTxt?.Trim());
            this.SearchTxt = null;
        }
        private void OperateExecute(object obj)
        {
            var value = obj as String;
            // The cases match the button texts set in OnStatusChanged and the values passed by
            // PlaceOrderExecute and SettleExecute. Any other value, including a null slot, does
            // nothing.
            switch (value)
            {
                case "反结账单":
                    this.PickOrder(true);
                    break;
                case "取单":
                    this.PickOrder(false);
                    break;
                case "清空":
                    this.EmptyShopping();
                    break;
                case "挂单":
                    this.PlaceOrder();
                    break;
                case "收款":
                    Global.Ioc<ISettle>().Show();
                    break;
                case "快速收银":
                    this.AddQuickProduct();
                    break;
            }
        }
        private void NavExecute()
        {
            Global.Ioc<IAppIndex>().ToggleNavBar();
        }
        private void PlaceOrderExecute(object obj)
        {
            // One button serves two roles: with an empty cart (Status 1) it takes an order, and
            // otherwise it places the current one.
            this.OperateExecute(this.Status == 1 ? "取单" : "挂单");
        }
        private void SettleExecute(object obj)
        {
            this.OperateExecute("收款");
        }
        #endregion

        #region 公共方法

        public void LoadOrder(SettleOfOrder order)
        {           
            // Setting Order first subscribes to the order's products. Update then recounts in the
            // background, and UpdateProducts rebuilds the view from scratch.
            this.Order = order;    

            this.Update();

            this.UpdateProducts();
        }
        public void Reset()
        {
            // Clearing Order unsubscribes from the old order's products, so later changes to them
            // no longer reach the view. Status 1 brings back the empty-cart buttons.
            this.Order = null;

            this.ClearProducts();

            this.CountInShopping = 0;

            this.Status = 1;
        }      

        #endregion

        #region 私有方法

        private void Update()
        {
            // The recount runs as a background task named by this controller's guid. It reads
            // Order only when it runs, so if the cart was reset in the meantime it leaves at the
            // null check.
            DispatcherHelper.RunInBackground(new DelegateInfo { Name = this.guid, Task = new Action(() =>
            {
                if (this.Order == null) return;

                this.CountInShopping = this.Order.Products.Count();

                // Status follows the count: any product gives 2 and none gives 1, so an order
                // emptied by clearing switches back to the empty-cart buttons.
                this.Status = this.CountInShopping > 0 ? 2 : 1;

                // IsAddNew is true only when the order mixes existing and new products. For
                // example, two products already ordered plus one new gives true, while an order of
                // only new products gives false.
                this.Order.IsAddNew = this.Order.Products.Any(q => !q.IsNew) && this.Order.Products.Any(q => q.IsNew);
            })}, true);                      
        }
        private void OnStatusChanged()
        {
            // Only statuses 1 and 2 change the buttons; any other status keeps the previous set.
            switch (this.Status)
            {
                case 1:
                    this.Operations[0] = "反结账单";
                    this.Operations[1] = "取单";
                    this.Operations[2] = null;
                    this.Operations[3] = "快速收银";
                    break;
                case 2:
                    this.Operations[0] = "清空";
                    this.Operations[1] = null;
                    this.Operations[2] = "挂单";
                    this.Operations[3] = "收款";
                    break;
            }
        }
        private void OnProductsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Update runs for every kind of change, and the view is then adjusted by action;
            // Replace and Move only trigger the recount.
            this.Update();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    this.ClearProducts();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (SettleOfProduct product in e.OldItems)
                        {
                            // Only the views of new products are removed, so a removed existing
                            // product keeps its view in the list.
                            if (!product.IsNew) continue;
                            for (int i = 0; i < this.AssociatedObject.Products.Count; i++)
                            {
                                var temp = this.AssociatedObject.Products[i] as IGoods;
                                // The product is matched by reference. The first matching view is
                                // disposed and removed, and the search stops there, so each
                                // removed product takes out at most one view.
                                if (temp.Product == product)
                                {
                                    (temp as IDisposable)?.Dispose();
                                    this.AssociatedObject.Products.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (SettleOfProduct product in e.NewItems)
                        {
                            this.AddProduct(product);
                        }
                    }
                    break;

            }
        }
        private void ClearProducts()
        {
            // Walking from the end lets RemoveAt run without shifting items that are still to be
            // visited. Each view is disposed before it is removed.
            for (int i = this.AssociatedObject.Products.Count - 1; i >= 0; i--)
            {
                var temp = this.AssociatedObject.Products[i] as IGoods;
                (temp as IDisposable)?.Dispose();
                this.AssociatedObject.Products.RemoveAt(i);
            }
        }
        private void AddProduct(SettleOfProduct product)
        {
            // Each view is inserted at index 0, so the latest product is on top. New products get
            // FoodsOfNew and existing ones get FoodsOfExisted.
            if (product.IsNew)
                this.AssociatedObject.Products.Insert(0, new FoodsOfNew(product));
            else
                this.AssociatedObject.Products.Insert(0, new FoodsOfExisted(product));
        }
        private void UpdateProducts()
        {
            this.ClearProducts();
            // Because of the insert at index 0, a rebuild from the order shows its products in
            // reverse order.
            foreach (SettleOfProduct product in this.Order.Products)
            {
                AddProduct(product);
            }
        }

        private void EmptyShopping()
        {
            List<int> list = new List<int>();
            // Indexes are gathered from the end, so the list is descending and each RemoveAt
            // leaves the remaining indexes valid. For example, new items at 1 and 3 are removed as
            // 3, then 1. Each removal raises a Remove change that drops the matching view, and
            // existing products stay.
            for (int i = this.Order.Products.Count - 1; i >= 0; i--)
            {
                var temp = this.Order.Products[i];
                if (!temp.IsNew) continue;
                list.Add(i);
            }
            foreach (var i in list)
            {
                this.Order.Products.RemoveAt(i);
            }
        }
        private void AddQuickProduct()
        {
            var keypad = Global.Ioc<INumberKeypad>();
            keypad.Title = "金额";
            keypad.Tips = "请输入快收金额";
            // Only amounts above zero pass; otherwise the keypad shows the message.
            keypad.Verify = (val) => new ResultInfo<Boolean> { IsSucc = val > 0, Msg = "请输入大于0的金额" };
            keypad.Confirmed = (val) =>
            {
                Product product = new Product { OnlineId = -1, Name = "无码商品", UnitPriceOfOriginal = val };
                // The discount depends on the member currently set on the settle screen. With no
                // discount, the factor 1 keeps the entered price.
                double? discount = product.GetDiscount(Global.Ioc<ISettle>().Member);
                var settle = product.ToSettleOfProduct(1, discount ?? 1);
                settle.IsNew = true;
                // Adding to Order.Products raises the Add change, which inserts the view and
                // recounts the cart.
                this.Order.Products.Add(settle);
            };
            keypad.Show();
        }
        private void PickOrder(bool isAntiSettlement)
        {
            var picker = Global.Ioc<IOrderPicker>();
            picker.IsAntiSettlement = isAntiSettlement;
            // Type 0 is used only when taking an order while some orders are waiting to be
            // received. Anti-settlement, or no waiting orders, uses -1.
            picker.Type = !isAntiSettlement && this.CountOfWaitToReceive != 0 ? 0 : -1;
            // Both callbacks load the picked order into the counter.
            picker.Taked = Global.Ioc<ICounter>().LoadOrder;
            picker.Received = Global.Ioc<ICounter>().LoadOrder;
            picker.Show();
        }
        private void PlaceOrder()
        {
            // Without the place-order permission the method stops before any confirmation is
            // shown.
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanPlaceOrder)
            {
                PromptHelper.Show("");
                return;
            }

            var confirm = Global.Ioc<IConfirm>();
            confirm.Text = "是否确认挂单？";
            confirm.Confirmed = ConfirmedOfPlaceOrder;
            confirm.Show();
        }

        private void ConfirmedOfPlaceOrder()
        {
            // ShopName is set on the UI thread before the worker starts.
            Order.ShopName = Global.Setting.User.Shop.Name;
            var       loading = Global.Ioc<ILoading>();
            loading.Text      = "正在挂单...";
            loading.Show();

            // The current Order is passed as state, so the worker keeps the order that was
            // confirmed even if Order changes later.
            ThreadHelper.CreateThread(state =>
            {
                ResultInfo<String> result = new ResultInfo<String>();
                //深拷贝
                SettleOfOrder       temp  = state;
                // When the order mixes existing and new products, the request is built on a copy
                // rather than on the order itself.
                if (state.IsAddNew)
                    temp = state.Copy();
                try
                {
                    // A serial number is fetched only when the order has none; when offline, the
                    // offline call supplies it.
                    if (String.IsNullOrEmpty(temp.SerialNo))
                    {
                        var result_serialno =
                            Global.IsOffline
                                ? ProductService.GetSerialNoOffline()
                                : ProductService.GetSerialNo(Global.Setting.Token);
                        // A cancel after the serial fetch ends the worker here. The finally block
                        // still closes the loading view and shows no error.
                        if (loading.IsCanceled) return; //如果是取消 不再进行下面的操作
                        if (!result_serialno.IsSucc)
                        {
                            result.Msg = result_serialno.Msg;
                            // Returning here still runs the finally block, which handles the
                            // result carrying this message.
                            return;
                        }

                        temp.SerialNo = result_serialno.Data;
                    }

                    if (!temp.IsAntiSettlement)
                        temp.OrderTime = DateTime.Now; //下单时间就是挂单时间

                    // The new products of the original order are stamped with the current time and
                    // the order's serial number. For an add-on order they are also appended to the
                    // copy that is sent.
                    foreach (var p in state.Products)
                    {
                        if (!p.IsNew) continue;
                        p.OrderTime = DateTime.Now;
                        p.SerialNo  = temp.SerialNo;
                        if (temp.IsAddNew)
                            temp.Products.Add(p);
                    }

                    // Status 3 sends the order through the anti-settlement call and turns its
                    // returned data into text; any other status places the order.
                    if (temp.StatusOfWithoutList == 3) //当订单状态为反结账的时候 用反结账的方法进行处理
                    {
                        var result_place = ProductService.AntiSettlement(Global.Setting.Token, temp);
                        result.IsSucc = result_place.IsSucc;
                        result.Msg = result_place.Msg;
                        if (result_place.IsSucc)
                            result.Data = result_place.Data.ToString();
                    }
                    else
                        result = ProductService.PlaceOrder(Global.Setting.Token, temp);
                }
                finally
                {
                    // The result and temp are passed in as arguments, so the UI thread gets the
                    // final result and the order that was actually sent. On success that order
                    // takes the returned serial number and goes on to CompletedOfPlaceOrder.
                    DispatcherHelper.Invoke(new Action<ResultInfo<String>, SettleOfOrder>((a, b) =>
                    {
                        loading.Close();
                        if (a.IsSucc)
                        {
                            PromptHelper.Show("");
                            b.SerialNo = a.Data;
                            this.CompletedOfPlaceOrder(b);
                        }
                        else
                        {
                            // A failure that follows a cancel shows no message.
                            if (!loading.IsCanceled)
                                PromptHelper.Show(a.Msg);
                        }
                    }), result, temp, DispatcherPriority.Normal);
                }
            }, this.Order, ThreadPriority.Normal);
        }
        private void CompletedOfPlaceOrder(SettleOfOrder order_place)
        {
            //挂单成功只打印一次
            this.Print(order_place);
            //如果是零售需要重新设置库存
            foreach (var p in order_place.Products)
            {
                // Each product of the placed order is passed to the inventory manager.
                Global.Ioc<IInventoryManager>().SetInventoryOfSettle(p);
            }
            // Loading null afterwards clears the counter for the next order.
            Global.Ioc<ICounter>().LoadOrder(null);
        }

        private void Print(SettleOfOrder order_place)
        {
            // The customer receipt is always printed, with "(加菜)" in its title for add-on orders.
            // Labels are then built from this controller's Order and printed by IP, each with its
            // own copy count.
            var data = order_place.ToPrinterTemplateDataFromWithoutList(Global.Setting.User.Shop);
            data.Title = order_place.IsAddNew ? "宾客单(加菜)" : "宾客单";
            var builder = Global.Ioc<IPrintBuilder>();
            builder.PrinterTemplateData = data;
            builder.PrinterTemplateType = PrinterTemplateType.客户联;
            builder.Print();

            var datas = this.Order.ToLabelTemplateData(Global.Setting.User.Shop, true);
            foreach (var keyValue in datas)
            {
                builder = Global.Ioc<IPrintBuilder>();
                builder.LabelTemplateData = keyValue.Key;
                builder.PrinterTemplateType = PrinterTemplateType.商品标签;
                builder.Copies = keyValue.Value;
                builder.ByIp = true;
                builder.Print();
            }

            // The kitchen tickets below are printed only when the kitchen master switch is
            // enabled.
            Boolean isPrint = Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);
            if (!isPrint) return;

            data = order_place.ToPrinterTemplateDataOfKitchen(true);
            data.Title = order_place.IsAddNew ? "厨打总单(加菜)" : "厨打总单";
            builder = Global.Ioc<IPrintBuilder>();
            builder.PrinterTemplateData = data;
            builder.PrinterTemplateType = PrinterTemplateType.厨打总单;
            builder.Print();

            // Split kitchen tickets are grouped by print id and sent by IP. Those groups are then
            // grouped again to print the split summary tickets.
            var datas1 = order_place.ToPrinterTemplateDataGroupByPrintId(true);
            foreach (var data1 in datas1)
            {
                data1.Title = order_place.IsAddNew ? "厨打分单(加菜)" : "厨打分单";
                builder = Global.Ioc<IPrintBuilder>();
                builder.PrinterTemplateData = data1;
                builder.PrinterTemplateType = PrinterTemplateType.厨打分单;
                builder.ByIp = true;
                builder.Print();
            }

            datas1 = datas1.ToPrinterTemplateDataGroupByPrintId();
            foreach (var data1 in datas1)
            {
                data1.Title = order_place.IsAddNew ? "分单总单(加菜)" : "分单总单";
                builder = Global.Ioc<IPrintBuilder>();
                builder.PrinterTemplateData = data1;
                builder.PrinterTemplateType = PrinterTemplateType.分单总单;
                builder.ByIp = true;
                builder.Print();
            }
        }

        #endregion

        #region 属性

        public SettleOfOrder Order
        {
            get
            {
                return this.order;
            }
            set
            {
                var oldValue = this.order;

                // The subscription moves only when Set reports a change, so assigning the same
                // order twice does not add a second handler.
                if (this.Set(ref this.order, value, q => q.Order))
                {
                    if (oldValue != null)
                        oldValue.Products.CollectionChanged -= this.OnProductsCollectionChanged;
                    if (value != null)
                        value.Products.CollectionChanged += this.OnProductsCollectionChanged;
                }
            }
        }
        public String SearchTxt
        {
            get
            {
                return this.searchTxt;
            }
            set
            {
                this.Set(ref this.searchTxt, value, q => q.SearchTxt);
            }
        }
        public Action<String> Search { get; set; }
        public int Status
        {
            get { return this.status; }
            // OnStatusChanged runs only on an actual change, so setting the same status again does
            // not rebuild the buttons.
            set { if (this.Set(ref this.status, value, q => q.Status)) this.OnStatusChanged(); }
        }
        public ObservableCollection<String> Operations { get; }
        public int CountInShopping
        {
            get { return this.countInShopping; }
            set { this.Set(ref this.countInShopping, value, q => q.CountInShopping); }
        }
        public int CountOfWaitToReceive
        {
            get { return this.countOfWaitToReceive; }
            set { this.Set(ref this.countOfWaitToReceive, value, q => q.CountOfWaitToReceive); }
        }
        public ISettleViewModel SettleViewModel { get; set; }

        #endregion
    }
}
