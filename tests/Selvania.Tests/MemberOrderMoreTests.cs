using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using MelveLor.Utils;
using MelveLor.ViewModel.Bill;
using MelveLor.ViewModel.Counter;
using MelveLor.ViewModel.Login;
using MelveLor.ViewModel.Member;
using MelveLor.ViewModel.Synchronize;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Interfaces;
using Newtonsoft.Json.Linq;
using Selvania.Model;
using Selvania.Model.Map;
using Xunit;

namespace Selvania.Tests
{
    /// <summary>
    /// The pages of MelveLor (members, orders, bills and handover, "more") through the code they call, on the
    /// API stand-in and the test database. Paths that open a view or post to the UI dispatcher (a WPF
    /// Application) are followed to the same DAL calls in their order.
    /// </summary>
    public class MemberOrderMoreTests
    {
        static readonly Assembly Melvelor = typeof(MemberInfoController).Assembly;

        static ApiServer.Server Login()
        {
            TestDb.Reset();
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var server = new ApiServer.Server();
            server.Start(port);
            Global.ServerUrl = server.BaseUrl.TrimEnd('/');
            Global.IsOffline = false;
            Assert.True(new AppLoginController(false).Login("13800000000", "123456").IsSucc);
            Assert.True(new SyncMainController().Synchronize(true, true, null, a => a()).IsSucc);
            return server;
        }

        /// <summary>NewMemberController's save in its order: the Verify rules, then MemberService.AddMember.</summary>
        static Member AddMember(string phone)
        {
            var member = new Member
            {
                CardNo = "C" + phone.Substring(7), Name = "Test " + phone, Phone = phone, Birthday = DateTime.Today,
                ExpiredDate = DateTime.Now.AddYears(10), PaymentMethod = "现金", UserId = Global.Setting.User.UserId,
                MemberLevelId = Global.Setting.User.UserConfig.MemberLevels.Select(q => q.memberlevel_id).FirstOrDefault()
            };
            Assert.True(RegexHelper.IsMatch(member.Phone, RegularType.Phone));
            Assert.True(MemberService.AddMember(Global.Setting.Token, member).IsSucc);
            var found = MemberService.GetMemberList(Global.Setting.Token, 1, 300, phone, 0, null);
            Assert.True(found.IsSucc, found.Msg);
            return found.Data.Item2.Single(q => q.Phone == phone);
        }

        /// <summary>A cash sale, one line per product (a product named twice is bought twice); its creator named as the counters name it.</summary>
        static ResultInfo<string> Settle(long memberId, DateTime time, params Product[] products)
        {
            return Settle("现金", memberId, time, products);
        }

        static ResultInfo<string> Settle(string payment, long memberId, DateTime time, params Product[] products)
        {
            var amount = products.Sum(q => q.UnitPriceOfOriginal);
            var order = new SettleOfOrder { UserId = Global.Setting.User.UserId, MemberId = memberId, PaymentTypeA = payment, PaymentMoneyA = amount, AmountOfReceivable = amount, AmountOfPaid = amount, SettleTime = time, OrderTime = time, Creator = Global.Setting.Salesclerk.Name ?? Global.Setting.User.CodeName };
            foreach (var line in products.GroupBy(q => q))
            {
                // A line as the counter adds it: its price worked out for the count.
                var item = line.Key.ToSettleOfProduct(discountOfMember: 1);
                item.QuantityOfBuy = line.Count();
                item.CalculatePrice();
                order.Products.Add(item);
            }
            order.SerialNo = ProductService.GetSerialNo(Global.Setting.Token).Data;
            return ProductService.Settle(Global.Setting.Token, order);
        }

        [Fact]
        public void Member_Add_Recharge_Records()
        {
            var server = Login();
            try
            {
                // A wrong phone number is refused by the rule NewMemberController.Verify applies.
                Assert.False(RegexHelper.IsMatch("1380000", RegularType.Phone));
                Assert.False(RegexHelper.IsMatch("phone-13800", RegularType.Phone));
                var member = AddMember("13912345678");

                // Recharge as MemberRechargeMini does: nothing to pay is refused, cash is credited.
                Assert.False(new MemberRechargeMiniController { Member = member }.Recharge().IsSucc);
                var before = member.Balance;
                var recharge = new MemberRechargeMiniController { Member = member, Amount = 100, AmountOfGive = 20, Payment = "现金", Remarks = "test" };
                var r = recharge.Recharge();
                Assert.True(r.IsSucc, r.Msg);
                Assert.Equal(before + 120, member.Balance);
                // Its ticket: the balance before and after this recharge, under the shop's name.
                Assert.Equal(before, recharge.Ticket.AmountOfBefore);
                Assert.Equal(before + 120, recharge.Ticket.AmountOfAfter);
                Assert.Equal(Global.Setting.User.Shop.Name, recharge.Ticket.ShopName);
                Assert.Equal("普通会员", recharge.Ticket.LevelName);

                // The recharge record page's call lists it.
                var records = MemberService.GetSavingsList(Global.Setting.Token, member.OnlineId, member.UserId, 1);
                Assert.True(records.IsSucc, records.Msg);
                Assert.Contains(records.Data, q => q.sv_mrr_money == 100 && q.sv_mrr_present == 20 && q.sv_mrr_payment == "现金" && q.sv_employee_name == "店长");
                Assert.Equal(120, MemberService.GetMemberById(Global.Setting.Token, member.OnlineId).Data.Balance);

                // Shopping records: RecordOfMemberShopping's call and its conversion.
                var settled = Settle(member.OnlineId, DateTime.Now, Global.Setting.Products[0]);
                Assert.True(settled.IsSucc, settled.Msg);
                var sales = IntelligentService.GetIntelligentSalesList(Global.Setting.Token, memberId: member.OnlineId.ToString(), page: 1, pagesize: 100);
                Assert.True(sales.IsSucc, sales.Msg);
                var order = Assert.Single(sales.Data.OrderList).ToSettleOfOrder();
                Assert.Equal(settled.Data, order.SerialNo);
                Assert.Equal(Global.Setting.Products[0].UnitPriceOfOriginal, order.AmountOfReceivable);
                // 补打 (RecordOfMemberShopping.GetPrintData) prints the shop's name.
                Assert.Equal(Global.Setting.User.Shop.Name, order.ToPrinterTemplateDataFromOrderList(Global.Setting.User.Shop).ShopName);

                // An edit may not take another member's phone, as an add may not.
                var edited = member.Copy();
                edited.Phone = "13900000001";
                Assert.False(MemberService.UpdateMember(Global.Setting.Token, edited).IsSucc);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void ShopOrders_ListAndDeliver_Bills_AndShiftReport()
        {
            var server = Login();
            try
            {
                var product = Global.Setting.Products[0];
                // An in-shop online order (OrderSource 1) waits for confirmation ...
                var online = new SettleOfOrder { UserId = Global.Setting.User.UserId, OrderSource = 1, OrderTime = DateTime.Now, AmountOfReceivable = product.UnitPriceOfOriginal };
                online.Products.Add(new SettleOfProduct { OnlineId = product.OnlineId, Product = product, QuantityOfBuy = 2 });
                Assert.True(ProductService.PlaceOrder(Global.Setting.Token, online).IsSucc);
                var waiting = OrderService.GetCateringOnlineOrderPageListByUserId(Global.Setting.Token, 0, 1, 100);
                Assert.True(waiting.IsSucc, waiting.Msg);
                var shopOrder = Assert.Single(waiting.Data.Item1);

                // ... OrderOfShopItemController's confirm moves it to delivering.
                Assert.True(OrderService.HandleCateringOrderDeliverGoodsByOrderId(Global.Setting.Token, shopOrder.WithoutListId, shopOrder.StatusOfDelivery).IsSucc);
                Assert.Empty(OrderService.GetCateringOnlineOrderPageListByUserId(Global.Setting.Token, 0, 1, 100).Data.Item1);
                Assert.Single(OrderService.GetCateringOnlineOrderPageListByUserId(Global.Setting.Token, 1, 1, 100).Data.Item1);

                // BillMain: the pending bills, and deleting one.
                var bills = new BillMainController();
                var pending = bills.Load(false);
                Assert.True(pending.IsSucc, pending.Msg);
                var bill = Assert.Single(pending.Data.Item2);
                Assert.True(bills.Delete(bill).IsSucc);
                Assert.Empty(bills.Load(false).Data.Item2);
                Assert.True(bills.Load(true).IsSucc);

                // 交接 opens where the shop's cloud switch is on (AppIndex.CanPageEnter, through IUserManager as GeneralModule binds it).
                var binding = Global.Kernel.Rebind<Selvania.Interfaces.IUserManager>();
                binding.GetType().GetMethod("To").MakeGenericMethod(Melvelor.GetType("MelveLor.View.Synchronize.SyncUserConfig", true)).Invoke(binding, null);
                Assert.True(Global.Ioc<Selvania.Interfaces.IUserManager>().GetUserConfigIsEnable("succession", "succession"));
                // Connect: the shift from the login; a recharge before it stays out, what was returned is refunded.
                var member = AddMember("13912345679");
                var earlier = new sv_memberrechargerecord { member_id = member.OnlineId, sv_mrr_money = 30, sv_mrr_payment = "现金", sv_mrr_date = DateTime.Now.AddHours(-2) };
                Assert.True(MemberService.Recharge(Global.Setting.Token, earlier).IsSucc);
                var connect = new ConnectController();
                var empty = connect.Load();
                Assert.True(empty.IsSucc, empty.Msg);
                Assert.Equal(0, empty.Data.TotalOfAmountByRecharge);
                Assert.True(new MemberRechargeMiniController { Member = member, Amount = 50, Payment = "现金" }.Recharge().IsSucc);
                // 宫保鸡丁 + 麻婆豆腐 in cash (46), 2 鲜榨橙汁 on 微信记账 (24); the second returned whole, then 麻婆豆腐 of the first.
                Product rice = Global.Setting.Products[0], tofu = Global.Setting.Products[1], juice = Global.Setting.Products[2];
                Func<ResultInfo<string>, OrderModel> sold = r => IntelligentService.GetIntelligentSalesList(Global.Setting.Token, serial: r.Data).Data.OrderList.Single();
                var first = sold(Settle(0, DateTime.Now, rice, tofu));
                var second = sold(Settle("微信记账", 0, DateTime.Now, juice, juice));
                Assert.True(ProductService.Return(Global.Setting.Token, "test", null, second.sv_order_list_id).IsSucc);
                Assert.True(ProductService.Return(Global.Setting.Token, "test", null, first.sv_order_list_id, first.prlist.Single(q => q.product_id == tofu.OnlineId).order_list_id, 1).IsSucc);
                var report = connect.Load();
                Assert.True(report.IsSucc, report.Msg);
                Assert.Equal(50, report.Data.TotalOfAmountByRecharge);
                Assert.Equal(50, report.Data.AmountByRecharge["现金"].Item2);
                Assert.Equal(rice.UnitPriceOfOriginal, report.Data.Turnover, 2);
                Assert.Equal(1, report.Data.CountOfPay);
                Assert.Equal(rice.UnitPriceOfOriginal, Assert.Single(report.Data.AmountByPaymentMethod, q => q.Key == "现金").Value, 2);
                Assert.Equal(tofu.UnitPriceOfOriginal + 2 * juice.UnitPriceOfOriginal, report.Data.TotalOfAmountByRefund, 2);
                Assert.Equal(tofu.UnitPriceOfOriginal, report.Data.AmountByRefund["现金"], 2);
                Assert.Equal(2 * juice.UnitPriceOfOriginal, report.Data.AmountByRefund["微信记账"], 2);
                Assert.Equal("交接班小结", report.Data.Title);

                // Handover ends the shift: the till's token stops working; the next login's shift starts empty.
                Assert.True(connect.Handover().IsSucc);
                Assert.False(connect.Load().IsSucc);
                System.Threading.Thread.Sleep(1000); // the report's times go to the second
                Assert.True(new AppLoginController(false).Login("13800000000", "123456").IsSucc);
                var next = new ConnectController().Load();
                Assert.True(next.IsSucc, next.Msg);
                Assert.Equal(0, next.Data.Turnover);
                Assert.Equal(0, next.Data.TotalOfAmountByRecharge);
            }
            finally { server.Stop(); }
        }

        /// <summary>
        /// The return view (Selvania.Catering/Selvania.Retail Bill/Return) on a stored-value sale: a chosen line by a count, then each line to the end,
        /// after which the order is returned whole and a whole return is refused.
        /// </summary>
        [Fact]
        public void Return_OneLineByCount_ThenTheWholeOrderOnce()
        {
            var server = Login();
            try
            {
                Product rice = Global.Setting.Products[0], tofu = Global.Setting.Products[1];
                var member = AddMember("13912340000");
                Assert.True(MemberService.Recharge(Global.Setting.Token, new sv_memberrechargerecord { member_id = member.OnlineId, sv_mrr_money = 100, sv_mrr_payment = "现金", sv_mrr_date = DateTime.Now }).IsSucc);
                Func<double> balance = () => MemberService.GetMemberList(Global.Setting.Token, 1, 300, member.Phone, 0, null).Data.Item2.Single().Balance;
                var serial = Settle("储值卡", member.OnlineId, DateTime.Now, rice, rice, tofu).Data;
                Assert.Equal(100 - 2 * rice.UnitPriceOfOriginal - tofu.UnitPriceOfOriginal, balance(), 2);
                // 查询 by the serial number, then 退货 on the line of two with the count 1: its stored value goes back.
                var order = IntelligentService.GetIntelligentSalesList(Global.Setting.Token, serial: serial).Data.OrderList.Single();
                var line = order.prlist.Single(q => q.product_num == 2);
                Assert.True(ProductService.Return(Global.Setting.Token, "test", null, order.sv_order_list_id, line.order_list_id, 1).IsSucc);
                Func<string> returned = () => string.Join(",", ((JArray)server.Store.Orders.Single(o => (long)o["sv_order_list_id"] == order.sv_order_list_id)["prlist"])
                    .Select(l => (string)l["product_name"] + ":" + ((double?)l["return_num"] ?? 0)));
                Assert.Equal(rice.Name + ":1," + tofu.Name + ":0", returned());
                Assert.Equal(100 - rice.UnitPriceOfOriginal - tofu.UnitPriceOfOriginal, balance(), 2);
                // Each line returned to the end: the order is returned whole, so a whole return is refused.
                Assert.True(ProductService.Return(Global.Setting.Token, "test", null, order.sv_order_list_id, line.order_list_id, 1).IsSucc);
                Assert.True(ProductService.Return(Global.Setting.Token, "test", null, order.sv_order_list_id, order.prlist.Single(q => q.product_id == tofu.OnlineId).order_list_id, 1).IsSucc);
                Assert.Equal(rice.Name + ":2," + tofu.Name + ":1", returned());
                var again = ProductService.Return(Global.Setting.Token, "test", null, order.sv_order_list_id);
                Assert.False(again.IsSucc);
                Assert.Contains("订单已退货", again.Msg);
                // The handover counts no sale and lists no payment of 0; the stored value refunded is what the balance got back.
                var report = new ConnectController().Load();
                Assert.True(report.IsSucc, report.Msg);
                Assert.Equal(0, report.Data.CountOfPay);
                Assert.Empty(report.Data.AmountByPaymentMethod);
                Assert.Equal(2 * rice.UnitPriceOfOriginal + tofu.UnitPriceOfOriginal, report.Data.AmountByRefund["储值卡"], 2);
                Assert.Equal(100, balance(), 2);
            }
            finally { server.Stop(); }
        }

        /// <summary>The product editor (Selvania.Catering/Selvania.Retail ProductEditor): a new first-level category clears the second, which is picked again under it.</summary>
        [Fact]
        public void ProductEditor_FirstCategoryChanged_SecondPickedUnderIt()
        {
            var server = Login();
            try
            {
                var product = Global.Setting.Products.Single(q => q.Name == "宫保鸡丁");
                var drinks = Global.Setting.ProductCategories.Single(q => q.Name == "饮品");
                var editor = new Selvania.Catering.ViewModels.Commodity.ProductEditorController();
                editor.LoadProduct(product);
                editor.CategoryIdOfFirst = drinks.OnlineId;
                Assert.Equal(0, product.CategoryIdOfSecond);
                var juice = Assert.Single(editor.CategorysOfSecond);
                editor.CategoryIdOfSecond = juice.OnlineId;
                // SaveExecute's call, then the product list under 饮品 › 果汁 (ProductList.Search).
                Assert.True(ProductService.AddProductNew(Global.Setting.Token, product).IsSucc);
                var saved = ProductService.GetProductList(Global.Setting.Token, 1, 20, search: "宫保鸡丁").Data.Item2.Single();
                Assert.Equal(new[] { drinks.OnlineId, juice.OnlineId }, new[] { saved.CategoryIdOfFirst, saved.CategoryIdOfSecond });
                var list = (IProductManager)Activator.CreateInstance(Melvelor.GetType("MelveLor.View.Synchronize.SyncProduct", true), true);
                Assert.Contains(product, list.SearchFromGlobal(drinks.OnlineId, juice.OnlineId, null));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void TakeOut_EachTabListsItsStatus_AcceptDeliverCompleteOrRefuse()
        {
            var server = Login();
            try
            {
                // 美团外卖 (OrderOfApp(2), a WPF control): its compiled constructor gives each tab's panel the tab's
                // element of the status array; each panel asks for that platform status.
                var ctor = Mono.Cecil.ModuleDefinition.ReadModule(Melvelor.Location).GetType("MelveLor.View.Order.OrderOfApp").Methods.Single(m => m.IsConstructor).Body.Instructions;
                Assert.Equal(new[] { "待接单", "已接单", "配送中", "已完成" }, ctor.Where(i => i.OpCode.Code == Mono.Cecil.Cil.Code.Ldstr).Select(i => (string)i.Operand));
                Assert.Equal(Mono.Cecil.Cil.Code.Ldelem_I4, ctor.Single(i => (i.Operand as Mono.Cecil.MethodReference)?.Name == "set_Status").Previous.OpCode.Code);
                var init = ((Mono.Cecil.FieldDefinition)ctor.Single(i => i.OpCode.Code == Mono.Cecil.Cil.Code.Ldtoken).Operand).InitialValue;
                var tabs = Enumerable.Range(0, init.Length / 4).Select(k => BitConverter.ToInt32(init, 4 * k));
                Func<string> tabOf = () => string.Join(",", tabs.Select(s => string.Join(" ", OrderService.GetTakeOutFoodOrderPageListByUserId(Global.Setting.Token, s, 2, 1, 100).Data.Item1.Select(q => q.order_id))));
                Assert.Equal("900001,,,", tabOf());
                // The card (orderofappitem.xaml) shows the platform's order number and the order time.
                var card = OrderService.GetTakeOutFoodOrderPageListByUserId(Global.Setting.Token, tabs.First(), 2, 1, 100).Data.Item1.Single();
                Assert.False(string.IsNullOrEmpty(card.meituan_orderid_view));
                Assert.NotEqual(default(DateTime), card.sv_creation_date);

                // The card's 接单 and 自配送 (OrderOfAppItemController); the platform then reports it delivered.
                Assert.True(OrderService.ConfirmOrderByOrderId(Global.Setting.Token, EnumTakeOutFoodConfig.MeiTuan, "900001").IsSucc);
                Assert.Equal(",900001,,", tabOf());
                Assert.True(OrderService.DeliveringOrderByOrderId(Global.Setting.Token, "900001", "店长", "13800000000", EnumTakeOutFoodConfig.MeiTuan).IsSucc);
                Assert.Equal(",,900001,", tabOf());
                Assert.True(server.CompleteTakeOut("900001"));
                Assert.Equal(",,,900001", tabOf());

                // 拒单 takes a new order out of every tab.
                server.Store.TakeOutOrders.Add(new JObject { { "order_id", "900002" }, { "sv_order_source", 2 }, { "meituan_status", 2 } });
                Assert.Equal("900002,,,900001", tabOf());
                Assert.True(OrderService.CancelOrderByOrderId(Global.Setting.Token, EnumTakeOutFoodConfig.MeiTuan, "900002", "", "售罄").IsSucc);
                Assert.Equal(",,,900001", tabOf());
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void OrderReader_NextWaitingOrderIsReported()
        {
            var server = Login();
            try
            {
                var product = Global.Setting.Products[0];
                var reader = new OrderReader();
                var counts = new List<int>();
                reader.ReceivedCallback = (a, b) => counts.Add(a.Count);
                for (var i = 0; i < 2; i++)
                {
                    var online = new SettleOfOrder { UserId = Global.Setting.User.UserId, OrderSource = 1, OrderTime = DateTime.Now, AmountOfReceivable = product.UnitPriceOfOriginal };
                    online.Products.Add(new SettleOfProduct { OnlineId = product.OnlineId, Product = product, QuantityOfBuy = 1 });
                    Assert.True(ProductService.PlaceOrder(Global.Setting.Token, online).IsSucc);
                    reader.Received(reader.Read().Data);
                }
                Assert.Equal(new[] { 1, 2 }, counts);
                // A received order lowers the count, and that is reported too.
                var first = OrderService.GetCateringOnlineOrderPageListByUserId(Global.Setting.Token, 0, 1, 100).Data.Item1[0];
                Assert.True(OrderService.HandleCateringOrderDeliverGoodsByOrderId(Global.Setting.Token, first.WithoutListId, first.StatusOfDelivery).IsSucc);
                reader.Received(reader.Read().Data);
                Assert.Equal(new[] { 1, 2, 1 }, counts);
            }
            finally { server.Stop(); }
        }

        /// <summary>NewProductController's save (a product made at the counter, here without a barcode) is at once in memory with its id.</summary>
        [Fact]
        public void NewProduct_SavedWithoutBarcode_SellsAtOnce()
        {
            var server = Login();
            try
            {
                var controller = new NewProductController { Name = "无码新品", Price = 9, Category = Global.Setting.ProductCategories.First(q => q.ParentId == 0) };
                var saved = (ResultInfo<Product>)typeof(NewProductController).GetMethod("Save", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(controller, null);
                Assert.True(saved.IsSucc, saved.Msg);
                // The counter's search (SyncProduct, as GeneralModule binds IProductManager) finds it with the server's id.
                var counter = (IProductManager)Activator.CreateInstance(Melvelor.GetType("MelveLor.View.Synchronize.SyncProduct", true), true);
                var product = counter.SearchFromGlobal(-1, -1, "无码新品").Single();
                Assert.Equal(ProductService.GetProductList(Global.Setting.Token, 1, 20, search: "无码新品").Data.Item2.Single().OnlineId, product.OnlineId);
            }
            finally { server.Stop(); }
        }

        /// <summary>NewCategoryController's save: a second-level category is kept under its first-level one.</summary>
        [Fact]
        public void NewCategory_SecondLevel_SavedUnderItsParent()
        {
            var server = Login();
            try
            {
                var drinks = Global.Setting.ProductCategories.Single(q => q.Name == "饮品");
                var saved = new NewCategoryController { Depth = 2, ParentId = drinks.OnlineId }.Save("奶茶");
                Assert.True(saved.IsSucc, saved.Msg);
                Assert.Equal(drinks.OnlineId, saved.Data.ParentId);
                Assert.Contains(saved.Data, Global.Setting.ProductCategories);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void NoticeRecords_EndDateIncludesThatDay_AndAChangeReloads()
        {
            var server = Login();
            try
            {
                // A scan-code push (AppSocket.OnScanCode) stores its notice record, stamped now, even with no order waiting.
                var binding = Global.Kernel.Rebind<IUserManager>();
                binding.GetType().GetMethod("To").MakeGenericMethod(Melvelor.GetType("MelveLor.View.Synchronize.SyncUserConfig", true)).Invoke(binding, null);
                typeof(Selvania.Catering.Utils.AppSocket).GetMethod("OnScanCode", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(new Selvania.Catering.Utils.AppSocket(), new object[] { new JObject { { "user_id", Global.Setting.User.UserId } } });
                // The page reloads on the controller's change notice (OrderNoticeRecardPage.BeginRefresh, a WPF page): the
                // user's records with BeginTime < CreatedDate < EndTime.
                var controller = Activator.CreateInstance(Melvelor.GetType("MelveLor.ViewModel.Order.OrderNoticeRecardPageController", true), true);
                var changed = new List<string>();
                ((INotifyPropertyChanged)controller).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                Func<string, PropertyInfo> property = name => controller.GetType().GetProperty(name);
                Func<int> reloaded = () =>
                {
                    DateTime min = (DateTime)property("BeginTime").GetValue(controller), max = (DateTime)property("EndTime").GetValue(controller);
                    using (var db = new Database())
                        return db.Set<OrderNoticeRecord>().Count(q => q.UserId == Global.Setting.User.UserId && q.CreatedDate > min && q.CreatedDate < max);
                };
                property("BeginTime").SetValue(controller, DateTime.Today.AddDays(-1));
                property("EndDate").SetValue(controller, DateTime.Today.AddDays(-1));
                Assert.Equal(DateTime.Today, property("EndTime").GetValue(controller));
                Assert.Contains("EndTime", changed);
                Assert.Equal(0, reloaded());
                property("EndDate").SetValue(controller, DateTime.Today);
                Assert.Equal(1, reloaded());
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void Settings_SwitchSavedAndReadBack()
        {
            var server = Login();
            try
            {
                // As GeneralModule binds it (SyncUserConfig is internal: bound through the generic To<U>).
                var binding = Global.Kernel.Rebind<Selvania.Interfaces.IUserManager>();
                binding.GetType().GetMethod("To").MakeGenericMethod(Melvelor.GetType("MelveLor.View.Synchronize.SyncUserConfig", true)).Invoke(binding, null);
                // MemberSettingController's switch: the same call, then the value read back after a new login.
                Assert.True(LoginService.UpdateUserConfigIsEnable(Global.Setting.Token, "AutomaticallyGenerateMemberId", "AutomaticallyGenerateMemberId", true).IsSucc);
                Assert.True(new AppLoginController(false).Login("13800000000", "123456").IsSucc);
                Assert.True(new SyncMainController().Synchronize(true, true, null, a => a()).IsSucc);
                Assert.True(Global.Ioc<Selvania.Interfaces.IUserManager>().GetUserConfigIsEnable("AutomaticallyGenerateMemberId", "AutomaticallyGenerateMemberId", false));
                // NewMemberController then asks for an automatic card number.
                var code = MemberService.GetAutomaticallyGenerateMemberCode(Global.Setting.Token, false);
                Assert.True(code.IsSucc, code.Msg);
                Assert.False(string.IsNullOrEmpty(code.Data));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void Renewal_StaysUnpaid()
        {
            var server = Login();
            try
            {
                var shop = Global.Setting.User.Shop;
                var expiry = shop.ExpirationTimeOfVersion;
                // Confirmed's request (LoginService.AppDecOrderUpdatePre, whose QR decoding needs WPF) answers a payment
                // QR; the shop stays as it was: nothing marks the renewal paid.
                var data = $"storeId={shop.UserId}&order_count=1&sv_versionunit=年&sv_paytype=微信支付&targetversionid=3&shopNumber=1";
                var qr = new HttpHelper().HttpPost<CheckResult>("/api/Login/AppDecOrderUpdatePre?" + data, data);
                Assert.True(qr.IsSucc && qr.Data.succeed, qr.Msg);
                Assert.StartsWith("data:image", (string)qr.Data.values);
                Assert.True(new AppLoginController(false).Login("13800000000", "123456").IsSucc);
                Assert.Equal(expiry, Global.Setting.User.Shop.ExpirationTimeOfVersion);
            }
            finally { server.Stop(); }
        }
        [Fact]
        public void Update_FindsNewerVersion_DownloadsWithMd5_KeepsRecords()
        {
            var server = Login();
            try
            {
                // 检查更新 (UpdateMainController.DetectVersion): the stand-in offers 1.1.0.0 above this 1.0.0.0.
                var check = (ResultInfo<Tuple<UpdateRecord, List<DownloadRecord>>>)Melvelor.GetType("MelveLor.ViewModel.More.Update.AboutController", true)
                    .GetMethod("GetLatestVersion").Invoke(null, null);
                Assert.True(check.IsSucc, check.Msg);
                Assert.Equal("1.1.0.0", check.Data.Item1.Version);
                Assert.Contains(check.Data.Item1.Logs, q => q.Type == "修复");
                // 下载中心: the file the download engine fetches passes its MD5 check (DownloadPageController.OnDownloadFileCompleted).
                var file = check.Data.Item2.Single();
                using (var web = new WebClient()) web.DownloadFile(file.Url, file.FilePath);
                Assert.Equal(file.Hash, FileHelper.GetFileMD5(new FileInfo(file.FilePath)));
                // It keeps each download when it ends (UpdateRecord, on a thread of its own): here a failed one, then this finished one.
                var downloads = Activator.CreateInstance(Melvelor.GetType("MelveLor.ViewModel.More.Update.DownloadPageController", true), true);
                var failed = new DownloadRecord { Name = "lost.zip", Url = file.Url + ".lost", FilePath = file.FilePath + ".lost", Status = 3 };
                file.Status = 2;
                foreach (var record in new[] { failed, file })
                {
                    var count = Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM DownloadRecord"));
                    Call(downloads, "UpdateRecord", record);
                    Assert.True(System.Threading.SpinWait.SpinUntil(() => Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM DownloadRecord")) == count + 1, 5000));
                    System.Threading.Thread.Sleep(200);
                }
                // 下载中心 opened again reads them back (BeginLoadDownloadRecord) under the ids the page holds: the finished one 完成 (status 2).
                using (var db = new Database())
                {
                    var rows = db.Set<DownloadRecord>().Where(q => q.UserId == Global.Setting.User.UserId).ToList();
                    Assert.Equal(3, rows.Single(q => q.OfflineId == failed.OfflineId).Status);
                    Assert.Equal(2, rows.Single(q => q.OfflineId == file.OfflineId).Status);
                }
                // 更新记录 (UpdateRecordPageController.BeginLoadRecord) lists the stored versions up to the program's own (MelveLor's assembly version).
                using (var db = new Database())
                {
                    var records = db.Set<UpdateRecord>().Where(q => !q.IsIgnore && !string.IsNullOrEmpty(q.LogsJson) && q.UserId == Global.Setting.User.UserId)
                        .Where(q => Version.Parse(q.Version) <= Melvelor.GetName().Version).ToList();
                    Assert.Equal(check.Data.Item1.OfflineId, db.Set<UpdateRecord>().Single(q => q.Version == "1.1.0.0").OfflineId);
                    Assert.Equal("收银、会员、订单与打印", Newtonsoft.Json.JsonConvert.DeserializeObject<List<UpdateLogs>>(records.Single(q => q.Version == "1.0.0.0").LogsJson).Single().Content);
                }
            }
            finally { server.Stop(); }
        }

        /// <summary>
        /// The member search (SyncMember.SearchAndSync: the server search, then UpdateGlobal on the UI thread). The referrer
        /// picker (MemberPicker) searches with canDelete false: the other members stay in memory; the member page's search
        /// keeps only the page found.
        /// </summary>
        [Fact]
        public void MemberSearch_PickerLeavesOtherMembers()
        {
            var server = Login();
            try
            {
                var first = AddMember("13912345670");
                var second = AddMember("13912345671");
                var sync = (Selvania.Common.Synchronize.SynchronizeListBase<Member>)Activator.CreateInstance(Melvelor.GetType("MelveLor.View.Synchronize.SyncMember", true), true);
                Func<string, bool, List<Member>> search = (phone, canDelete) =>
                {
                    var page = MemberService.GetMemberList(Global.Setting.Token, 1, 300, phone, 0, null);
                    Assert.True(page.IsSucc, page.Msg);
                    sync.UpdateGlobal(page.Data.Item2, canDelete);
                    return page.Data.Item2;
                };
                search(second.Phone, true);
                var found = search(first.Phone, false).Single();
                Assert.Same(Global.Setting.Members.Single(q => q.OnlineId == first.OnlineId), found);
                Assert.Contains(Global.Setting.Members, q => q.OnlineId == second.OnlineId);
                search(first.Phone, true);
                Assert.Equal(new[] { first.OnlineId }, Global.Setting.Members.Select(q => q.OnlineId));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void Weighing_ReadsStableWeight_OnlyWhenSwitchedOn()
        {
            Global.Kernel.Rebind<IScalesReader>().To<StableScale>();
            Global.Kernel.Rebind<ILocalConfigManager>().To<WeightConfig>();
            foreach (var on in new[] { false, true })
            {
                WeightConfig.AutoReadWhileStable = on;
                var controller = new ProductWeightingController();
                Call(controller, "LoadedExecute", (object)null);
                var timer = (System.Windows.Threading.DispatcherTimer)controller.GetType().GetField("timer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
                Assert.Equal(on, timer != null);
                if (timer == null) continue;
                timer.Stop();
                Call(controller, "ReadWhenStable");
                Call(controller, "ReadWhenStable");
                Assert.Equal("1.250", controller.Weight);
            }
        }

        static void Call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>The settings views send and offer what their controllers handle (read from the XAML sources).</summary>
        [Fact]
        public void SettingsViews_GuestDisplayKinds_DiningModeForCatering_MonthlyForAdvanced()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Selvania.sln"))) dir = dir.Parent;
            Func<string, System.Xml.Linq.XElement[]> buttons = name => System.Xml.Linq.XDocument.Load(Path.Combine(dir.FullName, "MelveLor/src/View/More", name))
                .Descendants().Where(q => q.Name.LocalName == "Button").ToArray();
            // GuestDisplaySettingController.TestOfGuestDisplay handles the kinds 1-4.
            Assert.Equal(new[] { "1", "2", "3", "4" }, buttons("SystemManagement/SystemManagementMain.xaml")
                .Where(q => (string)q.Attribute("Command") == "{Binding TestCommand}" && q.Attribute("CommandParameter") != null).Select(q => (string)q.Attribute("CommandParameter")));
            // Each kind sends the amount typed for it: the tab's boxes bind GuestDisplaySettingController's four amounts.
            var amounts = new[] { "UnitPriceOfGuestDisplay", "TotalOfGuestDisplay", "ReceiptOfGuestDisplay", "ChangeOfGuestDisplay" };
            Assert.All(amounts, a => Assert.NotNull(Melvelor.GetType("MelveLor.ViewModel.More.SystemManagement.GuestDisplaySettingController", true).GetProperty(a)));
            Assert.Subset(new HashSet<string>(System.Xml.Linq.XDocument.Load(Path.Combine(dir.FullName, "MelveLor/src/View/More/SystemManagement/SystemManagementMain.xaml"))
                .Descendants().Where(q => q.Name.LocalName == "TextBox").Select(q => ((string)q.Attribute("Text")).Replace("{Binding ", "").TrimEnd('}'))), new HashSet<string>(amounts));
            // 正餐/快餐 only where the industry is catering.
            var mode = buttons("ShopInfo.xaml").First(q => (string)q.Attribute("Command") == "{Binding ModeCommand}").Parent;
            Assert.Contains("Path=IsCatering", (string)mode.Attribute("Visibility"));
            // 按月 only for VersionType 4, the one RenewalFeeController prices by month.
            var monthly = buttons("RenewalFee.xaml").Single(q => (string)q.Attribute("Content") == "按月");
            Assert.Equal("Collapsed", monthly.Descendants().Single(q => (string)q.Attribute("Property") == "Visibility" && q.Parent.Name.LocalName == "Style").Attribute("Value").Value);
            Assert.Equal("4", (string)monthly.Descendants().Single(q => q.Name.LocalName == "DataTrigger").Attribute("Value"));
        }
    }

    public class StableScale : IScalesReader
    {
        public double Weight { get { return 1.25; } }
        public int Status { get { return 1; } }
        public void Start() { }
        public void Stop() { }
    }

    public class WeightConfig : ILocalConfigManager
    {
        public static bool AutoReadWhileStable;
        public bool IsEnabled(string groupCode, string configCode, bool defaultValue = false) { return configCode == "AutoReadWhileStable" ? AutoReadWhileStable : defaultValue; }
        public ResultInfo<bool> UpdateIsEnabled(string groupCode, string configCode, bool isEnabled) { return new ResultInfo<bool> { IsSucc = true, Data = isEnabled }; }
    }
}
