/*
 * Drives the counter cart for one dining table. LoadTable binds a table and its order, the view's
 * product list is kept in step with Order.Products, and Status (1 idle, 2 new dishes in the cart,
 * 3 dining, 4 adding dishes) decides which of seven operation slots the view offers. Operation
 * names reach OperateExecute as strings and are dispatched to table, order and kitchen actions.
 * Actions that call a service show a loading view, run the call through ThreadHelper.CreateThread
 * and handle the result in a DispatcherHelper callback, where a cancelled loading view suppresses
 * error prompts. Reset releases the table and detaches handlers from the old order.
 */
using Selvania.Catering.Views.Counter;
using Selvania.Common;
using Selvania.Common.Extension;
using static Selvania.Common.Global;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace Selvania.Catering.ViewModels.Counter {
    sealed class CounterCartController : Common.Command.ViewModelBase<Views.Counter.CounterCart> {
        /// <summary>
        /// A new guid per instance names the background update task, so every BeginUpdate from this
        /// controller uses the same key.
        /// </summary>
        public CounterCartController() {
            guid = Guid.NewGuid().ToString();
            // There are seven fixed slots. UpdateOperations overwrites them by index, and null
            // marks an empty slot.
            Operations = new ObservableCollection<string>() { null, null, null, null, null, null, null };
            this.SettleViewModel = Global.Ioc<ISettleViewModel>();
        }

        public ICommand SearchCommand { get; private set; }
        public ICommand NumberOfPeopleCommand { get; private set; }
        public ICommand OperateCommand { get; private set; }
        public ICommand NavCommand { get; private set; }
        public ICommand PlaceOrderCommand { get; private set; }
        public ICommand SettleCommand { get; private set; }
        protected override void InitCommand() {
            base.InitCommand();
            this.SearchCommand = new DelegateCommand((obj) => this.SearchExecute());
            this.NumberOfPeopleCommand = new DelegateCommand((obj) => this.NumberOfPeopleExecute());
            this.OperateCommand = new DelegateCommand((obj) => this.OperateExecute(obj));
            this.NavCommand = new DelegateCommand((obj) => this.NavExecute());
            // The can-execute rules tie the shortcut buttons to Status: placing an order needs new
            // dishes in the cart (2), and settling needs normal dining (3).
            this.PlaceOrderCommand = new DelegateCommand(this.PlaceOrderExecute, (obj) => this.Status == 2);
            this.SettleCommand = new DelegateCommand(this.SettleExecute, (obj) => this.Status == 3);
        }
        private void SearchExecute() {
            // The trimmed text, which may be null, goes to the Search callback, and then the box
            // is cleared.
            this.Search?.Invoke(this.SearchTxt?.Trim());
            this.SearchTxt = null;
        }
        private void NumberOfPeopleExecute() {
            // The keypad opens with the current head count, and the number is only saved through
            // NumberOfPeopleConfirm after it passes Verify.
            var view = Global.Ioc<INumberKeypad>();
            view.Number = this.Table.NumberOfPeople;
            view.Title = "就餐人数";
            view.Tips = "请输入整数";
            view.Confirmed = (val) => this.NumberOfPeopleConfirm((int)val);
            // Only positive whole numbers pass. For example, 3 passes, 2.5 fails because (int)2.5
            // is 2, and 0 fails the sign test.
            view.Verify = (val) => new ResultInfo<bool> { IsSucc = val > 0 && (int)val == val, Msg = "请输入正整数" };
            view.Show();
        }
        private void OperateExecute(object obj) {
            var operate = obj as string;
            // These names are the same strings UpdateOperations puts into the slots, so renaming
            // one needs both places changed. An unknown name does nothing.
            switch (operate) {
                case "清桌": this.ClearTable(); break;
                case "复制菜单": this.CopyTable(); break;
                case "清空": this.EmptyShopping(); break;
                case "等叫": this.WaitForCallUp(); break;
                case "取消等叫": this.CancelWaitForCallUp(); break;
                case "下单": this.PlaceOrder(); break;
                case "加菜": this.AddFood(); break;
                case "取消加菜": this.CancelAddFood(); break;
                case "催菜": this.PushFood(); break;
                case "退菜": this.ReturnFood(); break;
                case "叫起": this.CallUp(); break;
                case "并台": this.MargeTable(); break;
                case "换台": this.ChangeTable(); break;
                // 收款 opens the settle view directly instead of going through a method in this
                // class.
                case "收款": Global.Ioc<ISettle>().Show(); break;
                case "快速收银": this.AddQuickProduct(); break;
            }
        }
        private void NavExecute() {
            Global.Ioc<IAppIndex>().ToggleNavBar();
        }
        private void PlaceOrderExecute(object obj) {
            // The toolbar shortcuts reuse the string dispatch, so they act exactly like the slot
            // buttons.
            this.OperateExecute("下单");
        }
        private void SettleExecute(object obj) {
            this.OperateExecute("收款");
        }
        /// <summary>
        /// 加载桌台
        /// </summary>
        /// <param name="table"></param>
        public void LoadTable(CateringTable table) {
            // Table is set before Update runs because Update reads Table.Status. Setting Order
            // attaches handlers, Update fixes Status, and then UpdateProducts rebuilds the view
            // items.
            this.Table = table;
            this.Order = table.Order;
            this.Update();
            this.UpdateProducts();
        }
        /// <summary>
        /// 重置
        /// </summary>
        public void Reset() {
            // New dishes left unsubmitted in an add-mode cart (Status 2) are removed from the
            // order before the table is released.
            if (this.Order != null && this.Order.IsAddNew && this.Status == 2) this.EmptyShopping();
            // Clearing Order through the property detaches the collection and item handlers from
            // the old order.
            this.Order = null;
            this.Table = null;
            this.ClearProducts();
            this.CountInShopping = 0;
            this.Status = 0;
        }

        /// <summary>
        /// 桌台
        /// </summary>
        public CateringTable Table {
            get { return this.table; }
            set { this.Set(ref this.table, value, q => q.Table); }
        } private CateringTable table;
        /// <summary>
        /// 订单
        /// </summary>
        public SettleOfOrder Order {
            get { return this.order; }
            set {
                // The old order is captured first because Set replaces the field before the
                // handlers can be moved.
                var oder_old = this.order;
                // Handlers move only when the order really changes, so assigning the same order
                // again does not subscribe twice.
                if (this.Set(ref this.order, value, q => q.Order)) {
                    this.DetachOrder(oder_old);
                    this.AttachOrder(value);
                }
            }
        }
        private SettleOfOrder order;
        /// <summary>
        /// 搜索文本
        /// </summary>
        public string SearchTxt {
            get { return this.searchTxt; }
            set { this.Set(ref this.searchTxt, value, q => q.SearchTxt); }
        } private string searchTxt;
        /// <summary>
        /// 搜索命令
        /// </summary>
        public Action<string> Search { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        /// <remarks>
        /// <para>1.空闲</para>
        /// <para>2.购物车有多个菜品，并且状态为新的菜品</para>
        /// <para>3.正常就餐</para>
        /// <para>4.加菜中</para>
        /// </remarks>
        public int Status {
            get { return this.status; }
            set {
                // Every real Status change rewrites the operation slots.
                if (this.Set(ref this.status, value, q => q.Status)) this.UpdateOperations();
            }
        } private int status;
        /// <summary>
        /// 操作集合
        /// </summary>
        public ObservableCollection<string> Operations { get; }
        /// <summary>
        /// 在购物的数量
        /// </summary>
        public int CountInShopping {
            get { return this.countInShopping; }
            set { this.Set(ref this.countInShopping, value, q => q.CountInShopping); }
        } private int countInShopping;

        private string guid;
        public ISettleViewModel SettleViewModel { get; set; }

        private void BeginUpdate() {
            // Update is scheduled through DispatcherHelper.RunInBackground under this instance's
            // guid instead of running inside the collection-changed handler.
            DispatcherHelper.RunInBackground(new DelegateInfo {
                Name = this.guid,
                Task = new Action(this.Update),
            }, true);
        }
        private void Update() {
            // With no order loaded there is nothing to count, so Status keeps its value.
            if (this.Order == null) return;
            // Products whose OnlineId is 0 are left out of both the count and the status check.
            // Quick-sale items use OnlineId -1, so they are counted.
            var ps = this.Order.Products.Where(q => q.Product.OnlineId != 0);
            this.CountInShopping = ps.Count();
            var count = ps.Where(q => q.IsNew).Count();
            // Any new dish forces Status 2. Otherwise Status follows the table: table status 1
            // gives 1, and 2 or 6 gives 4 in add mode or 3 otherwise (for example, table 6 with
            // IsAddNew false gives 3). Any other table status leaves Status as it was.
            if (count > 0) this.Status = 2;
            else
                switch (this.Table.Status) {
                    case 1: this.Status = 1; break;
                    case 2:
                    case 6:
                        this.Status = this.Order.IsAddNew ? 4 : 3;
                        break;
                }
        }
        private void UpdateOperations() {
            // Status 0, set by Reset, matches no case, so the slots keep their previous labels.
            switch (this.Status) {
                case 1:
                    /* 空闲 */
                    this.Operations[0] = ("清桌");
                    this.Operations[1] = ("复制菜单");
                    this.Operations[2] = (null);
                    this.Operations[3] = (null);
                    this.Operations[4] = (null);
                    this.Operations[5] = (null);
                    this.Operations[6] = ("快速收银");
                    break;
                case 2:
                    /* 购物车有多个菜品，并且状态都是新的 */
                    this.Operations[0] = ("清空");
                    this.Operations[1] = ("等叫");
                    this.Operations[2] = (null);
                    this.Operations[3] = (null);
                    this.Operations[4] = (null);
                    this.Operations[5] = (null);
                    this.Operations[6] = ("下单");
                    break;
                case 3:
                    /* 正常就餐 */
                    this.Operations[0] = ("加菜");
                    this.Operations[1] = ("催菜");
                    // The third slot shows 退菜 when the order has products and is either
                    // anti-settled or has a dish not fully returned (StatusOfReturn != 2). When
                    // every dish is returned, the slot offers 清桌.
                    this.Operations[2] = (this.Order.Products.Count > 0 && (this.Order.IsAntiSettlement || this.Order.Products.Any(q => q.StatusOfReturn != 2)) ? "退菜" : "清桌");
                    this.Operations[3] = ("叫起");
                    this.Operations[4] = ("并台");
                    this.Operations[5] = ("换台");
                    this.Operations[6] = ("收款");
                    break;
                case 4:
                    /* 加菜中 */
                    this.Operations[0] = ("取消加菜");
                    this.Operations[1] = (null);
                    this.Operations[2] = (null);
                    this.Operations[3] = (null);
                    this.Operations[4] = (null);
                    this.Operations[5] = (null);
                    this.Operations[6] = (null);
                    break;
            }
        }
        /// <summary>
        /// Subscribes to the collection and to every product already in it, so list changes and
        /// return-status changes reach this controller.
        /// </summary>
        private void AttachOrder(SettleOfOrder order) {
            if (order == null) return;
            order.Products.CollectionChanged += this.OnProductsCollectionChanged;
            foreach (var product in order.Products) {
                product.PropertyChanged += this.OnProductChanged;
            }
        }
        /// <summary>
        /// Mirrors AttachOrder. It is called with the previous order before the new one is
        /// attached.
        /// </summary>
        private void DetachOrder(SettleOfOrder order) {
            if (order == null) return;
            order.Products.CollectionChanged -= this.OnProductsCollectionChanged;
            foreach (var product in order.Products) {
                product.PropertyChanged -= this.OnProductChanged;
            }
        }
        private void OnProductsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Every collection change schedules a status update first, and then the change is
            // mirrored into the view's Products list.
            this.BeginUpdate();
            switch (e.Action) {
                // A reset event carries no removed items, so all view items are cleared.
                case NotifyCollectionChangedAction.Reset: this.ClearProducts(); break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null) {
                        foreach (SettleOfProduct item in e.OldItems) {
                            // Only new, unsubmitted items are taken out of the view here.
                            // Submitted dishes removed from the order keep their view item and
                            // handler.
                            if (!item.IsNew) continue;
                            item.PropertyChanged -= this.OnProductChanged;
                            // The view item is found by matching the IGoods wrapper's Product to
                            // the removed product. Only the first match is disposed and removed.
                            for (var i = 0; i < base.AssociatedObject.Products.Count; i++) {
                                var refelct = base.AssociatedObject.Products[i] as Interfaces.IGoods;
                                if (refelct.Product == item) {
                                    (refelct as IDisposable)?.Dispose();
                                    base.AssociatedObject.Products.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null) {
                        foreach (SettleOfProduct item in e.NewItems) {
                            // Added products are subscribed so that a later StatusOfReturn change
                            // refreshes the slots.
                            item.PropertyChanged += this.OnProductChanged;
                            this.AddProduct(item);
                        }
                    }
                    break;
            }
        }
        private void OnProductChanged(object sender, PropertyChangedEventArgs e) {
            // Only StatusOfReturn is watched, because it decides between 退菜 and 清桌 in the third
            // slot.
            if (e.PropertyName == "StatusOfReturn") this.UpdateOperations();
        }
        private void ClearProducts() {
            // The loop walks backwards so RemoveAt never shifts an item that has not been visited
            // yet. Each item's handler is detached, and the wrapper is disposed when it implements
            // IDisposable.
            for (var i = base.AssociatedObject.Products.Count-1; i >= 0 ; i--) {
                var refelct = base.AssociatedObject.Products[i] as Interfaces.IGoods;
                var item = refelct.Product;
                item.PropertyChanged -= this.OnProductChanged;
                (refelct as IDisposable)?.Dispose();
                base.AssociatedObject.Products.RemoveAt(i);
            }
        }
        private void AddProduct(SettleOfProduct product) {
            // Wrapper choice: a new item with OnlineId 0 gets FoodsOfService, any other new item
            // gets FoodsOfNew, and a submitted item gets FoodsOfExisted. All are inserted at index
            // 0, so the latest appears first.
            if (product.IsNew && product.Product.OnlineId == 0) {
                base.AssociatedObject.Products.Insert(0, new FoodsOfService(product));
            } else if (product.IsNew) {
                base.AssociatedObject.Products.Insert(0, new FoodsOfNew(product));
            } else {
                base.AssociatedObject.Products.Insert(0, new FoodsOfExisted(product));
            }
        }
        private void UpdateProducts() {
            // This is a full rebuild. Because AddProduct inserts at the top, the last product in
            // the order ends up first in the view.
            this.ClearProducts();
            foreach (var product in this.Order.Products) {
                this.AddProduct(product);
            }
        }
        /// <summary>
        /// 设置客用人数
        /// </summary>
        /// <remarks>
        /// <para>做数据库操作，同时更新桌台和订单</para>
        /// </remarks>
        private void NumberOfPeopleConfirm(int val) {
            // Updates the table's head count and then, if the table has an order, the order's head
            // count. The local NumberOfPeople changes only after both succeed.
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(state => {
                var ret = new ResultInfo<bool>();
                try {
                    /* 餐台 */
                    var result_table = OrderService.UpdateTableRowByRowName(
                        Global.Setting.Token,
                        "sv_catering_table",
                        $"sv_table_use_number={val}",
                        $"sv_table_id='{state.OnlineId}'");
                    // When a step fails, ret keeps IsSucc false, and the finally block still
                    // reports back to the dispatcher with the failure message.
                    if (!result_table.IsSucc) {
                        ret.Msg = result_table.Msg;
                        return;
                    }
                    /* 订单 */
                    if (state.Order != null) {
                        var result_order = OrderService.UpdateTableRowByRowName(
                                Global.Setting.Token,
                                "without_list",
                                $"sv_person_num={val}",
                                $"sv_without_list_id='{state.Order.WithoutListId}'");
                        if (!result_order.IsSucc) {
                            ret.Msg = result_order.Msg;
                            return;
                        }
                    }
                    // Data and IsSucc are both set to true only after every update has succeeded.
                    ret.Data = ret.IsSucc = true;
                } finally {
                    DispatcherHelper.Invoke((result, table) => {
                        // If the user cancelled the loading view, the result is dropped and the
                        // local head count is left unchanged.
                        if (loading.IsCanceled) return;
                        loading.Close();
                        if (!result.IsSucc) {
                            PromptHelper.Show(result.Msg);
                        } else table.NumberOfPeople = val;
                    }, ret, state);
                }
            }, this.Table);
        }
        /// <summary>
        /// 清桌：开启清台提醒时先询问
        /// </summary>
        private void ClearTable() {
            // The user setting ReceptionCashierSet/IsAlertClearTable, false by default, decides
            // whether a confirm dialog comes first.
            if (Global.Ioc<IUserManager>().GetUserConfigIsEnable("ReceptionCashierSet", "IsAlertClearTable", false)) {
                var confirm = Global.Ioc<IConfirm>();
                confirm.Text = "是否确认清台？";
                confirm.Confirmed = this.ConfirmedOfClearTable;
                confirm.Show();
            } else this.ConfirmedOfClearTable();
        }
        /// <summary>
        /// 确认清桌
        /// </summary>
        private void ConfirmedOfClearTable() {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(state => {
                var argument = new OperateCateringTableModel {
                    OperateTableId = state.OnlineId,
                    OperateType = EnumOperateCateringTable.ClearTable,
                };
                ResultInfo<bool> result = null;
                // In offline mode the offline service is called without a token; otherwise the
                // online service is called with the session token.
                if (Global.IsOffline) result = CateringService.OperateCateringTableByOperateTypeOffline(argument);
                else result = CateringService.OperateCateringTableByOperateType(Global.Setting.Token, argument);
                DispatcherHelper.Invoke((result_p, state_p) => {
                    loading.Close();
                    if (!result_p.IsSucc) {
                        if(!loading.IsCanceled) PromptHelper.Show(result_p.Msg);
                    } else {
                        // On success the table is marked status 0, other clients are asked to
                        // refresh their desks over the socket, the table list reloads and the UI
                        // returns to the 餐台 menu.
                        state_p.Status = 0;
                        PromptHelper.Show(Msg.Operate_Success);
                        Global.Ioc<IAppSocket>().SendSocket("common_by_shop_refresh_desk_server");
                        Global.Ioc<ITableManager>().Reload();
                        Global.Ioc<IAppIndex>().SelectMenu("餐台");
                    }
                }, result, state);
            }, this.Table);
        }
        /// <summary>
        /// 复制菜单
        /// </summary>
        private void CopyTable() {
            // The table picked here has its order loaded and copied into this cart.
            var picker = new TablePicker() { UsingState = 2, Picked = this.PickedOfCopyTable };
            picker.Show();
        }
        /// <summary>
        /// 桌台选择后确认
        /// </summary>
        /// <param name="table"></param>
        private void PickedOfCopyTable(CateringTable table) {
            // The source table's order is fetched first, and copying happens only in the success
            // callback.
            this.BeginLoadWithoutListDetail(table, () => {
                var order = table.Order;
                var productOfOutOfStocks = new System.Collections.Generic.List<string>();
                foreach (var product in order.Products) {
                    var item = product.Product;
                    // Products with OnlineId 0 are skipped and never copied.
                    if (item.OnlineId == 0) continue;
                    /* 检测库存 */
                    var result = Global.Ioc<IInventoryManager>().CanBuy(product, product.QuantityOfBuy);
                    if (!result.IsSucc) {
                        // Stock check: a null or zero remainder means the dish is sold out and
                        // skipped. A positive remainder caps the quantity; for example, 5 ordered
                        // with 2 left copies 2 and reports the name followed by 仅剩2.
                        if (!result.Data.HasValue || result.Data.Value == 0) {
                            productOfOutOfStocks.Add(item.Name + "已售完");
                            continue;
                        } else {
                            productOfOutOfStocks.Add($"{item.Name}仅剩{result.Data.Value.ToString("0.###")}");
                            product.QuantityOfBuy = (double)result.Data;
                        }
                    }
                    // Copied products are marked new and added to this order. Through the
                    // collection handler, this adds view items and moves Status to 2.
                    product.IsNew = true;
                    this.Order.Products.Add(product);
                }
                /* 提示售空菜品 */
                if (productOfOutOfStocks.Count == 0) return;
                // All stock messages are shown together, one per line, for three seconds.
                PromptHelper.Show(String.Join(Environment.NewLine, productOfOutOfStocks), 3000);
            });
        }
        /// <summary>
        /// 加载订单详情
        /// </summary>
        /// <param name="table"></param>
        /// <param name="succeedCallback"></param>
        public void BeginLoadWithoutListDetail(CateringTable table, Action succeedCallback) {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(delegate (CateringTable state) {
                var ret = this.LoadWithoutListDetail(state);
                // On success the table receives the loaded order and its bill id before the
                // callback runs, so the callback can read table.Order.
                DispatcherHelper.Invoke((result, table_p) => {
                    loading.Close();
                    if (!result.IsSucc) {
                        if(!loading.IsCanceled) PromptHelper.Show(result.Msg);
                    } else {
                        table_p.Order = result.Data;
                        table_p.WithoutListId = result.Data.WithoutListId;
                        succeedCallback();
                    }
                }, ret, state);
            }, table);
        }
        /// <summary>
        /// 加载账单详情
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private ResultInfo<SettleOfOrder> LoadWithoutListDetail(CateringTable table) {
            ResultInfo<SettleOfOrder> result = null;
            // With a known WithoutListId the bill is fetched by that id with table id 0. Otherwise
            // it is fetched by the table's OnlineId with bill id 0.
            if (Global.IsOffline) {
                if (table.WithoutListId > 0) result = OrderService.GetGuandanmModelByTableIdOffline(table);
                else result = OrderService.GetGuandanmModelByTableIdOffline(table);
            } else {
                if (table.WithoutListId > 0) result = OrderService.GetGuandanmModelByTableId(Global.Setting.Token, 0, table.WithoutListId);
                else result = OrderService.GetGuandanmModelByTableId(Global.Setting.Token, table.OnlineId, 0);
            }
            return result;
        }
        /// <summary>
        /// 添加快速商品到购物车
        /// </summary>
        private void AddQuickProduct() {
            var number = Global.Ioc<INumberKeypad>();
            number.Title = "金额";
            number.Tips = "请输入快收金额";
            // Any positive amount is accepted; 0 and negative amounts are rejected with the
            // prompt.
            number.Verify = (val) => new ResultInfo<bool> {
                IsSucc = val > 0,
                Msg = "请输入大于0的金额"
            };
            number.Confirmed = (val) => {
                /* 添加无码商品到购物车 */
                var product = new Product {
                    OnlineId = -1,
                    Name = "无码商品",
                    UnitPriceOfOriginal = val,
                };
                var member = Global.Ioc<ISettle>().Member;
                // A member discount is used when GetDiscount returns one; otherwise the factor 1
                // leaves the price unchanged.
                var disc = product.GetDiscount(member);
                var product_new = product.ToSettleOfProduct(1, disc.HasValue ? disc.Value : 1);
                product_new.IsNew = true;
                // Adding the item to the order creates its view item and schedules a status update
                // through the collection handler.
                this.Order.Products.Add(product_new);
            };
            number.Show();
        }
        private void PushFood() {
            // Dishes that can be rushed are submitted, not IsCross, not fully returned and not
            // waiting for call-up (StatusOfCallUp 1).
            var products = Global.Ioc<ICounter>().Order.Products
                .Where(q => !q.IsNew && !q.IsCross && q.StatusOfReturn != 2 && q.StatusOfCallUp != 1);
            if (products.Count() == 0) {
                PromptHelper.Show("没有菜单可催，请先上菜品");
                return;
            }
            /* 判断是否可以打印总单 */
            var st = Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);
            // Rushing is done only by printing, so the action stops when the kitchen print switch
            // is off.
            if (!st) {
                PromptHelper.Show("还没有设置打印机，无法进行催菜");
                return;
            }
            // The order is copied, and the copy's products are replaced with the eligible dishes
            // so the printouts list only those.
            var order_print = Global.Ioc<ICounter>().Order.Copy();
            order_print.Products.Clear();
            foreach (var item in products) {
                order_print.Products.Add(item);
            }
            PrinterTemplateData template;
            IPrintBuilder builder;
            /* 打印总单 */
            template = order_print.ToPrinterTemplateDataOfKitchen(false);
            template.Title = "催菜总单";
            builder = Global.Ioc<IPrintBuilder>();
            builder.PrinterTemplateData = template;
            builder.PrinterTemplateType = PrinterTemplateType.WholeOrderPushMenu;
            builder.Print();
            /* 打印分单 */
            var templates = order_print.ToPrinterTemplateDataGroupByPrintId(false);
            foreach (var item in templates) {
                item.Title = "催菜单";
                builder = Global.Ioc<IPrintBuilder>();
                builder.PrinterTemplateData = item;
                builder.PrinterTemplateType = PrinterTemplateType.PushMenu;
                builder.ByIp = true;
                builder.Print();
            }
            PromptHelper.Show(Msg.Operate_Success);
        }
        private void ReturnFood() {
            // Dishes that can be returned are submitted, not IsCross and not already returned.
            var products = this.Order.Products
                .Where(q => !q.IsNew && !q.IsCross && q.StatusOfReturn != 2);
            if (products.Count() == 0) {
                PromptHelper.Show("没有菜单可退，请先上菜品");
                return;
            }
            var cfg = Global.Ioc<IUserManager>().GetUserConfigDetail("ReceptionCashierSet", "Return_Vegetables_Pwd");
            // A password is asked for only when the setting is enabled and has a non-empty value.
            // Otherwise the return goes ahead directly.
            if (cfg != null && cfg.IsEnabled && !String.IsNullOrEmpty(cfg.Value)) {
                var view = Global.Ioc<IInputPassword>();
                view.Label = "退菜密码：";
                view.Verify = (pwd) => this.VerifyOfReturnPassword(cfg.Value, pwd);
                view.Confirmed = (pwd) => {
                    this.ConfirmOfReturnPassword(products, pwd);
                };
                view.Show();
            } else this.ConfirmOfReturnPassword(products, null);
        }
        private ResultInfo<bool> VerifyOfReturnPassword(string value, string pwd) {
            var ret = new ResultInfo<bool>();
            // The entry is hashed with EncryptHelper.GetMd5String and compared as a string with
            // the stored value, so the setting must hold a hash in the same format.
            var pwd_m = EncryptHelper.GetMd5String(pwd);
            if (pwd_m != value) {
                ret.Msg = "密码不正确";
                return ret;
            }
            ret.IsSucc = true;
            return ret;
        }
        private void ConfirmOfReturnPassword(System.Collections.Generic.IEnumerable<SettleOfProduct> products, string pwd) {
            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在退菜...";
            loading.Show();
            ThreadHelper.CreateThread(() => {
                /* 退菜 */
                var result = OrderService.CancelWithOrderWithTable(Global.Setting.Token, Global.Ioc<ICounter>().Order.WithoutListId, true);
                DispatcherHelper.Invoke(() => {
                    loading.Close();
                    if (!result.IsSucc) {
                        if(!loading.IsCanceled) PromptHelper.Show(result.Msg);
                    } else {
                        PromptHelper.Show(Msg.Operate_Success);
                        this.UpdateOperations();
                        // After success the table amount is set to 0, and each eligible dish is
                        // marked returned and passed to SetInventoryOfReturn before any printing.
                        Global.Ioc<ICounter>().Table.Amount = 0;
                        /* 更新退菜商品状态 */
                        var order_print = Global.Ioc<ICounter>().Order.Copy();
                        foreach (var item in products) {
                            // Setting StatusOfReturn to 2 fires OnProductChanged for attached
                            // items, which refreshes the operation slots again.
                            item.StatusOfReturn = 2;
                            order_print.Products.Add(item);
                            /* 库存处理 */
                            Global.Ioc<IInventoryManager>().SetInventoryOfReturn(item, false);
                        }
                        /* 判断是否可以打印 */
                        var st = Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);
                        // Without the kitchen print switch the return is complete and nothing is
                        // printed.
                        if (!st) return;
                        PrinterTemplateData template;
                        IPrintBuilder builder;
                        /* 打印总单 */
                        template = order_print.ToPrinterTemplateDataOfKitchen(false);
                        template.Title = "退菜总单";
                        builder = Global.Ioc<IPrintBuilder>();
                        builder.PrinterTemplateData = template;
                        builder.PrinterTemplateType = PrinterTemplateType.WholeOrderReturnMenu;
                        builder.Print();
                        /* 打印分单 */
                        var templates = order_print.ToPrinterTemplateDataGroupByPrintId(false);
                        foreach (var item in templates) {
                            item.Title = "退菜单";
                            builder = Global.Ioc<IPrintBuilder>();
                            builder.PrinterTemplateData = item;
                            builder.PrinterTemplateType = PrinterTemplateType.ReturnMenu;
                            builder.ByIp = true;
                            builder.Print();
                        }
                    }
                }, DispatcherPriority.Normal);
            });
        }
        private void CallUp() {
            var products = Global.Ioc<ICounter>().Order.Products
                .Where(q => !q.IsNew && q.StatusOfCallUp == 1 && !q.IsCross && q.StatusOfReturn != 2);
            if (products.Count() == 0) {
                PromptHelper.Show("没有菜单可叫起，请先上菜品");
                return;
            }
            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在叫起...";
            loading.Show();
            ThreadHelper.CreateThread(() => {
                /* 叫起 */
                var result = OrderService.UpdateTableRowByRowName(
                    Global.Setting.Token,
                    "without_product",
                    "sv_is_rouse=2",
                    $"sv_without_product_id  in ({string.Join(",", products.Select(q => q.WithoutListProductId))})"
                );
                DispatcherHelper.Invoke(() => {
                    loading.Close();
                    if (!result.IsSucc) {
                        if(!loading.IsCanceled) PromptHelper.Show(result.Msg);
                    } else {
                        PromptHelper.Show(Msg.Operate_Success);
                        /* 更新叫起商品状态 */
                        var order_print = Global.Ioc<ICounter>().Order.Copy();
                        foreach (var item in products) {
                            // Local status 2 mirrors the server update, so these dishes are no
                            // longer offered for call-up.
                            item.StatusOfCallUp = 2;
                            order_print.Products.Add(item);
                        }
                        /* 判断是否可以打印 */
                        var st = Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);
                        if (!st) return;
                        PrinterTemplateData template;
                        IPrintBuilder builder;
                        /* 打印总单 */
                        template = order_print.ToPrinterTemplateDataOfKitchen(false);
                        template.Title = "叫起总单";
                        builder = Global.Ioc<IPrintBuilder>();
                        builder.PrinterTemplateData = template;
                        builder.PrinterTemplateType = PrinterTemplateType.WholeOrderCallUpMenu;
                        builder.Print();
                        /* 打印分单 */
                        var templates = order_print.ToPrinterTemplateDataGroupByPrintId(false);
                        foreach (var item in templates) {
                            item.Title = "叫起单";
                            builder = Global.Ioc<IPrintBuilder>();
                            builder.PrinterTemplateData = item;
                            builder.PrinterTemplateType = PrinterTemplateType.CallUpMenu;
                            builder.ByIp = true;
                            builder.Print();
                        }
                    }
                }, DispatcherPriority.Normal);
            });
        }
        /// <summary>
        /// 并台
        /// </summary>
        private void MargeTable() {
            // Tables with RegionId -2 are refused here, and the same check guards changing tables.
            if (this.Table.RegionId == -2) {
                PromptHelper.Show("该餐台暂不支持并台");
                return;
            }
            var picker = new TablePicker {
                UsingState = 2,
                ExcludeIds = new System.Collections.Generic.List<long> { this.Table.OnlineId },
                Picked = this.PickedOfMarge,
            };
            picker.Show();
        }
        private void PickedOfMarge(CateringTable table_new) {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            var parms = new Tuple<CateringTable, CateringTable>(this.Table, table_new);
            ThreadHelper.CreateThread(state => {
                // The merge request sends the current bill id and the target table's OnlineId.
                var result = CateringService.AndCateringTable(Global.Setting.Token, state.Item1.WithoutListId, state.Item2.OnlineId);
                DispatcherHelper.Invoke((result_p, state_p) => {
                    loading.Close();
                    if (!result_p.IsSucc) {
                        if(!loading.IsCanceled) PromptHelper.Show(result_p.Msg);
                    } else {
                        PromptHelper.Show(Msg.Operate_Success);
                        /* 刷新桌台页 */
                        Global.Ioc<IAppSocket>().SendSocket("common_by_shop_refresh_desk_server");
                        Global.Ioc<ITableManager>().Reload();
                        Global.Ioc<IAppIndex>().SelectMenu("餐台");
                        /* 判断是否可以打印 */
                        var st = Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);
                        if (!st) return;
                        // The slip names the original and the target table and carries the current
                        // time.
                        var template = new ChangeTableTemplateData {
                            Title = "并台单",
                            ChangedTime = DateTime.Now,
                            OriginalTableName = state_p.Item1.Name,
                            TargetTableName = state_p.Item2.Name,
                        };
                        var builder = Global.Ioc<IPrintBuilder>();
                        builder.ChangeTableTemplateData = template;
                        builder.PrinterTemplateType = PrinterTemplateType.ChangeTable;
                        builder.Print();
                    }
                }, result, state);
            }, parms);
        }
        /// <summary>
        /// 换台
        /// </summary>
        private void ChangeTable() {
            if (this.Table.RegionId == -2) {
                PromptHelper.Show("该餐台暂不支持换台");
                return;
            }
            var picker = new TablePicker {
                UsingState = 0,
                Picked = this.PickedOfChange,
            };
            picker.Show();
        }
        private void PickedOfChange(CateringTable table_new) {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            var parms = new Tuple<CateringTable, CateringTable>(this.Table, table_new);
            ThreadHelper.CreateThread(state => {
                // The change request carries the current table's OnlineId and the target table's
                // OnlineId.
                var argument = new OperateCateringTableModel {
                    OperateTableId = state.Item1.OnlineId,
                    OperateType = EnumOperateCateringTable.ChangeTable,
                    ChangeOrFightCateringTableId = state.Item2.OnlineId,
                };
                ResultInfo<bool> result = null;
                if (Global.IsOffline) result = CateringService.OperateCateringTableByOperateTypeOffline(argument);
                else result = CateringService.OperateCateringTableByOperateType(Global.Setting.Token, argument);
                DispatcherHelper.Invoke((result_p, state_p) => {
                    loading.Close();
                    if (!result_p.IsSucc) {
                        if (!loading.IsCanceled) PromptHelper.Show(result_p.Msg);
                    } else {
                        PromptHelper.Show(Msg.Operate_Success);
                        /* 刷新桌台页 */
                        Global.Ioc<IAppSocket>().SendSocket("common_by_shop_refresh_desk_server");
                        Global.Ioc<ITableManager>().Reload();
                        Global.Ioc<IAppIndex>().SelectMenu("餐台");
                        /* 判断是否可以打印 */
                        var st = Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);
                        if (!st) return;
                        var template = new ChangeTableTemplateData {
                            Title = "换台单",
                            ChangedTime = DateTime.Now,
                            OriginalTableName = state_p.Item1.Name,
                            TargetTableName = state_p.Item2.Name,
                        };
                        var builder = Global.Ioc<IPrintBuilder>();
                        builder.ChangeTableTemplateData = template;
                        builder.PrinterTemplateType = PrinterTemplateType.ChangeTable;
                        builder.Print();
                    }
                }, result, state);
            }, parms);
        }
        /// <summary>
        /// 加菜
        /// </summary>
        private void AddFood() {
            // Entering add mode sets IsAddNew on the order, and Status 4 leaves only 取消加菜. The
            // existing dish views are cleared so only newly added dishes show, and the settle view
            // is closed.
            this.Order.IsAddNew = true;
            this.Status = 4;
            /* 清除滞留的菜品界面 */
            this.ClearProducts();
            /* 关闭结算页 */
            Global.Ioc<ISettle>().Close();
        }
        /// <summary>
        /// 取消加菜
        /// </summary>
        private void CancelAddFood() {
            // Leaving add mode restores Status 3 and rebuilds the view from the whole order.
            this.Order.IsAddNew = false;
            this.Status = 3;
            this.UpdateProducts();
        }
        /// <summary>
        /// 清空购物车
        /// </summary>
        private void EmptyShopping() {
            var indexs = new System.Collections.Generic.List<int>();
            // Indexes are gathered from the end backwards, so removing them in that order never
            // shifts a later index; for example, new items at 1 and 3 are removed as 3 and then 1.
            // Submitted items and OnlineId 0 items stay.
            for (var i = this.Order.Products.Count - 1; i >= 0; i--) {
                var item = this.Order.Products[i];
                if (!item.IsNew || item.Product.OnlineId == 0) continue;
                indexs.Add(i);
            }
            foreach (var i in indexs) {
                this.Order.Products.RemoveAt(i);
            }
        }
        private void WaitForCallUp() {
            var confirm = Global.Ioc<IConfirm>();
            confirm.Text = "是否确认，所有菜品都进入等叫？";
            confirm.Confirmed = this.ConfirmedOfWaitForCallUp;
            confirm.Show();
        }
        /// <summary>
        /// 所有菜品等叫
        /// </summary>
        private void ConfirmedOfWaitForCallUp() {
            // Marks every new dish with a non-zero OnlineId as waiting (1) and swaps the slot
            // label to 取消等叫. CancelWaitForCallUp reverses both.
            foreach (var product in this.Order.Products.Where(q => q.IsNew && q.Product.OnlineId != 0)) {
                product.StatusOfCallUp = 1;
            }
            for (var i = 0; i < this.Operations.Count(); i++) {
                if (this.Operations[i] == "等叫")
                    this.Operations[i] = "取消等叫";
            }
        }
        /// <summary>
        /// 取消等叫
        /// </summary>
        private void CancelWaitForCallUp() {
            foreach (var product in this.Order.Products.Where(q => q.IsNew && q.Product.OnlineId != 0)) {
                product.StatusOfCallUp = 0;
            }
            for (var i = 0; i < this.Operations.Count(); i++) {
                if (this.Operations[i] == "取消等叫")
                    this.Operations[i] = "等叫";
            }
        }
        /// <summary>
        /// 下单
        /// </summary>
        private void PlaceOrder() {
            var salesclerk = Global.Setting.Salesclerk;
            // The salesclerk needs front-desk place-order permission before the confirm dialog
            // appears.
            if (!salesclerk.Permission.SalesclerkOfFront.CanPlaceOrder) {
                PromptHelper.Show("暂无下单权限");
                return;
            }
            var confirm = Global.Ioc<IConfirm>();
            confirm.Text = "是否确认下单？";
            confirm.Confirmed = this.ConfirmedOfPlaceOrder;
            confirm.Show();
        }
        /// <summary>
        /// 确认下单
        /// </summary>
        private void ConfirmedOfPlaceOrder() {
            // The order may have been reset while the confirm dialog was open.
            if (this.Order == null) return;
            this.Order.ShopName = Global.Setting.User.Shop.Name;
            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在下单...";
            loading.Show();
            ThreadHelper.CreateThread((SettleOfOrder state) => {
                ResultInfo<string> result = new ResultInfo<string>();
                var state_p = state;
                // In add mode the submission goes through a copy of the order, and the loop below
                // adds the new products to that copy. Otherwise the live order itself is
                // submitted.
                if(state.IsAddNew) state_p = state.Copy();
                try {
                    // A serial number is fetched only when the order has none. A cancel during
                    // that call returns early, and the finally block still runs the callback with
                    // IsSucc false.
                    if (String.IsNullOrEmpty(state_p.SerialNo)) {
                        ResultInfo<string> sn = Global.IsOffline ? ProductService.GetSerialNoOffline() : ProductService.GetSerialNo(Global.Setting.Token);
                        if (loading.IsCanceled) return;
                        if (!sn.IsSucc) {
                            result.Msg = sn.Msg;
                            return;
                        }
                        state_p.SerialNo = sn.Data as string;
                    }
                    if (!state_p.IsAntiSettlement) state_p.OrderTime = DateTime.Now;
                    // Every product of the live order gets the serial number, and only new
                    // products get the current order time.
                    foreach (var product in state.Products) {
                        product.SerialNo = state_p.SerialNo;
                        if (!product.IsNew) continue;
                        product.OrderTime = DateTime.Now;
                        if (state_p.IsAddNew) state_p.Products.Add(product);
                    }
                    // Bill status 3 goes through anti-settlement, whose long id is turned into the
                    // string result. Other statuses place the order online or offline.
                    if (state_p.StatusOfWithoutList == 3) {
                        ResultInfo<long> result_antistop = ProductService.AntiSettlement(Global.Setting.Token, state_p);
                        result.IsSucc = result_antistop.IsSucc;
                        result.Msg = result_antistop.Msg;
                        if (result_antistop.IsSucc) result.Data = result_antistop.Data.ToString();
                    } else result = Global.IsOffline ? ProductService.PlaceOrderWithTableOffline(state_p, state) : ProductService.PlaceOrder(Global.Setting.Token, state_p);
                } finally {
                    // The callback always runs. On success the returned serial number is written
                    // back, and CompletedOfPlaceOrder finishes with the submitted order, which is
                    // the copy in add mode.
                    DispatcherHelper.Invoke((ret, order_place) => {
                        loading.Close();
                        if (!ret.IsSucc) {
                            if(!loading.IsCanceled) PromptHelper.Show(ret.Msg);
                        } else {
                            PromptHelper.Show(Msg.Operate_Success);
                            order_place.SerialNo = ret.Data;
                            this.CompletedOfPlaceOrder(order_place);
                        }
                    }, result, state_p);
                }
            }, this.Order);
        }
        /// <summary>
        /// 下单成功，相应更新
        /// </summary>
        /// <param name="order_place"></param>
        private void CompletedOfPlaceOrder(SettleOfOrder order_place) {
            // Stock is settled for each product of the submitted order before anything is printed.
            foreach (var product in order_place.Products) {
                Global.Ioc<IInventoryManager>().SetInventoryOfSettle(product);
            }
            /* 打印宾客单和厨打单 */
            this.Print(order_place);
            var t = Global.Ioc<ICounter>().Table;
            // Table status becomes 6 for an anti-settled order and 2 otherwise, and the table
            // takes the paid amount and bill id. BeginTime is set only if it is empty.
            t.Status = order_place.IsAntiSettlement ? 6 : 2;
            t.Amount = order_place.AmountOfPaid;
            t.WithoutListId = order_place.WithoutListId;
            if (!t.BeginTime.HasValue) t.BeginTime = order_place.OrderTime;
            foreach (var item in order_place.Products) {
                // Products are marked as submitted before the counter is reset.
                item.IsNew = false;
            }
            // After the counter is reset, other clients are asked to refresh their desks, the
            // table list reloads and the UI returns to 餐台.
            Global.Ioc<ICounter>().Reset();
            Global.Ioc<IAppSocket>().SendSocket("common_by_shop_refresh_desk_server");
            Global.Ioc<ITableManager>().Reload();
            Global.Ioc<IAppIndex>().SelectMenu("餐台");
        }

        private void Print(SettleOfOrder order_place) {
            /* 打印宾客单 */
            var data_guest = order_place.ToPrinterTemplateDataFromWithoutList(Global.Setting.User.Shop);
            // Each title gets a (加菜) suffix when the submitted order is in add mode.
            data_guest.Title = order_place.IsAddNew ? "宾客单(加菜)" : "宾客单";
            var builder = Global.Ioc<IPrintBuilder>();
            builder.PrinterTemplateData = data_guest;
            builder.PrinterTemplateType = PrinterTemplateType.CustomerOrder;
            builder.Print();
            /* 打印标签 */
            var data_labels = this.Order.ToLabelTemplateData(Global.Setting.User.Shop, true);
            /* 本地天知道有没有设置标签纸，所以采用IP方式。不然的话一张也不打印出来 */
            foreach (var item in data_labels) {
                // Labels are built from this.Order rather than order_place, and each entry's Value
                // sets the number of copies.
                builder = Global.Ioc<IPrintBuilder>();
                builder.LabelTemplateData = item.Key;
                builder.PrinterTemplateType = PrinterTemplateType.Label;
                builder.Copies = item.Value;
                builder.ByIp = true;
                builder.Print();
            }
            /* 是否需要打印后厨单 */
            var ret=Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);
            // Kitchen slips print only when the kitchen print switch is on; the guest slip and
            // labels have already printed by this point.
            if (!ret)return;
            /* 打印厨打总单 */
            var data_kitchen = order_place.ToPrinterTemplateDataOfKitchen(true);
            data_kitchen.Title = order_place.IsAddNew ? "厨打总单(加菜)" : "厨打总单";
            builder = Global.Ioc<IPrintBuilder>();
            builder.PrinterTemplateData = data_kitchen;
            builder.PrinterTemplateType = PrinterTemplateType.WholeOrder;
            builder.Print();
            /* 打印分单单 */
            var datas_kitchen = order_place.ToPrinterTemplateDataGroupByPrintId(true);
            foreach (var item in datas_kitchen) {
                item.Title = order_place.IsAddNew ? "厨打分单(加菜)" : "厨打分单";
                builder = Global.Ioc<IPrintBuilder>();
                builder.PrinterTemplateData = item;
                builder.PrinterTemplateType = PrinterTemplateType.KitchenOrder;
                builder.ByIp = true;
                builder.Print();
            }
            // The per-printer slips are grouped again with ToPrinterTemplateDataGroupByPrintId,
            // and each result is printed as a KitchenOrderMaster slip by IP.
            datas_kitchen = datas_kitchen.ToPrinterTemplateDataGroupByPrintId();
            /* 打印分单总单 */
            foreach (var item in datas_kitchen) {
                item.Title = order_place.IsAddNew ? "分单总单(加菜)" : "分单总单";
                builder = Global.Ioc<IPrintBuilder>();
                builder.PrinterTemplateData = item;
                builder.PrinterTemplateType = PrinterTemplateType.KitchenOrderMaster;
                builder.ByIp = true;
                builder.Print();
            }
        }
    }
}
