using System;
using System.Collections.Generic;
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
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using Xunit;

namespace Selvania.Tests
{
    /// <summary>
    /// Step 8 pages of 009 (members, orders, bills and handover, "more") through the code they call, on the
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

        static ResultInfo<string> Settle(long memberId, Product product, DateTime time)
        {
            var order = new SettleOfOrder { UserId = Global.Setting.User.UserId, MemberId = memberId, PaymentTypeA = "现金", PaymentMoneyA = product.UnitPriceOfOriginal, AmountOfReceivable = product.UnitPriceOfOriginal, AmountOfPaid = product.UnitPriceOfOriginal, SettleTime = time, OrderTime = time, Creator = Global.Setting.User.UserId };
            order.Products.Add(new SettleOfProduct { OnlineId = product.OnlineId, Product = product, QuantityOfBuy = 1 });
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

                // The recharge record page's call lists it.
                var records = MemberService.GetSavingsList(Global.Setting.Token, member.OnlineId, member.UserId, 1);
                Assert.True(records.IsSucc, records.Msg);
                Assert.Contains(records.Data, q => q.sv_mrr_money == 100 && q.sv_mrr_present == 20 && q.sv_mrr_payment == "现金");
                Assert.Equal(120, MemberService.GetMemberById(Global.Setting.Token, member.OnlineId).Data.Balance);

                // Shopping records: RecordOfMemberShopping's call (mended argument names) and its conversion.
                var settled = Settle(member.OnlineId, Global.Setting.Products[0], DateTime.Now);
                Assert.True(settled.IsSucc, settled.Msg);
                var sales = IntelligentService.GetIntelligentSalesList(Global.Setting.Token, memberId: member.OnlineId.ToString(), page: 1, pagesize: 100);
                Assert.True(sales.IsSucc, sales.Msg);
                var order = Assert.Single(sales.Data.OrderList).ToSettleOfOrder();
                Assert.Equal(settled.Data, order.SerialNo);
                Assert.Equal(Global.Setting.Products[0].UnitPriceOfOriginal, order.AmountOfReceivable);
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

                // Connect: the shift report after a settled order; a recharge before the shift and a returned order stay out.
                var member = AddMember("13912345679");
                var earlier = new sv_memberrechargerecord { member_id = member.OnlineId, sv_mrr_money = 30, sv_mrr_payment = "现金", sv_mrr_date = DateTime.Now.AddHours(-2) };
                Assert.True(MemberService.Recharge(Global.Setting.Token, earlier).IsSucc);
                var connect = new ConnectController { BeginTime = DateTime.Now.AddHours(-1) };
                var empty = connect.Load();
                Assert.True(empty.IsSucc, empty.Msg);
                Assert.Equal(0, empty.Data.TotalOfAmountByRecharge);
                Assert.True(new MemberRechargeMiniController { Member = member, Amount = 50, Payment = "现金" }.Recharge().IsSucc);
                var returned = Settle(0, product, DateTime.Now);
                var sold = IntelligentService.GetIntelligentSalesList(Global.Setting.Token, serial: returned.Data).Data.OrderList.Single();
                Assert.True(ProductService.Return(Global.Setting.Token, "test", null, sold.sv_order_list_id).IsSucc);
                Assert.True(Settle(0, product, DateTime.Now).IsSucc);
                var report = connect.Load();
                Assert.True(report.IsSucc, report.Msg);
                Assert.Equal(50, report.Data.TotalOfAmountByRecharge);
                Assert.Equal(empty.Data.Turnover + product.UnitPriceOfOriginal, report.Data.Turnover, 2);
                Assert.Equal(empty.Data.CountOfPay + 1, report.Data.CountOfPay);
                Assert.Equal(product.UnitPriceOfOriginal, report.Data.AmountByPaymentMethod["现金"] - (empty.Data.AmountByPaymentMethod.ContainsKey("现金") ? empty.Data.AmountByPaymentMethod["现金"] : 0), 2);
                Assert.Equal("交接班小结", report.Data.Title);

                // Handover ends the shift: the till's token stops working.
                Assert.True(connect.Handover().IsSucc);
                Assert.False(connect.Load().IsSucc);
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
    }
}
