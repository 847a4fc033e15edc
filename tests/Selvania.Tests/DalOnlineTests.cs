/*
 * Runs the client's data-access services against an in-process API server on a loopback port, with
 * a new server and a reset database for each test. TestServer picks a free port, starts the
 * server, points the global URLs at it and logs in, so Global.Setting holds the token, user and
 * configs the tests read. Each test calls the DAL as the program does, then checks the replies
 * and, through server.Store, what the server kept. The tests share static Global state, so they
 * depend on xUnit building a new class instance per test, whose field initializer logs in again
 * and whose Dispose stops the server and turns HasNet back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MelveLor.ViewModel.Login;
using Selvania.Common;
using Selvania.DAL;
using Selvania.Model;
using Xunit;

namespace Selvania.Tests
{
    /// <summary>
    /// The API stand-in (stubs/ApiServer) in-process on a free loopback port, fresh for each test,
    /// with the client pointed at it.
    /// </summary>
    static class TestServer
    {
        /// <summary>
        /// Returns a running server. Callers must stop it, as Dispose does.
        /// </summary>
        public static ApiServer.Server Start()
        {
            // Port 0 lets the operating system choose a free loopback port. The listener only
            // reads that number and is stopped, so the server can bind the port itself.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var server = new ApiServer.Server();
            server.Start(port);
            // Both URLs point at the new server. The trailing slash is trimmed because request
            // paths begin with "/", as the unknown-call test shows.
            Global.ServerUrl = Global.LogUrl = server.BaseUrl.TrimEnd('/');
            // A failed request turns HasNet off (see NonOkAnswer_TurnsHasNetOff), so both flags
            // are set again for each new server.
            Global.IsOffline = false;
            Global.HasNet = true;
            return server;
        }

        /// <summary>A fresh database, the stand-in, and an online login as AppLoginController does it.</summary>
        public static ApiServer.Server StartAndLogin()
        {
            // The reset runs before the server starts. Fixed values below depend on it, such as
            // the first serial 1001, two regions with four tables, and one take-out order.
            TestDb.Reset();
            var server = Start();
            // Login fills Global.Setting, including the Token that every test passes on. The
            // assert message shows the server's reason if login fails.
            var login = new AppLoginController(false).Login(Account, Password);
            Assert.True(login.IsSucc, login.Msg);
            return server;
        }

        /// <summary>
        /// These must match the seeded account. The config test logs in again with the MD5 of the
        /// password, as LoginService.Userlogin expects.
        /// </summary>
        public const string Account = "13800000000";
        public const string Password = "123456";
    }

    /// <summary>
    /// Selvania.DAL's online jobs, called as the program calls them, against the API stand-in:
    /// one test per area, then the rules the client depends on (token, HasNet, wallet polling).
    /// </summary>
    public class DalOnlineTests : IDisposable
    {
        /// <summary>
        /// Runs once per test instance, so each test gets its own server and login.
        /// </summary>
        private readonly ApiServer.Server server = TestServer.StartAndLogin();

        /// <summary>
        /// Read on each use rather than cached, because the login in the field initializer writes
        /// Global.Setting.Token.
        /// </summary>
        private static string Token { get { return Global.Setting.Token; } }

        public void Dispose()
        {
            // HasNet is set back first, in case the test turned it off, before the server is
            // stopped.
            Global.HasNet = true;
            server.Stop();
        }

        [Fact]
        public void Printer_SavedThenSynced_BoundToCategories_Deleted()
        {
            var printer = new PrinterConfig { Name = "前台", Type = 2, Mode = 2, IsEnabled = true, PrinterIp = "127.0.0.1", Port = 9100 };
            printer.Templates.Add(new PrintTemplateInfo { Code = "1", Copies = 2, IsSelected = true });
            var saved = PrintService.SavePrinterModel(Token, printer);
            Assert.True(saved.IsSucc, saved.Msg);
            // GetPrinterConfigs returns the server's copy. It is matched by the id that
            // SavePrinterModel returned in Data, so the name and the template's 2 copies are
            // checked as they came back.
            var synced = PrintService.GetPrinterConfigs(Token).Data.Single(q => q.OnlineId == saved.Data);
            Assert.Equal("前台", synced.Name);
            Assert.Equal(2, Assert.Single(synced.Templates, q => q.Code == "1").Copies);
            // Only success is asserted here. The category list sent is empty.
            Assert.True(PrintService.RapidSetProcut(Token, new RapidSetProcutModel { sv_printer_id = saved.Data, user_id = Global.Setting.User.UserId, ProcutCategoryList = new List<RapidSetProcutCategoryModel>() }).IsSucc);
            Assert.True(PrintService.DeletePrinterModel(Token, saved.Data).IsSucc);
            Assert.DoesNotContain(PrintService.GetPrinterConfigs(Token).Data, q => q.OnlineId == saved.Data);
        }

        [Fact]
        public void UserConfig_SavedThenReadBack()
        {
            // These configs come from the login. First throws if the seed lacks the group.
            var configs = Global.Setting.User.UserModuleConfigs;
            var figure = configs.First(c => c.GroupCode == "WpfShufflingFigure");
            figure.Value = "images/a.png,images/b.png";
            figure.IsEnabled = true;
            var added = new UserModuleConfigOnline { GroupCode = "SetTardware", ConfigCode = "SetTardware_pwd", Value = "FFFFFF", IsEnabled = true };
            // The list mixes an existing config, which has an OnlineId, and a new one, which does
            // not. The existing one must be updated in place and the new one added.
            var saved = LoginService.SaveUserConfigs(Token, new List<UserModuleConfigOnline> { figure, added });
            Assert.True(saved.IsSucc, saved.Msg);

            // The till reads them back at its next login.
            var back = LoginService.Userlogin(TestServer.Account, EncryptHelper.GetMd5String(TestServer.Password));
            Assert.True(back.IsSucc, back.Msg);
            var read = back.Data.Item2.UserModuleConfigs;
            // The count grows by exactly one. The existing config is overwritten, not duplicated,
            // and its OnlineId is kept.
            Assert.Equal(configs.Count + 1, read.Count);
            var figureBack = read.Single(c => c.GroupCode == "WpfShufflingFigure");
            Assert.Equal("images/a.png,images/b.png", figureBack.Value);
            Assert.True(figureBack.IsEnabled);
            Assert.Equal(figure.OnlineId, figureBack.OnlineId);
            var addedBack = read.Single(c => c.ConfigCode == "SetTardware_pwd");
            Assert.Equal("FFFFFF", addedBack.Value);
            // A nonzero OnlineId shows the server gave the new config its own id.
            Assert.NotEqual(0, addedBack.OnlineId);
        }

        [Fact]
        public void Members_AddListSearchUpdateReissueRechargeSavingsAndCode()
        {
            // Per these asserts, passing true returns the last code again, while passing false
            // produces a new one.
            var code = MemberService.GetAutomaticallyGenerateMemberCode(Token, false);
            Assert.True(code.IsSucc, code.Msg);
            Assert.Equal(code.Data, MemberService.GetAutomaticallyGenerateMemberCode(Token, true).Data);
            Assert.NotEqual(code.Data, MemberService.GetAutomaticallyGenerateMemberCode(Token, false).Data);

            // Recharge 100 plus a gift of 20 should give the balance of 120 checked below.
            var member = new Member { CardNo = code.Data, Name = "测试会员", Phone = "13911112222", MemberLevelId = 1, AmountOfRecharge = 100, AmountOfGive = 20, PaymentMethod = "现金" };
            var added = MemberService.AddMember(Token, member);
            Assert.True(added.IsSucc, added.Msg);
            // AddMember writes the server's id back into the same Member object. Later calls rely
            // on this.
            Assert.NotEqual(0, member.OnlineId);
            // A second member with the same card number is refused.
            Assert.False(MemberService.AddMember(Token, new Member { CardNo = code.Data, Name = "重复" }).IsSucc);

            // A partial phone number finds exactly one member. Item1 is the total count and Item2
            // is the page.
            var found = MemberService.GetMemberList(Token, 1, 20, "1391111");
            Assert.True(found.IsSucc, found.Msg);
            Assert.Equal(1, found.Data.Item1);
            Assert.Equal(120, found.Data.Item2[0].Balance);
            Assert.Empty(MemberService.GetMemberList(Token, 1, 20, "nobody").Data.Item2);

            member.Name = "改名会员";
            Assert.True(MemberService.UpdateMember(Token, member).IsSucc);
            // Reissue moves the member to a new card. Repeating it with the same card fails with a
            // message the test checks.
            member.CardNo = "NEW-001";
            var reissued = MemberService.Reissue(Token, member);
            Assert.True(reissued.IsSucc, reissued.Msg);
            var again = MemberService.Reissue(Token, member);
            Assert.False(again.IsSucc);
            Assert.Contains("已补过此卡号", again.Msg);
            var list = MemberService.GetMemberList(Token, 1, 20, cardNo: "NEW-001").Data.Item2;
            Assert.Equal("改名会员", list.Single().Name);

            // Recharging 50 takes the balance from 120 to 170. The savings list has 50 first, then
            // the opening 100; the gift of 20 has no record.
            var recharge = MemberService.Recharge(Token, new sv_memberrechargerecord { member_id = member.OnlineId, sv_mrr_money = 50, sv_mrr_payment = "现金", sv_mrr_date = DateTime.Now });
            Assert.True(recharge.IsSucc, recharge.Msg);
            var savings = MemberService.GetSavingsList(Token, member.OnlineId, Global.Setting.User.UserId, 1);
            Assert.True(savings.IsSucc, savings.Msg);
            Assert.Equal(new[] { 50d, 100d }, savings.Data.Select(r => r.sv_mrr_money));
            // The record carries the card number after the reissue, not the original code.
            Assert.Equal("NEW-001", savings.Data[0].sv_mr_cardno);
            Assert.Equal(170, MemberService.GetMemberList(Token, 1, 20, cardNo: "NEW-001").Data.Item2[0].Balance);
        }

        [Fact]
        public void Products_CategoriesListAddDeleteAndTastes()
        {
            var categories = ProductService.GetFirstCategory(Token);
            Assert.True(categories.IsSucc, categories.Msg);
            var hot = categories.Data.Single(c => c.Name == "热菜");

            var page = ProductService.GetProductList(Token, 1, 20, hot.OnlineId);
            Assert.True(page.IsSucc, page.Msg);
            // Sorting puts 宫保鸡丁 first and 称重花生 last. The comparison therefore holds whatever order
            // the server returns the three names in.
            Assert.Equal(new[] { "宫保鸡丁", "麻婆豆腐", "称重花生" }, page.Data.Item2.Select(p => p.Name).OrderBy(n => n == "称重花生").ThenBy(n => n != "宫保鸡丁"));

            var product = new Product { Name = "水煮鱼", UnitPriceOfOriginal = 48, CategoryIdOfFirst = hot.OnlineId, NameOfUnit = "份", BarCode = "6900000000099" };
            // Data holds the new product's id, which must equal the id found by searching.
            var added = ProductService.AddProductNew(Token, product);
            Assert.True(added.IsSucc, added.Msg);
            var fish = ProductService.GetProductList(Token, 1, 20, search: "水煮鱼").Data.Item2.Single();
            Assert.Equal(48, fish.UnitPriceOfOriginal);
            Assert.Equal(fish.OnlineId, added.Data);

            // After the delete, searching the same name returns an empty page.
            var deleted = ProductService.DeleteProducts(Token, fish.OnlineId);
            Assert.True(deleted.IsSucc, deleted.Msg);
            Assert.Empty(ProductService.GetProductList(Token, 1, 20, search: "水煮鱼").Data.Item2);

            var tastes = ProductService.GetCashierTasteInfoQueryByProductId(Token, 1, hot.OnlineId);
            Assert.True(tastes.IsSucc, tastes.Msg);
            // Tastes come back in a fixed order, and the 加米饭 extra costs 2.
            Assert.Equal(new[] { "微辣", "特辣", "加米饭" }, tastes.Data.Select(t => t.Name));
            Assert.Equal(2, tastes.Data.Single(t => t.Name == "加米饭").Price);
        }

        /// <summary>
        /// Builds a cash order for the given number of 宫保鸡丁, paid in full. Callers must first load
        /// Global.Setting.Products, or First throws. Two portions give 56 in the sales check, which
        /// implies a unit price of 28.
        /// </summary>
        private static SettleOfOrder Bill(long tableId, string serial, int quantity)
        {
            var product = Global.Setting.Products.First(p => p.Name == "宫保鸡丁");
            var amount = product.UnitPriceOfOriginal * quantity;
            var order = new SettleOfOrder
            {
                UserId = Global.Setting.User.UserId, TableId = tableId, TableName = "A0" + tableId, SerialNo = serial, NumberOfPeople = 2,
                AmountOfReceivable = amount, AmountOfPaid = amount, PaymentTypeA = "现金", PaymentMoneyA = amount, OrderTime = DateTime.Now, SettleTime = DateTime.Now
            };
            order.Products.Add(new SettleOfProduct { OnlineId = product.OnlineId, Product = product, QuantityOfBuy = quantity });
            return order;
        }

        [Fact]
        public void Orders_SerialPlaceReadSettleFindAntiSettle()
        {
            // Products are loaded so that Bill can find its dish.
            Global.Setting.Products = ProductService.GetProductList(Token, 1, 100).Data.Item2;
            var serial = ProductService.GetSerialNo(Token);
            Assert.True(serial.IsSucc, serial.Msg);
            // After the reset the first serial is 1001. Placing an order moves the next one to
            // 1002.
            Assert.Equal("1001", serial.Data);

            var placed = ProductService.PlaceOrder(Token, Bill(1, serial.Data, 2));
            Assert.True(placed.IsSucc, placed.Msg);
            Assert.Equal(serial.Data, placed.Data);
            Assert.Equal("1002", ProductService.GetSerialNo(Token).Data);

            // The third argument is the bill id the floor already knows. It is 0 here, so the bill
            // is found by table 1 alone.
            var bill = OrderService.GetGuandanmModelByTableId(Token, 1, 0);
            Assert.True(bill.IsSucc, bill.Msg);
            Assert.NotEqual(0, bill.Data.WithoutListId);
            Assert.NotNull(bill.Data.Products);
            Assert.Equal(2, bill.Data.Products.Single().QuantityOfBuy);

            // Settled by a member's stored value (100), earning 5 points.
            var member = new Member { CardNo = "M100", Name = "储值会员", Phone = "13911113333", MemberLevelId = 1, AmountOfRecharge = 100, PaymentMethod = "现金" };
            Assert.True(MemberService.AddMember(Token, member).IsSucc);
            // Changes a fresh cash bill into a stored-value payment by this member, earning 5
            // points. It is applied to a new Bill for each settlement.
            Func<SettleOfOrder, SettleOfOrder> byMember = o => { o.MemberId = member.OnlineId; o.PaymentTypeA = "储值卡"; o.Integral = 5; return o; };
            var settle = byMember(Bill(1, serial.Data, 2));
            // Settling is tied to the open bill by its WithoutListId. Without it, the table's bill
            // would not be the one closed.
            settle.WithoutListId = bill.Data.WithoutListId;
            var settled = ProductService.Settle(Token, settle);
            Assert.True(settled.IsSucc, settled.Msg);
            var boardNow = CateringService.GetCashierRegionTableInfo(Token);
            Assert.True(boardNow.IsSucc, boardNow.Msg);
            // After settling, the table's using state returns to 0.
            Assert.Equal(0, (int)boardNow.Data.CateringTablePageList.Single(t => t.sv_table_id == 1).sv_table_using_state);

            var sales = IntelligentService.GetIntelligentSalesList(Token, serial: serial.Data);
            Assert.True(sales.IsSucc, sales.Msg);
            Assert.NotNull(sales.Data.OrderList);
            var order = sales.Data.OrderList.Single();
            // Receivable 56 is 2 × 28.
            Assert.Equal(56, order.order_receivable);

            var anti = Bill(1, serial.Data, 2);
            anti.OrderId = order.sv_order_list_id;
            // Reverses the settlement by the order id found in the sales list. A nonzero Data and
            // one entry in the reversed list are expected.
            var reopened = ProductService.AntiSettlement(Token, anti);
            Assert.True(reopened.IsSucc, reopened.Msg);
            Assert.NotEqual(0, reopened.Data);
            Assert.Single(IntelligentService.GetIntelligentSalesList(Token, serial: serial.Data, isAntiSettlement: true).Data.OrderList);

            // The reopened bill settled again: stock, stored value and points are taken once.
            var again = byMember(Bill(1, serial.Data, 2));
            // Reopening gives the table a bill again, and its id is fetched fresh.
            again.WithoutListId = OrderService.GetGuandanmModelByTableId(Token, 1, 0).Data.WithoutListId;
            Assert.True(ProductService.Settle(Token, again).IsSucc);
            Assert.Equal(98, ProductService.GetProductList(Token, 1, 100).Data.Item2.Single(p => p.Name == "宫保鸡丁").QuantityOfStock);
            var paid = MemberService.GetMemberList(Token, 1, 20, member.Phone).Data.Item2.Single();
            // 44 = 100 − 56, and points stay at 5. The second settlement takes stored value and
            // points once, not again on top of the first.
            Assert.Equal(44, paid.Balance);
            Assert.Equal(5, paid.IntegralAvailable);
        }

        [Fact]
        public void Tables_OpenChangeMergeClearAndList()
        {
            Global.Setting.Products = ProductService.GetProductList(Token, 1, 100).Data.Item2;
            // Table 1 is opened for 3 guests before ordering. Changing the table then moves its
            // bill to table 2.
            var open = CateringService.OperateCateringTableByOperateType(Token, new OperateCateringTableModel { OperateTableId = 1, OperateType = EnumOperateCateringTable.OpenTable, OpenTableNum = 3 });
            Assert.True(open.IsSucc, open.Msg);
            Assert.True(ProductService.PlaceOrder(Token, Bill(1, "S1", 1)).IsSucc);
            var changed = CateringService.OperateCateringTableByOperateType(Token, new OperateCateringTableModel { OperateTableId = 1, OperateType = EnumOperateCateringTable.ChangeTable, ChangeOrFightCateringTableId = 2 });
            Assert.True(changed.IsSucc, changed.Msg);
            Assert.True(OrderService.GetGuandanmModelByTableId(Token, 2, 0).IsSucc);

            // Table 3 gets an order without being opened first. Merging its bill into table 2
            // leaves no bill on table 3, so the lookup fails.
            Assert.True(ProductService.PlaceOrder(Token, Bill(3, "S2", 1)).IsSucc);
            var fromThree = OrderService.GetGuandanmModelByTableId(Token, 3, 0).Data;
            var merged = CateringService.AndCateringTable(Token, fromThree.WithoutListId, 2);
            Assert.True(merged.IsSucc, merged.Msg);
            Assert.False(OrderService.GetGuandanmModelByTableId(Token, 3, 0).IsSucc);

            var tables = CateringService.GetRegionAndTable(Token);
            Assert.True(tables.IsSucc, tables.Msg);
            // The reset seed has two regions and four tables. Table 2 holds the merged bill, so
            // its status is nonzero.
            Assert.Equal(2, tables.Data.Item1.Count);
            Assert.Equal(4, tables.Data.Item2.Count);
            Assert.NotEqual(0, tables.Data.Item2.Single(t => t.OnlineId == 2).Status);

            // Clearing frees a table that holds no bill; one with a bill is refused.
            Assert.False(CateringService.OperateCateringTableByOperateType(Token, new OperateCateringTableModel { OperateTableId = 2, OperateType = EnumOperateCateringTable.ClearTable }).IsSucc);
            // Table 4 is opened for 6 guests with no order. With no bill on it, clearing succeeds
            // and its status returns to 0.
            Assert.True(CateringService.OperateCateringTableByOperateType(Token, new OperateCateringTableModel { OperateTableId = 4, OperateType = EnumOperateCateringTable.OpenTable, OpenTableNum = 6 }).IsSucc);
            Assert.NotEqual(0, CateringService.GetRegionAndTable(Token).Data.Item2.Single(t => t.OnlineId == 4).Status);
            var clear = CateringService.OperateCateringTableByOperateType(Token, new OperateCateringTableModel { OperateTableId = 4, OperateType = EnumOperateCateringTable.ClearTable });
            Assert.True(clear.IsSucc, clear.Msg);
            Assert.Equal(0, CateringService.GetRegionAndTable(Token).Data.Item2.Single(t => t.OnlineId == 4).Status);
        }

        [Fact]
        public void OnlineAndTakeOutOrders_ListsAndOneStateChange()
        {
            // Only success is checked for online orders. The -1 arguments are passed as they are.
            var online = OrderService.GetCateringOnlineOrderPageListByUserId(Token, -1, 1, 20);
            Assert.True(online.IsSucc, online.Msg);

            var takeOut = OrderService.GetTakeOutFoodOrderPageListByUserId(Token, -1, -1, 1, 20);
            Assert.True(takeOut.IsSucc, takeOut.Msg);
            // The seed holds one take-out order. Item2 is the total and Item1 is the page.
            Assert.Equal(1, takeOut.Data.Item2);
            var order = takeOut.Data.Item1.Single();
            // Confirming by the order id, sent as a string, must change the order's status as
            // listed afterwards.
            var confirmed = OrderService.ConfirmOrderByOrderId(Token, EnumTakeOutFoodConfig.MeiTuan, order.order_id.ToString());
            Assert.True(confirmed.IsSucc, confirmed.Msg);
            Assert.NotEqual(order.meituan_status, OrderService.GetTakeOutFoodOrderPageListByUserId(Token, -1, -1, 1, 20).Data.Item1.Single().meituan_status);
        }

        [Fact]
        public void Reports_ShiftSalesSmsEmployees()
        {
            Global.Setting.Products = ProductService.GetProductList(Token, 1, 100).Data.Item2;
            // Table 0, with no bill placed first, settled directly. This is the one sale that the
            // day's sales list must count.
            var settle = Bill(0, "S9", 1);
            Assert.True(ProductService.Settle(Token, settle).IsSucc);
            // The shift report takes dates as yyyy-MM-dd strings. Only a non-null result is
            // checked.
            var today = DateTime.Today.ToString("yyyy-MM-dd");

            var shift = IntelligentService.GetToolDian(Token, "0", today, today, 1);
            Assert.True(shift.IsSucc, shift.Msg);
            Assert.NotNull(shift.Data);
            var sales = IntelligentService.GetIntelligentSalesList(Token, day: 1);
            Assert.True(sales.IsSucc, sales.Msg);
            Assert.Equal(1, sales.Data.RowCount);

            // The seeded SMS list for member 1 holds one recharge message.
            var sms = SmsService.GetSmsSmsListByMemberId(Token, 1, 1, 100);
            Assert.True(sms.IsSucc, sms.Msg);
            Assert.Contains("充值", sms.Data.Single().sms_smslist_text);
            var employees = EmployeeService.GetEmployeePageList(Token);
            Assert.True(employees.IsSucc, employees.Msg);
            // The employee names must come back in exactly this order.
            Assert.Equal(new[] { "李四", "王五" }, employees.Data.Select(e => e.Name));
        }

        [Fact]
        public void Token_WrongOrExpired_Refused()
        {
            // An unknown token is refused, and the message carries code 10003.
            var wrong = ProductService.GetFirstCategory("not-a-token");
            Assert.False(wrong.IsSucc);
            Assert.Contains("10003", wrong.Msg);
            Assert.True(ProductService.GetFirstCategory(Token).IsSucc);

            // Setting the lifetime to zero expires the token already issued, so the same token is
            // now refused. HasNet stays on, because a refusal is not a network failure.
            server.Store.TokenLifetime = TimeSpan.Zero;
            Assert.False(ProductService.GetFirstCategory(Token).IsSucc);
            Assert.True(Global.HasNet);
        }

        [Fact]
        public void NonOkAnswer_TurnsHasNetOff()
        {
            // A path the server does not know returns a non-OK answer. This turns Global.HasNet
            // off, and Dispose turns it back on.
            var r = new HttpHelper().HttpGet<CheckResult>("/no/such/call?key=" + Token);
            Assert.False(r.IsSucc);
            Assert.False(Global.HasNet);
        }

        [Fact]
        public void ErrorLogUpload_KeptByServer_NetworkStaysOn()
        {
            // The two steps AppLogger.Error queues for an error to upload.
            var log = new ErrorLog { UserId = "10001", CreatedDate = DateTime.Now, ModifyDate = DateTime.Now, Title = "t", Msg = "upload-" + Guid.NewGuid(), Type = 1 };
            // The message contains a new Guid, so the check below finds this test's entry among
            // all the stored logs.
            log.HashCode = log.Msg.GetHashCode();
            var saved = AppLogger.SaveLog(log);
            Assert.True(saved.IsSucc, saved.Msg);
            // UpdateLog follows SaveLog, as the upload steps come. Both must succeed and leave the
            // network flag on.
            var sent = AppLogger.UpdateLog(log);
            Assert.True(sent.IsSucc, sent.Msg);
            Assert.True(Global.HasNet);
            Assert.Contains(server.Store.ErrorLogs, l => ((string)l["msg"]).Contains(log.Msg));
        }

        [Fact]
        public void WalletRecharge_PendingThenPolledToSuccess()
        {
            var member = new Member { CardNo = "W001", Name = "钱包会员" };
            Assert.True(MemberService.AddMember(Token, member).IsSucc);

            // A wallet recharge does not return until the payment is marked paid. It runs on a
            // task so this thread can watch the server.
            var pending = Task.Run(() => MemberService.Recharge(Token, new sv_memberrechargerecord { member_id = member.OnlineId, sv_mrr_money = 30, sv_mrr_payment = "微信" }));
            List<string> waiting = null;
            // Waits up to 5000 ms for exactly one pending payment. The lambda stores the list in
            // waiting so its id can be marked paid.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => (waiting = server.PendingPayments()).Count == 1, 5000));
            Assert.False(pending.IsCompleted);
            Assert.True(server.MarkPaid(waiting[0]));
            // Result blocks until the polling recharge sees the payment as paid. The balance then
            // shows 30, with no gift added.
            var paid = pending.Result;
            Assert.True(paid.IsSucc, paid.Msg);
            Assert.Equal(30, MemberService.GetMemberList(Token, 1, 20, cardNo: "W001").Data.Item2.Single().Balance);
        }
    }
}
