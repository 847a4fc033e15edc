using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Selvania.Catering.Utils;
using Selvania.Catering.ViewModels.Counter;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using Xunit;

namespace Selvania.Tests
{
    /// <summary>
    /// The dine-in (table service) job of Selvania.Catering as the program joins it in dine-in mode (Setting.IsDinner), against
    /// the API stand-in: the Selvania.Catering CounterPageController, FoodsOfExistedController, TableManagerController and
    /// SettlementPageController run as they are. CounterCartController is a ViewModelBase of the CounterCart view
    /// (a WPF type), and TableManager/TablePicker are views, so their steps are followed through the code: the DAL
    /// calls they make, with the arguments they pass (file:line in each comment).
    /// </summary>
    public class DineInTests : IDisposable
    {
        static readonly Assembly Catering = typeof(SettlementPageController).Assembly;

        readonly User user = Global.Setting.User;
        readonly string token = Global.Setting.Token;
        readonly Salesclerk salesclerk = Global.Setting.Salesclerk;
        readonly List<Product> products = Global.Setting.Products;
        readonly bool isDinner = Global.Setting.IsDinner;
        readonly bool isOffline = Global.IsOffline;
        readonly string serverUrl = Global.ServerUrl;
        readonly ApiServer.Server server;

        public DineInTests()
        {
            // As the dine-in start binds them: ICounter, IAppIndex and ITableManager are screens, so stand-ins record.
            Global.Kernel.Rebind<ICounter>().To<DiCounter>().InSingletonScope();
            Global.Kernel.Rebind<IAppIndex>().To<FfAppIndex>().InSingletonScope();
            Global.Kernel.Rebind<ITableManager>().To<DiTableManager>().InSingletonScope();
            Global.Kernel.Rebind<IAppSocket>().To<DiSocket>().InSingletonScope();
            Global.Kernel.Rebind<IInventoryManager>().To<InventoryManager>();
            Global.Kernel.Rebind<ISettleViewModel>().To<SettlementPageController>().InSingletonScope();
            Global.Kernel.Rebind<IUserManager>().To<FfUserManager>().InSingletonScope();
            Global.Kernel.Rebind<ILocalConfigManager>().To<FfLocalConfigManager>().InSingletonScope();
            Global.Kernel.Rebind<IPrintBuilder>().To<FfPrintBuilder>();
            FfPrintBuilder.Printed.Clear();
            DiSocket.Sent.Clear();
            DiTableManager.Reloads = 0;

            Global.Setting.IsDinner = true;
            Global.Setting.Products = new List<Product>
            {
                new Product { OnlineId = 1, Name = "宫保鸡丁", UnitPriceOfOriginal = 28, QuantityOfStock = 100 },
                new Product { OnlineId = 2, Name = "麻婆豆腐", UnitPriceOfOriginal = 18, QuantityOfStock = 100 },
            };

            server = new ApiServer.Server();
            server.Start(FreePort());
            Global.ServerUrl = server.BaseUrl.TrimEnd('/');
            Global.IsOffline = false;
            var login = LoginService.Userlogin("13800000000", EncryptHelper.GetMd5String("123456"));
            Assert.True(login.IsSucc, login.Msg);
            Global.Setting.Token = login.Data.Item1;
            Global.Setting.User = login.Data.Item2;
            Global.Setting.Salesclerk = login.Data.Item3;
            if (Global.Setting.User.Shop == null) Global.Setting.User.Shop = new Shop { Name = "测试店" };
        }

        public void Dispose()
        {
            server.Stop();
            Global.Setting.User = user;
            Global.Setting.Token = token;
            Global.Setting.Salesclerk = salesclerk;
            Global.Setting.Products = products;
            Global.Setting.IsDinner = isDinner;
            Global.IsOffline = isOffline;
            Global.ServerUrl = serverUrl;
        }

        static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            var port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static DiCounter Counter { get { return (DiCounter)Global.Ioc<ICounter>(); } }

        static SettleOfProduct Line(long id, double quantity = 1)
        {
            var line = Global.Setting.Products.First(q => q.OnlineId == id).ToSettleOfProduct(quantity, 1);
            line.IsNew = true;
            return line;
        }

        static CateringTable Table(long id)
        {
            var board = CateringService.GetRegionAndTable(Global.Setting.Token);
            Assert.True(board.IsSucc, board.Msg);
            return board.Data.Item2.Single(q => q.OnlineId == id);
        }

        JObject Bill(long tableId)
        {
            return server.Store.OpenBills.Single(b => (long)b["sv_table_id"] == tableId);
        }

        /// <summary>
        /// TableManager.OpenTable (Selvania.Catering Views/Counter/TableManager.xaml.cs): a free table is opened with the guest
        /// count (OpenTableConfirm), a table in use gets its bill back; then CounterPage.LoadTable.
        /// </summary>
        static CateringTable OpenFromFloor(long id, int people = 2)
        {
            var table = Table(id);
            if (table.Status == 0)
            {
                var opened = CateringService.OperateCateringTableByOperateType(Global.Setting.Token, new OperateCateringTableModel
                { OperateTableId = id, OperateType = EnumOperateCateringTable.OpenTable, OpenTableNum = people });
                Assert.True(opened.IsSucc, opened.Msg);
                table.OpenTable(people);
                table.Order = new SettleOfOrder
                {
                    UserId = Global.Setting.User.UserId, Creator = Global.Setting.Salesclerk.Name ?? Global.Setting.User.CodeName, ShopName = Global.Setting.User.Shop.Name,
                    TableId = id, TableName = table.Name, NumberOfPeople = people
                };
            }
            else
            {
                var bill = OrderService.GetGuandanmModelByTableId(Global.Setting.Token, table.OnlineId, table.WithoutListId);
                Assert.True(bill.IsSucc, bill.Msg);
                // The bill is cached locally on a worker thread that serializes its Products; the cashier's
                // next dish comes later than that.
                Background.Wait();
                foreach (var product in bill.Data.Products) product.IsNew = false;
                table.Order = bill.Data;
                table.WithoutListId = bill.Data.WithoutListId;
            }
            Counter.LoadTable(table);
            Assert.Equal("点餐", FfAppIndex.Selected);
            Assert.False(Counter.Order.IsAddNew);
            return table;
        }

        /// <summary>
        /// 加菜 then 下单: CounterPage.SelectProduct calls CounterCart.AddFood (CounterCartController.AddFood:
        /// Order.IsAddNew = true) before the first new line; ConfirmedOfPlaceOrder (CounterCartController.cs:837-863)
        /// sends an add-on as Order.Copy() holding only the new lines.
        /// </summary>
        static void Order(params SettleOfProduct[] lines)
        {
            var state = Counter.Order;
            state.IsAddNew = true;
            foreach (var line in lines) state.Products.Add(line);
            var state_p = state.Copy();
            var sn = ProductService.GetSerialNo(Global.Setting.Token);
            Assert.True(sn.IsSucc, sn.Msg);
            if (string.IsNullOrEmpty(state_p.SerialNo)) state_p.SerialNo = sn.Data;
            state_p.OrderTime = DateTime.Now;
            foreach (var product in state.Products)
            {
                product.SerialNo = state_p.SerialNo;
                if (!product.IsNew) continue;
                product.OrderTime = DateTime.Now;
                state_p.Products.Add(product);
            }
            Assert.Equal(lines.Length, state_p.Products.Count);
            var placed = ProductService.PlaceOrder(Global.Setting.Token, state_p);
            Assert.True(placed.IsSucc, placed.Msg);
            // CompletedOfPlaceOrder (CounterCartController.cs:882-899): the lines are sent, the counter goes back to the floor.
            foreach (var line in lines) line.IsNew = false;
            Counter.Reset();
        }

        [Fact]
        public void OpenTable_OrderDishes_AddDishes_ReturnOne()
        {
            // Opened: the table waits with its guests and no bill.
            OpenFromFloor(1, 3);
            var a01 = Table(1);
            Assert.Equal(TableStatus.Open, a01.Status);
            Assert.Equal(3, a01.NumberOfPeople);

            // Dishes ordered onto it: one bill on the table, in use.
            Order(Line(1), Line(2, 2));
            a01 = Table(1);
            Assert.Equal(TableStatus.Potted, a01.Status);
            Assert.Equal(1, a01.CountOfWaitingOrder);
            Assert.Equal(64, a01.Amount);

            // Dishes added: the bill comes back from the floor; only the new line is sent, onto the same bill.
            var table = OpenFromFloor(1);
            Assert.Equal(2, Counter.Order.Products.Count);
            Assert.True(table.WithoutListId > 0);
            Order(Line(1));
            var lines = (JArray)Bill(1)["prlist"];
            Assert.Equal(3, lines.Count);
            Assert.Equal(92, Table(1).Amount);

            // One returned: FoodsOfExistedController on the 麻婆豆腐 line (2 portions), one portion back.
            OpenFromFloor(1);
            var tofu = Counter.Order.Products.Single(q => q.Product.OnlineId == 2);
            var line = Activator.CreateInstance(Catering.GetType("Selvania.Catering.ViewModels.Counter.FoodsOfExistedController", true), true);
            line.GetType().GetProperty("Product").SetValue(line, tofu);
            Assert.True(((ICommand)line.GetType().GetProperty("ReturnCommand").GetValue(line)).CanExecute(null));
            var verify = line.GetType().GetMethod("VerifyOfReturn", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Equal("不能大于2", ((ResultInfo<bool>)verify.Invoke(line, new object[] { 3d })).Msg);
            Assert.True(((ResultInfo<bool>)verify.Invoke(line, new object[] { 1d })).IsSucc);
            // ConfirmReturn (FoodsOfExistedController.cs:272) on its worker thread; the rest is on the UI dispatcher.
            var returned = OrderService.SubtractWithOrderFoodNumberWithCatering(Global.Setting.Token, tofu.WithoutListProductId, 1);
            Assert.True(returned.IsSucc, returned.Msg);
            var tofuLine = ((JArray)Bill(1)["prlist"]).OfType<JObject>().Single(l => (long)l["sv_without_product_id"] == tofu.WithoutListProductId);
            Assert.Equal(1, (double)tofuLine["product_num"]);
            Assert.Equal(1, (double)tofuLine["return_num"]);
            Assert.Equal(74, Table(1).Amount);
            // The kitchen's return slip (AppSocket.GetOrderReturn): the bill line keeps its price and no discount.
            var slips = OrderService.GetWithOrderReturnListPrint(Global.Setting.Token, true);
            Assert.True(slips.IsSucc, slips.Msg);
            var slip = Assert.Single(Assert.Single(slips.Data).Products);
            Assert.Equal(new double[] { 1, 1, 18 }, new[] { slip.QuantityOfBuy, slip.DiscountOfProduct, slip.UnitPriceOfOriginal });
        }

        [Fact]
        public void ChangeTable_ThenMergeIntoAnother()
        {
            OpenFromFloor(1);
            Order(Line(1));
            OpenFromFloor(2);
            Order(Line(2));

            // 换台 A01 → A03: TablePicker offers free tables (UsingState 0); PickedOfChange (CounterCartController.cs:711).
            var a01 = OpenFromFloor(1);
            var changed = CateringService.OperateCateringTableByOperateType(Global.Setting.Token, new OperateCateringTableModel
            { OperateTableId = a01.OnlineId, OperateType = EnumOperateCateringTable.ChangeTable, ChangeOrFightCateringTableId = 3 });
            Assert.True(changed.IsSucc, changed.Msg);
            Assert.Equal(0, Table(1).Status);
            Assert.Equal(TableStatus.Potted, Table(3).Status);
            Assert.Equal(28, Table(3).Amount);
            Assert.Equal(2, Table(3).NumberOfPeople);

            // 并台 A03 into A02: TablePicker offers tables in use less this one; PickedOfMarge (CounterCartController.cs:664)
            // sends the bill of this table (Table.WithoutListId, as the floor loaded it).
            var a03 = OpenFromFloor(3);
            var merged = CateringService.AndCateringTable(Global.Setting.Token, a03.WithoutListId, 2);
            Assert.True(merged.IsSucc, merged.Msg);
            Assert.Equal(0, Table(3).Status);
            Assert.Equal(46, Table(2).Amount);
            Assert.Equal(2, ((JArray)Bill(2)["prlist"]).Count);
        }

        [Fact]
        public void SettleTheBill_FreesTheTable_BackToTheFloor()
        {
            OpenFromFloor(4);
            Order(Line(1), Line(2));
            var table = OpenFromFloor(4);

            // 收款 opens ISettle with the table's bill (CounterPage.LoadTable → settle.LoadOrder).
            var settle = (SettlementPageController)Global.Ioc<ISettleViewModel>();
            settle.LoadOrder(Counter.Order);
            Assert.Equal(46, settle.AmountOfReceivable);
            settle.PaymentCommand.Execute("现金");
            settle.ChangedPaymentMoneyA(50);
            Assert.Equal(4, settle.Change);
            var order = Counter.Order;
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            Assert.True(((ResultInfo<bool>)typeof(SettlementPageController).GetMethod("CheckSettle", flags).Invoke(settle, null)).IsSucc);
            var settled = (ResultInfo<string>)typeof(SettlementPageController).GetMethod("Settle", flags).Invoke(settle, new object[] { order });
            Assert.True(settled.IsSucc, settled.Msg);
            typeof(SettlementPageController).GetMethod("CompletedOfSettle", flags).Invoke(settle, new object[] { order });

            // Dine-in after settling: the counter lets go of the table, the tills and the floor reload, 餐台 is shown.
            Assert.Null(Counter.Table);
            Assert.Contains("common_by_shop_refresh_desk_server", DiSocket.Sent);
            Assert.Equal(1, DiTableManager.Reloads);
            Assert.Equal("餐台", FfAppIndex.Selected);
            Assert.Equal(PrinterTemplateType.Settle, Assert.Single(FfPrintBuilder.Printed).PrinterTemplateType);

            // The server has the order on table V01, and the table is free again.
            var stored = server.Store.Orders.Single(o => (string)o["order_running_id"] == order.SerialNo);
            Assert.Equal(table.OnlineId, (long)stored["sv_table_id"]);
            Assert.Equal(0, Table(4).Status);
            Assert.Empty(server.Store.OpenBills);
            // The handover lists what was paid: the cash, and no 待收 of 0.
            var report = new MelveLor.ViewModel.Bill.ConnectController().Load();
            Assert.True(report.IsSucc, report.Msg);
            Assert.Equal("现金", Assert.Single(report.Data.AmountByPaymentMethod).Key);
        }

        [Fact]
        public void TableFloor_CountsAndFilterByRegionAndStatus()
        {
            OpenFromFloor(1);
            OpenFromFloor(4);
            Order(Line(1));

            // The counts TableManager.Reload shows agree with the server's own (GetCashierRegionTableInfo).
            var board = CateringService.GetRegionAndTable(Global.Setting.Token);
            Assert.True(board.IsSucc, board.Msg);
            var tables = board.Data.Item2;
            var info = CateringService.GetCashierRegionTableInfo(Global.Setting.Token);
            Assert.True(info.IsSucc, info.Msg);
            var count = info.Data.CateringTableCount;
            Assert.Equal(count.CateringTableAllCount, tables.Count);
            Assert.Equal(count.FreeStateCount, tables.Count(q => q.Status == 0));
            Assert.Equal(count.WaitForStateCount, tables.Count(q => q.Status == 1));
            Assert.Equal(count.InUseStateCount, tables.Count(q => q.Status == 2));
            Assert.Equal(count.WaitingOrderCount, tables.Count(q => q.CountOfWaitingOrder > 0));
            Assert.Equal(new[] { 4, 2, 1, 1 }, new[] { tables.Count, count.FreeStateCount, count.WaitForStateCount, count.InUseStateCount });

            // TableManagerController: the floor refilters when the list, region or status changes, not when reselected.
            var controller = Activator.CreateInstance(Catering.GetType("Selvania.Catering.ViewModels.Counter.TableManagerController", true), true);
            var type = controller.GetType();
            var filtered = 0;
            type.GetProperty("FilterCallback").SetValue(controller, new Action(() => filtered++));
            type.GetProperty("Regions").SetValue(controller, board.Data.Item1);
            type.GetProperty("AllTables").SetValue(controller, tables);
            Assert.Equal(1, filtered);
            type.GetProperty("RegionId").SetValue(controller, 2L);
            type.GetProperty("RegionId").SetValue(controller, 2L);
            Assert.Equal(2, filtered);
            type.GetProperty("Status").SetValue(controller, 2);
            type.GetProperty("Status").SetValue(controller, 2);
            Assert.Equal(3, filtered);
            // Region 包间 and in use: V01 only; the search filters once, then clears itself.
            Assert.Equal(new[] { "V01" }, tables.Where(q => q.RegionId == 2 && q.Status == 2).Select(q => q.Name));
            type.GetProperty("Search").SetValue(controller, "V");
            ((ICommand)type.GetProperty("SearchCommand").GetValue(controller)).Execute(null);
            Assert.Equal(4, filtered);
            Assert.Null(type.GetProperty("Search").GetValue(controller));
        }
    }

    /// <summary>The dine-in counter as Selvania.Catering CounterPage drives it: its CounterPageController without the screen.</summary>
    public class DiCounter : ICounter
    {
        static readonly Type ControllerType = typeof(SettlementPageController).Assembly.GetType("Selvania.Catering.ViewModels.Counter.CounterPageController", true);
        readonly object controller = Activator.CreateInstance(ControllerType, true);

        public SettleOfOrder Order { get { return (SettleOfOrder)ControllerType.GetProperty("Order").GetValue(controller); } }

        public CateringTable Table { get { return (CateringTable)ControllerType.GetProperty("Table").GetValue(controller); } }

        public void LoadTable(CateringTable table) { ControllerType.GetMethod("LoadTable").Invoke(controller, new object[] { table }); }

        /// <summary>As Selvania.Catering CounterPage: orders come only through a table.</summary>
        public void LoadOrder(SettleOfOrder order = null) { }

        public void Reset() { ControllerType.GetMethod("Reset").Invoke(controller, null); }

        /// <summary>As Selvania.Catering CounterPage.</summary>
        public void Settled() { }
    }

    public class DiTableManager : ITableManager
    {
        public static int Reloads;
        public void Reload() { Reloads++; }
    }

    public class DiSocket : IAppSocket
    {
        public static readonly List<string> Sent = new List<string>();
        public void InitSocket() { }
        public void SendSocket(string msg) { Sent.Add(msg); }
    }
}
