/*
 * Runs the DAL's offline operations against a freshly reset local database and checks both the
 * rows they leave and the sync-queue entries they write. The constructor seeds one user's serial
 * number, daily serial number and two tables, then points Global.Setting.User at that user. Every
 * test therefore starts from the same state and depends on that shared global. Read and Queue open
 * a short-lived Database for each check, so they see what the service call committed. Queued
 * entries are checked by deserializing ParamsJson as a string array whose slots carry the
 * serialized order or model and its ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Input;
using Mono.Cecil;
using Newtonsoft.Json;
using Selvania.Common;
using Selvania.DAL;
using Selvania.Model;
using Selvania.Model.Map;
using Xunit;

namespace Selvania.Tests
{
    /// <summary>
    /// Selvania.DAL's local-database jobs, called as the program calls them when it is offline:
    /// login against the saved history, serial numbers, place order / settle with their sync
    /// queue entries, and table operations.
    /// </summary>
    public class DalOfflineTests
    {
        /// <summary>
        /// Every seeded row and the global user carry this id; a user without matching rows gets
        /// failures, as the serial-number and refused-table tests show.
        /// </summary>
        const string UserId = "u1";

        public DalOfflineTests()
        {
            // Empties the local database so rows and queue entries from earlier tests do not
            // change counts such as Assert.Single(Queue()).
            TestDb.Reset();
            // What an earlier online login left in the database (SyncUserConfig, GetRegionAndTable).
            using (var db = new Database())
            {
                db.Add(new SerialNumber { UserId = UserId, Number = 100 });
                // Day is today's day of month, so this number counts as current; with Number 5,
                // Prefix "A" and MinLength 3 it reads back as "A005".
                db.Add(new EveryDaySerialNumber { UserId = UserId, Day = DateTime.Now.Day, Number = 5, Prefix = "A", MinLength = 3 });
                // OnlineId is the id the table operations and orders use to find a table; 11 and
                // 12 give the change-table test a source and a free target.
                db.Add(new CateringTable { UserId = UserId, OnlineId = 11, Name = "A1" });
                db.Add(new CateringTable { UserId = UserId, OnlineId = 12, Name = "A2" });
            }
            // As SyncUserConfig.UpdateGlobal does after an offline login.
            Global.Setting.User = new User { UserId = UserId, Account = "shop", UserConfig = new UserConfig { UserId = UserId, SerialNumber = 100 } };
        }

        /// <summary>
        /// Runs the query on a Database opened just for it and disposes it before returning; only
        /// one instance can be open at a time, so holding it would block the next service call.
        /// </summary>
        static T Read<T>(Func<IQueryable<T>, T> query) where T : class, new()
        {
            using (var db = new Database())
                return query(db.Set<T>().AsQueryable());
        }

        /// <summary>
        /// Returns all sync-queue entries for the checks on Method, UserId, Remarks and ParamsJson.
        /// </summary>
        static List<HttpQueue> Queue()
        {
            using (var db = new Database())
                return db.Set<HttpQueue>().ToList();
        }

        /// <summary>
        /// Builds an order with one empty product line, so a queued order deserializes with exactly
        /// one product; TableName is "A1" whatever tableId is given.
        /// </summary>
        static SettleOfOrder NewOrder(long tableId, string serialNo, double amount)
        {
            var order = new SettleOfOrder { UserId = UserId, TableId = tableId, TableName = "A1", SerialNo = serialNo, AmountOfPaid = amount, OrderTime = DateTime.Now };
            order.Products.Add(new SettleOfProduct());
            return order;
        }

        // ---------- offline login ----------

        [Fact]
        public void OfflineLogin_AfterSavedHistory_RightPasswordOnly()
        {
            // The offline login compares this MD5 hash, so the same helper must produce the stored
            // value and the presented one.
            var md5 = EncryptHelper.GetMd5String("secret");
            var history = new LoginHistory { Account = "shop", UserId = UserId, Password = "secret", Md5Password = md5, IsSave = false };
            // With IsSave false the hash is kept but the plain password is not.
            Assert.True(LoginService.UpdateLoginHistory(history).IsSucc);

            Assert.True(LoginService.UserloginOffline("shop", md5).IsSucc);
            Assert.False(LoginService.UserloginOffline("shop", EncryptHelper.GetMd5String("wrong")).IsSucc);
            // A known hash with an unknown account fails, so the match needs account and hash
            // together.
            Assert.False(LoginService.UserloginOffline("other", md5).IsSucc);

            // "Remember password" off: the plain password is not stored, but the caller keeps it.
            Assert.Equal("secret", history.Password);
            // First() is enough because the constructor leaves LoginHistory empty and only one
            // history was saved.
            Assert.Null(Read<LoginHistory>(q => q.First()).Password);
        }

        [Fact]
        public void LoginHistory_SecondLoginUpdatesTheRow_OldPasswordNoLongerOpensOffline()
        {
            var oldMd5 = EncryptHelper.GetMd5String("old");
            var newMd5 = EncryptHelper.GetMd5String("new");
            Assert.True(LoginService.UpdateLoginHistory(new LoginHistory { Account = "shop", UserId = UserId, Password = "old", Md5Password = oldMd5, IsSave = true }).IsSucc);
            // Same account with a new hash: the row is replaced, not duplicated, as Assert.Single
            // below checks.
            Assert.True(LoginService.UpdateLoginHistory(new LoginHistory { Account = "shop", UserId = UserId, Password = "new", Md5Password = newMd5, IsSave = true }).IsSucc);

            var rows = LoginService.GetLoginHistory().Data;
            var row = Assert.Single(rows);
            // IsSave is true here, so the plain password is stored, and it is the second one.
            Assert.Equal("new", row.Password);
            Assert.True(LoginService.UserloginOffline("shop", newMd5).IsSucc);
            Assert.False(LoginService.UserloginOffline("shop", oldMd5).IsSucc);
        }

        // ---------- serial numbers ----------

        [Fact]
        public void SerialNo_Offline_ReadsTheStoredNumber_FailsWithoutOne()
        {
            var sn = ProductService.GetSerialNoOffline();
            Assert.True(sn.IsSucc);
            // The stored number 100 comes back as text, with no prefix or padding.
            Assert.Equal("100", sn.Data);

            // A user with no seeded SerialNumber row makes the read fail rather than return a
            // default.
            Global.Setting.User = new User { UserId = "nobody", UserConfig = new UserConfig() };
            Assert.False(ProductService.GetSerialNoOffline().IsSucc);
        }

        [Fact]
        public void DailySerialNo_Offline_SameDayKeepsNumber_NewDayRestartsAtOne()
        {
            var sn = ProductService.GetSerialNoDailyOffline();
            Assert.True(sn.IsSucc);
            // Prefix "A" followed by the number 5 padded to MinLength 3 digits.
            Assert.Equal("A005", sn.Data);
            Assert.Equal("A005", ProductService.GetSerialNoDailyOffline().Data);   // reading does not consume

            // A day from 1 to 28 that never equals today: day 5 gives 6, day 28 gives 1, day 31
            // gives 4.
            var otherDay = DateTime.Now.Day % 28 + 1;
            using (var db = new Database())
            {
                var row = db.Set<EveryDaySerialNumber>().First();
                row.Day = otherDay;
                db.Update(row);
            }
            // A stale day restarts the sequence: the read returns number 1 as "A001" and writes
            // today's day and 1 back, as the next asserts show.
            Assert.Equal("A001", ProductService.GetSerialNoDailyOffline().Data);
            var stored = Read<EveryDaySerialNumber>(q => q.First());
            Assert.Equal(DateTime.Now.Day, stored.Day);
            Assert.Equal(1, stored.Number);
        }

        // ---------- place order and settle ----------

        [Fact]
        public void PlaceOrderWithTableOffline_StoresOrder_OccupiesTable_AdvancesSerial_QueuesSync()
        {
            // The bill takes the current serial number, "100", before it is placed.
            var order = NewOrder(11, ProductService.GetSerialNoOffline().Data, 30);
            // The same object is passed as both the added lines and the whole bill, as for a first
            // order on a table.
            var result = ProductService.PlaceOrderWithTableOffline(order, order);

            Assert.True(result.IsSucc, result.Msg);
            // Data is the serial number the bill was placed under, not the advanced one.
            Assert.Equal("100", result.Data);
            Assert.NotEqual(0, order.OfflineId);
            // The new local row id doubles as the table's bill id, which later calls use to find
            // this bill.
            Assert.Equal(order.OfflineId, order.WithoutListId);

            var table = Read<CateringTable>(q => q.First(t => t.OnlineId == 11));
            // Placing marks the table Potted with the bill's amount, bill id and a begin time;
            // SettleOffline resets all four.
            Assert.Equal(TableStatus.Potted, table.Status);
            Assert.Equal(30, table.Amount);
            Assert.Equal(order.WithoutListId, table.WithoutListId);
            Assert.NotNull(table.BeginTime);

            // Placing consumes the number: 100 becomes 101 in the database and in the global user
            // config alike, so the next offline read gives "101".
            Assert.Equal(101, Read<SerialNumber>(q => q.First()).Number);
            Assert.Equal(101, Global.Setting.User.UserConfig.SerialNumber);
            Assert.Equal("101", ProductService.GetSerialNoOffline().Data);

            // SyncHttpQueue.PlaceOrderWithTableOffline reads args[0] as the order, args[1] as its OfflineId.
            var entry = Assert.Single(Queue());
            Assert.Equal("PlaceOrderWithTableOffline", entry.Method);
            Assert.Equal(UserId, entry.UserId);
            var args = JsonConvert.DeserializeObject<string[]>(entry.ParamsJson);
            // The OfflineId goes across as a string in the second slot.
            Assert.Equal(order.OfflineId.ToString(), args[1]);
            var queued = JsonConvert.DeserializeObject<SettleOfOrder>(args[0]);
            Assert.Equal(11, queued.TableId);
            Assert.Equal("100", queued.SerialNo);
            Assert.Single(queued.Products);
        }

        [Fact]
        public void PlaceOrderWithTableOffline_AddingDishes_UpdatesTheSameBill_KeepsSerial()
        {
            // The first order places serial "100", moving the stored number to 101.
            var order = NewOrder(11, "100", 30);
            Assert.True(ProductService.PlaceOrderWithTableOffline(order, order).IsSucc);

            // As CounterCartController: the added dishes travel in a copy, the whole bill in source.
            var source = NewOrder(11, "100", 50);
            // The shared WithoutListId leads the service to the existing bill instead of a new
            // row.
            source.WithoutListId = order.WithoutListId;
            source.Products.Add(new SettleOfProduct());
            var added = NewOrder(11, "100", 50);
            added.WithoutListId = order.WithoutListId;
            // IsAddNew marks this call as an add-on to an existing bill.
            added.IsAddNew = true;
            Assert.True(ProductService.PlaceOrderWithTableOffline(added, source).IsSucc);

            using (var db = new Database())
            {
                var bill = Assert.Single(db.Set<SettleOfOrder>().ToList());
                Assert.Equal(order.OfflineId, bill.OfflineId);
                // The stored products come from source: its one line from NewOrder plus the one
                // added, giving 2.
                Assert.Equal(2, JsonConvert.DeserializeObject<List<SettleOfProduct>>(bill.ProductsJson).Count);
                // The table amount follows source's 50, replacing the first order's 30.
                Assert.Equal(50, db.Set<CateringTable>().First(t => t.OnlineId == 11).Amount);
                Assert.Equal(101, db.Set<SerialNumber>().First().Number);   // the bill keeps number 100
            }
            // Each call queues its own entry, so the add-on is synced separately from the first
            // order.
            Assert.Equal(2, Queue().Count);
        }

        [Fact]
        public void SettleOffline_PlacedTableBill_SettlesSameRow_ClearsTable_QueuesSync()
        {
            var order = NewOrder(11, "100", 30);
            Assert.True(ProductService.PlaceOrderWithTableOffline(order, order).IsSucc);
            // Kept to show that settling reuses the placed row instead of adding one.
            var placedId = order.OfflineId;

            order.PaymentTypeA = "现金";
            order.PaymentMoneyA = 30;
            // Reads "A005"; settling consumes it, so the stored daily number goes from 5 to 6.
            order.SerialNoDaily = ProductService.GetSerialNoDailyOffline().Data;
            var result = ProductService.SettleOffline(order);

            Assert.True(result.IsSucc, result.Msg);
            Assert.Equal("100", result.Data);
            // OrderId is set to the same local id, tying the settlement to the placed bill.
            Assert.Equal(placedId, order.OfflineId);
            Assert.Equal(placedId, order.OrderId);
            using (var db = new Database())
            {
                var row = Assert.Single(db.Set<SettleOfOrder>().ToList());
                Assert.Equal("现金", row.PaymentTypeA);
                var table = db.Set<CateringTable>().First(t => t.OnlineId == 11);
                // Settling frees the table: status, amount, bill id and begin time all return to
                // their empty values.
                Assert.Equal((int)EnumTableUsingState.FreeState, table.Status);
                Assert.Equal(0, table.Amount);
                Assert.Equal(0, table.WithoutListId);
                Assert.Null(table.BeginTime);
                Assert.Equal(101, db.Set<SerialNumber>().First().Number);             // not consumed twice
                Assert.Equal(6, db.Set<EveryDaySerialNumber>().First().Number);       // daily number used
            }
            Assert.Equal("A006", ProductService.GetSerialNoDailyOffline().Data);

            var entry = Queue().Single(q => q.Method == "SettleOffline");
            var args = JsonConvert.DeserializeObject<string[]>(entry.ParamsJson);
            // Three slots: the order, the settled row's id and a third id, which is "0" when the
            // bill was not anti-settled.
            Assert.Equal(3, args.Length);
            Assert.Equal(placedId.ToString(), args[1]);
            Assert.Equal("0", args[2]);
            var queued = JsonConvert.DeserializeObject<SettleOfOrder>(args[0]);
            Assert.Equal(order.WithoutListId, queued.WithoutListId);
            Assert.Equal(30, queued.PaymentMoneyA);
        }

        [Fact]
        public void SettleOffline_WalkInOrder_NewRow_ConsumesSerial_NotClearTableKeepsTableOpen()
        {
            // TableId 0 is a walk-in order with no table; settling it creates a new row directly.
            var walkIn = NewOrder(0, "100", 12);
            var result = ProductService.SettleOffline(walkIn);
            Assert.True(result.IsSucc, result.Msg);
            Assert.NotEqual(0, walkIn.OfflineId);
            Assert.Equal(walkIn.OfflineId, walkIn.OrderId);
            // The order's "100" matches the current number, so settling advances it to 101.
            Assert.Equal(101, Read<SerialNumber>(q => q.First()).Number);
            Assert.Equal(101, Global.Setting.User.UserConfig.SerialNumber);

            // Uses "101", the current number after the walk-in settlement.
            var order = NewOrder(12, "101", 20);
            Assert.True(ProductService.PlaceOrderWithTableOffline(order, order).IsSucc);
            // NotClearTable keeps the table Open after settling, though its amount is still reset
            // to 0.
            order.NotClearTable = true;
            Assert.True(ProductService.SettleOffline(order).IsSucc);
            var table = Read<CateringTable>(q => q.First(t => t.OnlineId == 12));
            Assert.Equal(TableStatus.Open, table.Status);
            Assert.Equal(0, table.Amount);
            // One entry each for the walk-in settlement, the placement and this settlement.
            Assert.Equal(3, Queue().Count);
        }

        [Fact]
        public void SettleOffline_AntiSettledBill_KeepsReversalRow_AddsSettledCopy_QueuesBothIds()
        {
            // A bill reopened online (anti-settlement) and settled again while offline.
            var order = NewOrder(11, "88", 40);
            // An online bill id with no local row; IsAntiSettlement makes the service keep a
            // reversal row and add a settled copy.
            order.WithoutListId = 500;
            order.IsAntiSettlement = true;
            var result = ProductService.SettleOffline(order);
            Assert.True(result.IsSucc, result.Msg);

            using (var db = new Database())
            {
                // Ordering by OfflineId puts the reversal row first, since it receives the lower
                // id.
                var rows = db.Set<SettleOfOrder>().OrderBy(q => q.OfflineId).ToList();
                Assert.Equal(2, rows.Count);
                Assert.True(rows[0].IsAntiSettlement);
                Assert.False(rows[1].IsAntiSettlement);
                // The caller's OrderId points at the settled copy, not at the reversal row.
                Assert.Equal(rows[1].OfflineId, order.OrderId);
                Assert.Equal(100, db.Set<SerialNumber>().First().Number);   // "88" is not the current number

                var args = JsonConvert.DeserializeObject<string[]>(db.Set<HttpQueue>().Single().ParamsJson);
                Assert.Equal(rows[1].OfflineId.ToString(), args[1]);
                // Unlike a plain settlement, the third slot carries the reversal row's id instead
                // of "0".
                Assert.Equal(rows[0].OfflineId.ToString(), args[2]);
                Assert.True(JsonConvert.DeserializeObject<SettleOfOrder>(args[0]).IsAntiSettlement);
            }
            Assert.True(order.IsAntiSettlement);
            // The caller's object keeps IsAntiSettlement and comes back with IsDeleted set.
            Assert.True(order.IsDeleted);
        }

        // ---------- table operations ----------

        [Fact]
        public void TableOffline_OpenChangeClear_UpdatesTables_AndQueuesEachOperation()
        {
            // Opening records the guest count and an open time on table 11.
            var open = new OperateCateringTableModel { OperateTableId = 11, OperateType = EnumOperateCateringTable.OpenTable, OpenTableNum = 4 };
            Assert.True(CateringService.OperateCateringTableByOperateTypeOffline(open).IsSucc);
            var a1 = Read<CateringTable>(q => q.First(t => t.OnlineId == 11));
            Assert.Equal(TableStatus.Open, a1.Status);
            Assert.Equal(4, a1.NumberOfPeople);
            Assert.NotNull(a1.OpenTime);

            // Changing moves the guests from 11 to 12 and frees 11.
            var change = new OperateCateringTableModel { OperateTableId = 11, OperateType = EnumOperateCateringTable.ChangeTable, ChangeOrFightCateringTableId = 12 };
            Assert.True(CateringService.OperateCateringTableByOperateTypeOffline(change).IsSucc);
            a1 = Read<CateringTable>(q => q.First(t => t.OnlineId == 11));
            var a2 = Read<CateringTable>(q => q.First(t => t.OnlineId == 12));
            Assert.Equal((int)EnumTableUsingState.FreeState, a1.Status);
            Assert.Equal(0, a1.NumberOfPeople);
            Assert.Equal(TableStatus.Open, a2.Status);
            Assert.Equal(4, a2.NumberOfPeople);

            // Clearing 12 resets its status, guest count and open time.
            var clear = new OperateCateringTableModel { OperateTableId = 12, OperateType = EnumOperateCateringTable.ClearTable };
            Assert.True(CateringService.OperateCateringTableByOperateTypeOffline(clear).IsSucc);
            a2 = Read<CateringTable>(q => q.First(t => t.OnlineId == 12));
            Assert.Equal((int)EnumTableUsingState.FreeState, a2.Status);
            Assert.Equal(0, a2.NumberOfPeople);
            Assert.Null(a2.OpenTime);

            // SyncHttpQueue replays args[0] through OperateCateringTableByOperateType.
            var queue = Queue();
            // One entry per operation, each with its operation's remark, in the order the
            // operations were performed.
            Assert.Equal(new[] { "开台", "换台", "清桌" }, queue.Select(q => q.Remarks).ToArray());
            Assert.All(queue, q => Assert.Equal("OperateCateringTableByOperateTypeOffline", q.Method));
            // ParamsJson is a string array whose first slot is the serialized operation model, so
            // it is deserialized twice.
            var replay = JsonConvert.DeserializeObject<OperateCateringTableModel>(JsonConvert.DeserializeObject<string[]>(queue[1].ParamsJson)[0]);
            Assert.Equal(EnumOperateCateringTable.ChangeTable, replay.OperateType);
            Assert.Equal(11, replay.OperateTableId);
            Assert.Equal(12, replay.ChangeOrFightCateringTableId);
        }

        [Fact]
        public void TableOffline_UnknownTableOrOtherUsersTable_Refused_NothingQueued()
        {
            // No seeded table has OnlineId 99, so the open is refused with the no-table message.
            var missing = new OperateCateringTableModel { OperateTableId = 99, OperateType = EnumOperateCateringTable.OpenTable, OpenTableNum = 2 };
            var result = CateringService.OperateCateringTableByOperateTypeOffline(missing);
            Assert.False(result.IsSucc);
            Assert.Equal("不存在桌台", result.Msg);

            // A change whose target is missing is refused too, even though the source table
            // exists.
            var toMissing = new OperateCateringTableModel { OperateTableId = 11, OperateType = EnumOperateCateringTable.ChangeTable, ChangeOrFightCateringTableId = 99 };
            Assert.False(CateringService.OperateCateringTableByOperateTypeOffline(toMissing).IsSucc);

            // Table 11 belongs to u1, so under user u2 the open is refused.
            Global.Setting.User = new User { UserId = "u2", UserConfig = new UserConfig() };
            var foreign = new OperateCateringTableModel { OperateTableId = 11, OperateType = EnumOperateCateringTable.OpenTable, OpenTableNum = 2 };
            Assert.False(CateringService.OperateCateringTableByOperateTypeOffline(foreign).IsSucc);

            Assert.Empty(Queue());
            // The refusals leave table 11 at status 0 and write nothing to the queue.
            Assert.Equal(0, Read<CateringTable>(q => q.First(t => t.OnlineId == 11)).Status);
        }

        // ---------- hot keys (LoginService.LoadHotKey, then SyncMainController.OnCompleted sets Setting.HotKeys) ----------

        [Fact]
        public void HotKeys_ProgramResourceLoadsIntoSetting_KeysBindAsTheEditorRequires()
        {
            // LoadHotKey reads its resource through Application.GetResourceStream (WPF, missing under Mono): the same
            // resource is read here from the compiled program, at the path LoadHotKey names.
            var uri = ModuleDefinition.ReadModule(typeof(LoginService).Assembly.Location).GetType("Selvania.DAL.LoginService").Methods
                .Single(m => m.Name == "LoadHotKey").Body.Instructions.Select(i => i.Operand as string).Single(o => o != null && o.Contains(";component/"));
            // The string found in LoadHotKey has the form "/Name;component/Path"; the text between
            // the leading slash and ';' is the assembly to load, so
            // "/App;component/Data/keys.json" gives "App".
            var program = Assembly.Load(uri.Substring(1, uri.IndexOf(';') - 1));
            // Stays null when no resource entry matches, and the NotEmpty check below then fails.
            List<HotKey> list = null;
            // WPF resources sit in the "<assembly>.g.resources" manifest resource, keyed by
            // lower-case relative path; the key compared is the text after ";component/" (11
            // characters), lower-cased, so the example above looks up "data/keys.json".
            using (var reader = new ResourceReader(program.GetManifestResourceStream(program.GetName().Name + ".g.resources")))
                foreach (DictionaryEntry e in reader)
                    if ((string)e.Key == uri.Substring(uri.IndexOf(";component/") + 11).ToLowerInvariant())
                        list = JsonConvert.DeserializeObject<List<HotKey>>(new StreamReader((Stream)e.Value).ReadToEnd());
            Assert.NotEmpty(list);
            list.ForEach(q => q.IsEnabled = true);   // as LoadHotKey stores them
            Global.Setting.HotKeys = list;           // Setting.OnHotKeysChanged: one display text per name
            Assert.Equal(list.Count, Global.Setting.HotKeysDisplay.Count);
            // The resource must already be sorted by Sort, highest first, since its names must
            // equal that ordering.
            Assert.Equal(list.OrderByDescending(q => q.Sort).Select(q => q.Name), list.Select(q => q.Name));
            foreach (var hotKey in list)
            {
                // Each Name must parse as a HotKeys member; the message names the failing entry.
                Assert.True(Enum.TryParse(hotKey.Name, out HotKeys _), hotKey.Name);
                Assert.False(string.IsNullOrEmpty(hotKey.Key), hotKey.Name);
                // HotKeyDetailController.Verify: a named key or any key with modifiers must parse as Key;
                // HotkeyEx.ToKeyBinding: modifiers are '+'-joined ModifierKeys names, "Ctrl" for Control.
                if (hotKey.Key.Length > 1 || !string.IsNullOrEmpty(hotKey.ModifierKeys))
                    Assert.True(Enum.TryParse(hotKey.Key, out Key _), hotKey.Name);
                // "Ctrl" is mapped to "Control" because ModifierKeys has no member named Ctrl.
                if (!string.IsNullOrEmpty(hotKey.ModifierKeys))
                    Assert.All(hotKey.ModifierKeys.Split('+'), m => Assert.True(Enum.TryParse(m == "Ctrl" ? "Control" : m, out ModifierKeys _), hotKey.Name));
            }
            // The counter screens (MelveLor settlement, Selvania.Retail.Easy counter page) find single-character keys by Key first.
            var chars = list.Where(q => string.IsNullOrEmpty(q.ModifierKeys) && q.Key.Length == 1).Select(q => q.Key).ToList();
            // Single-character keys without modifiers must be unique, otherwise a lookup by Key
            // would match more than one entry.
            Assert.Equal(chars.Count, chars.Distinct().Count());
            // Both screens' handled names are present.
            foreach (var name in new[] { "现金", "储值卡", "微信", "支付宝", "扫码支付", "银行卡", "口碑", "闪惠", "美团", "优惠券", "赊账", "搜索会员", "钱箱", "会员登记",
                                         "PAY_BY_CASH", "PAY_BY_PREPAIDCARD", "PAY_BY_WECHAT", "PAY_BY_ALIPAY", "SELECT_MEMBER", "OPEN_CASHBOX", "CONFIRMORDER_COUNT", "PLACE_ORDER" })
                Assert.Contains(list, q => q.Name == name);
        }

        [Fact]
        public void HotKeys_TakenCombination_RefusedWhateverTheModifierOrder()
        {
            // The check HotKeySetting hands its editor; HotKeyDetailController joins the two modifiers in the order picked.
            Global.Setting.HotKeys = new List<HotKey>
            {
                new HotKey { Name = "支付宝", Key = "F9", ModifierKeys = "Ctrl+Alt", IsEnabled = true },
                new HotKey { Name = "美团", Key = "F8", IsEnabled = true },
            };
            // Only the modifier order differs from the first entry, so Verify must compare the
            // modifiers as a set, not as strings.
            var taken = Selvania.Common.Extension.HotKeyEx.Verify(new HotKey { Name = "美团", Key = "F9", ModifierKeys = "Alt+Ctrl", IsEnabled = true });
            Assert.False(taken.IsSucc);
            // The message names the entry that already holds the combination.
            Assert.Equal("该快捷键已被【支付宝】使用", taken.Msg);
        }
    }
}
