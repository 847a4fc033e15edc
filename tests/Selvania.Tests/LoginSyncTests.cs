/*
 * Drives the login and sync controllers end to end against the server returned by TestServer.Start
 * and a database cleared by TestDb.Reset, checking both Global.Setting and the row counts in the
 * local tables. Every server-backed test resets the database, starts a server, and in its finally
 * block stops the server and puts back the Global flags it changed, because Global state is shared
 * across tests. The usual order is online login, then Synchronize to copy user, configs and
 * products locally, then switching Global.IsOffline on to check that offline login and sync work
 * from those copies. The last tests call the dialog controllers' static Check and Press rules and
 * the lock-screen Unlock with no server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MelveLor.ViewModel.Controls;
using MelveLor.ViewModel.Login;
using MelveLor.ViewModel.Synchronize;
using Selvania.Common;
using Selvania.DAL;
using Selvania.Model;
using Xunit;

namespace Selvania.Tests
{
    /// <summary>
    /// The login and sync jobs of MelveLor as AppLoginController and SyncMainController run them, against the API
    /// stand-in (stubs/ApiServer, in-process) and the test database; plus the lock-screen check and the
    /// dialog rules.
    /// </summary>
    public class LoginSyncTests
    {
        /// <summary>
        /// Owner account the server accepts with this password; a successful login with it yields
        /// user id "10001", which later assertions check.
        /// </summary>
        private const string Account = "13800000000";
        private const string Password = "123456";

        /// <summary>
        /// Each caller must Stop the returned server in a finally block so that the next test can
        /// start its own.
        /// </summary>
        private static ApiServer.Server StartServer()
        {
            return TestServer.Start();
        }

        /// <summary>
        /// Online sync with the first two flags true; the lambda runs each action it is handed at
        /// once on the calling thread, so Global.Setting and the tables are filled by the time
        /// Synchronize returns.
        /// </summary>
        private static ResultInfo<bool> Synchronize()
        {
            return new SyncMainController().Synchronize(true, true, null, a => a());
        }

        [Fact]
        public void Login_Online_ThenSync_ThenOffline_WrongPasswordRefused()
        {
            TestDb.Reset();
            // The loop below writes the same discount config into every member level on the server
            // before any login, so the sync can pick it up; the assertion before the offline sync
            // reads it back as CategoryDiscounts.
            var server = StartServer();
            // Both member levels give a category discount, as the back office saves it.
            foreach (var level in server.Store.UserConfig["memberlevel"])
                level["sv_discount_config"] = "[{\"Discountedvalue\":\"8.5\",\"bigDiscounted\":{\"0\":\"1\"}}]";
            try
            {
                // Wrong password: the server refuses with its code 10001, shown by its LoginEnum name.
                var wrong = new AppLoginController(false).Login(Account, "bad-password");
                Assert.False(wrong.IsSucc);
                Assert.Equal("登陆错误[密码错误]", wrong.Msg);

                // A LoginHistory row for this account and user id must be there for offline login;
                // the count of 1 also shows that the refused attempt above left no row.
                var login = new AppLoginController(false) { IsSave = true };
                var result = login.Login(Account, Password);
                Assert.True(result.IsSucc, result.Msg);
                Assert.False(string.IsNullOrEmpty(Global.Setting.Token));
                Assert.Equal("10001", Global.Setting.User.UserId);
                Assert.Equal("张三", Global.Setting.User.Shop.OwnerName);
                Assert.Equal(1001, Global.Setting.User.UserConfig.SerialNumber);
                // CanAntiSettlement stands as a sample of the owner's full permission set.
                Assert.True(Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanAntiSettlement);   // the owner has every permission
                // The saved password is the MD5 of the plain text, and the lock-screen test shows
                // Unlock matching typed text against this hash.
                Assert.Equal(EncryptHelper.GetMd5String(Password), Global.Setting.Login.Md5Password);
                Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar("SELECT COUNT(*) FROM LoginHistory WHERE Account = '" + Account + "' AND UserId = '10001'")));

                // The sync job right after login: user, configs, employees, printers, products, tastes.
                var sync = Synchronize();
                Assert.True(sync.IsSucc, sync.Msg);
                Assert.NotEmpty(Global.Setting.Products);
                // Products with a spec (鲜榨橙汁) open the spec dialog from their tile.
                Assert.Equal(new long[] { 3 }, Global.Setting.Products.Where(q => q.CanChooseSpec).Select(q => q.OnlineId));
                Assert.NotEmpty(Global.Setting.ProductCategories);
                Assert.True(Convert.ToInt64(TestDb.Scalar("SELECT COUNT(*) FROM Product")) > 0);
                Assert.True(Convert.ToInt64(TestDb.Scalar("SELECT COUNT(*) FROM ProductCategory")) > 0);
                // User is double-quoted because it is a reserved word in SQL; one User and one
                // Shop row show the sync saves rather than appends duplicates.
                Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar("SELECT COUNT(*) FROM \"User\"")));
                Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar("SELECT COUNT(*) FROM Shop")));

                // Offline: the saved history and the local user open it; a wrong password does not.
                Global.IsOffline = true;
                // Clearing the token means the offline login cannot reuse the online session, and
                // the Null check after it shows offline login does not obtain a new one.
                Global.Setting.Token = null;
                Assert.False(new AppLoginController(false).Login(Account, "bad-password").IsSucc);
                var offline = new AppLoginController(false).Login(Account, Password);
                Assert.True(offline.IsSucc, offline.Msg);
                Assert.Null(Global.Setting.Token);
                Assert.Equal("10001", Global.Setting.User.UserId);
                Assert.NotNull(Global.Setting.User.Shop);
                // Member levels 1 and 2, given the discount config at the start, come back in this
                // order from the local copy.
                Assert.Equal(new long[] { 1, 2 }, Global.Setting.CategoryDiscounts.Select(q => q.MemberLevelId));

                // Offline sync reads the local copies.
                Global.Setting.Products = new List<Product>();
                // Products were just emptied, so a non-empty list after this call with false as
                // its first argument can only come from the local tables.
                var local = new SyncMainController().Synchronize(false, true, null, a => a());
                Assert.True(local.IsSucc, local.Msg);
                Assert.NotEmpty(Global.Setting.Products);
            }
            finally
            {
                Global.IsOffline = false;
                server.Stop();
            }
        }

        [Fact]
        public void Login_ClerkOnlineThenOffline_OwnerStillOffline()
        {
            TestDb.Reset();
            var server = StartServer();
            try
            {
                Assert.True(new AppLoginController(false).Login(Account, Password).IsSucc);
                Assert.True(Synchronize().IsSucc);
                // Logging the clerk in twice, each time followed by a sync, is what the single
                // Salesclerk row later checks: repeated clerk logins must not duplicate the clerk.
                for (var i = 0; i < 2; i++)
                {
                    var clerk = new AppLoginController(false).Login("13900000001", "654321");
                    Assert.True(clerk.IsSucc, clerk.Msg);
                    Assert.True(Synchronize().IsSucc);
                }
                // The manual sync (更多 → 同步) logs in again and saves the user it gets.
                Assert.True(new SyncMainController().Synchronize(false, false, null, a => a()).IsSucc);
                // The clerk, unlike the owner, lacks CanChangeReceive, which separates clerk and
                // owner permissions in the assertions below.
                Assert.False(Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeReceive);
                Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar("SELECT COUNT(*) FROM Salesclerk")));

                Global.IsOffline = true;
                // Offline, the clerk account is refused with the owner's password; each account is
                // checked against its own saved password.
                Assert.False(new AppLoginController(false).Login("13900000001", Password).IsSucc);
                var offline = new AppLoginController(false).Login("13900000001", "654321");
                Assert.True(offline.IsSucc, offline.Msg);
                Assert.Equal("李四", Global.Setting.Salesclerk.Name);
                Assert.False(Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeReceive);
                // After clerk sessions replaced the current user, the owner can still log in
                // offline and gets CanChangeReceive back.
                var owner = new AppLoginController(false).Login(Account, Password);
                Assert.True(owner.IsSucc, owner.Msg);
                Assert.True(Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeReceive);
            }
            finally
            {
                Global.IsOffline = false;
                server.Stop();
            }
        }

        [Fact]
        public void Sync_UploadsOfflineSettle()
        {
            TestDb.Reset();
            var server = StartServer();
            try
            {
                Assert.True(new AppLoginController(false).Login(Account, Password).IsSucc);
                Assert.True(Synchronize().IsSucc);

                // A settle made offline is queued ...
                Global.IsOffline = true;
                var product = Global.Setting.Products[0];
                // One unit paid in one cash payment at the original price, so receivable, paid and
                // payment A all carry the same amount.
                var order = new SettleOfOrder { UserId = Global.Setting.User.UserId, PaymentTypeA = "现金", PaymentMoneyA = product.UnitPriceOfOriginal, AmountOfReceivable = product.UnitPriceOfOriginal, AmountOfPaid = product.UnitPriceOfOriginal, SettleTime = DateTime.Now, OrderTime = DateTime.Now };
                order.Products.Add(new SettleOfProduct { OnlineId = product.OnlineId, Product = product , QuantityOfBuy = 1 });
                var settled = ProductService.SettleOffline(order);
                Assert.True(settled.IsSucc, settled.Msg);
                // The offline settle is not sent; its request is held in HttpQueue for later.
                Assert.True(Convert.ToInt64(TestDb.Scalar("SELECT COUNT(*) FROM HttpQueue")) > 0);

                // ... and uploaded by the next online sync.
                Global.IsOffline = false;
                // A fresh online login supplies the token that the following sync needs to send
                // the queued requests.
                Assert.True(new AppLoginController(false).Login(Account, Password).IsSucc);
                var upload = Synchronize();
                Assert.True(upload.IsSucc, upload.Msg);
                // Zero rows means the sync sent and removed every queued request.
                Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar("SELECT COUNT(*) FROM HttpQueue")));
            }
            finally
            {
                Global.IsOffline = false;
                server.Stop();
            }
        }

        /// <summary>更多 → 我的店铺 → 正餐模式 / 快餐模式: ShopInfoController.ModeChanged saves the mode, then the program restarts and logs in.</summary>
        [Fact]
        public void DiningMode_SavedByTheShopPage_IsTheModeOfTheNextLogin()
        {
            TestDb.Reset();
            var server = StartServer();
            try
            {
                // As GeneralModule binds it (SyncUserConfig is internal: bound through the generic To<U>).
                var binding = Global.Kernel.Rebind<Selvania.Interfaces.IUserManager>();
                // SyncUserConfig is internal, so the generic To method is called through
                // reflection; passing true to GetType throws at once if that type name no longer
                // resolves.
                binding.GetType().GetMethod("To").MakeGenericMethod(typeof(AppLoginController).Assembly.GetType("MelveLor.View.Synchronize.SyncUserConfig", true)).Invoke(binding, null);
                // Mode 0 must turn IsDinner on and mode 1 must turn it off; testing both shows the
                // value is read back rather than left at a default.
                foreach (var mode in new[] { 0, 1 })
                {
                    Assert.True(new AppLoginController(false).Login(Account, Password).IsSucc);
                    var saved = LoginService.UpdateUserConfigValue(Global.Setting.Token, "Catering_Is_Ceremonial_Eat", "Catering_Is_Ceremonial_Eat", mode.ToString());
                    Assert.True(saved.IsSucc, saved.Msg);
                    // The second login is where the saved config is read and applied to
                    // Global.Setting.IsDinner.
                    Assert.True(new AppLoginController(false).Login(Account, Password).IsSucc);
                    Assert.Equal(mode == 0, Global.Setting.IsDinner);
                }
            }
            finally
            {
                // Resets IsDinner, which an assertion failure right after mode 0 would otherwise
                // leave true for later tests.
                Global.Setting.IsDinner = false;
                server.Stop();
            }
        }

        [Fact]
        public void LockScreen_ChecksLockPasswordOrLoginPassword()
        {
            var controller = new LockScreenController();
            // No database or server here; the login record is set directly, with no lock-screen
            // password yet.
            Global.Setting.Login = new LoginHistory { Account = "a", Md5Password = EncryptHelper.GetMd5String("login-pwd") };
            // With no lock-screen password, Unlock compares the MD5 of the typed text with the
            // login hash; other text and empty text fail.
            Assert.True(controller.Unlock("login-pwd").IsSucc);
            Assert.False(controller.Unlock("other").IsSucc);
            Assert.False(controller.Unlock("").IsSucc);

            // Once a lock-screen password is set it replaces the login password, which stops
            // unlocking.
            Global.Setting.Login.PasswordOfLockScreen = "8888";
            Assert.True(controller.Unlock("8888").IsSucc);
            Assert.False(controller.Unlock("login-pwd").IsSucc);
        }

        [Fact]
        public void Dialogs_NumberRules()
        {
            // Check parses the text as a number and fails on non-numeric or empty input; the
            // optional rule runs on the parsed value, and its message is returned as is.
            Assert.False(InputNumberController.Check("abc", null).IsSucc);
            Assert.False(InputNumberController.Check("", null).IsSucc);
            Assert.Equal(12.5, InputNumberController.Check("12.5", null).Data);
            var positive = InputNumberController.Check("0", v => new ResultInfo<bool> { IsSucc = v > 0, Msg = "请输入大于0的金额" });
            Assert.False(positive.IsSucc);
            Assert.Equal("请输入大于0的金额", positive.Msg);

            var keypad = new NumberKeypadController();
            // Press(current, key) returns the new text, or null when the key is refused: a leading
            // zero is replaced, "." on empty gives "0.", a second dot is refused, back drops the
            // last character, clear empties, unknown keys are refused.
            Assert.Equal("5", keypad.Press("0", "5"));
            Assert.Equal("0.", keypad.Press("", "."));
            Assert.Null(keypad.Press("1.2", "."));
            Assert.Equal("1.", keypad.Press("1.2", "back"));
            Assert.Equal("", keypad.Press("1.2", "clear"));
            Assert.Null(keypad.Press("1", "x"));
        }

        [Fact]
        public void Dialogs_PasswordRules()
        {
            Assert.False(InputPasswordController.Check("", null).IsSucc);
            Assert.True(InputPasswordController.Check("x", null).IsSucc);

            // Both fields are required and must match; the optional rule, here a six-character
            // minimum, runs on the matched password.
            Assert.False(SetPasswordController.Check("", "", null).IsSucc);
            Assert.False(SetPasswordController.Check("123456", "654321", null).IsSucc);
            Assert.True(SetPasswordController.Check("123456", "123456", null).IsSucc);
            Assert.False(SetPasswordController.Check("123", "123", p => new ResultInfo<bool> { IsSucc = p.Length >= 6, Msg = "至少6位数" }).IsSucc);

            // Arguments are old, new and confirm: an empty old or new password, a confirm that
            // differs, or a new password equal to the old one all fail.
            Assert.False(ChangePasswordController.Check("", "new1", "new1", null).IsSucc);
            Assert.False(ChangePasswordController.Check("old", "", "", null).IsSucc);
            Assert.False(ChangePasswordController.Check("old", "new1", "new2", null).IsSucc);
            Assert.False(ChangePasswordController.Check("same", "same", "same", null).IsSucc);
            Assert.True(ChangePasswordController.Check("old", "new1", "new1", null).IsSucc);
        }

        [Fact]
        public void ChangePassword_GoesToServer_ThenNewPasswordLogsIn()
        {
            TestDb.Reset();
            var server = StartServer();
            try
            {
                Assert.True(new AppLoginController(false).Login(Account, Password).IsSucc);
                // The server checks the old password, so a wrong one is refused before any change.
                Assert.False(ChangePasswordController.ChangeLoginPassword("wrong-old", "abcdef").IsSucc);
                var changed = ChangePasswordController.ChangeLoginPassword(Password, "abcdef");
                Assert.True(changed.IsSucc, changed.Msg);
                // After the change only the new password logs in; the old one is refused.
                Assert.False(new AppLoginController(false).Login(Account, Password).IsSucc);
                Assert.True(new AppLoginController(false).Login(Account, "abcdef").IsSucc);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
