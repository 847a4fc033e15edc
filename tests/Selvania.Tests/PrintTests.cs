using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using MelveLor.Utils;
using MelveLor.ViewModel.Synchronize;
using Newtonsoft.Json.Linq;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Model.Map;
using Xunit;

namespace Selvania.Tests
{
    /// <summary>
    /// Printing: the print data the jobs build (guest slip, label, kitchen tickets, recharge ticket),
    /// the bundled templates the fill reads, the network printer over TCP, and a saved template read back.
    /// The fill itself (*TemplateDataEx.ToTemplate*) returns a WPF-typed PageInfo and reads Application
    /// resources, which Mono lacks, so each test stops before it.
    /// </summary>
    public class PrintTests
    {
        public PrintTests()
        {
            TestDb.Reset();
            Global.Setting.User = new User { UserId = "u1" };
            Global.Setting.IsCatering = true;
            Global.Setting.CategoryDiscounts = new List<CategoryDiscount>();
        }

        static JObject Template(string name)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine("PrintTemplate", name + ".json"), Encoding.UTF8));
        }

        /// <summary>PrintBuilder's records for a job, one per target printer (the page fill before it needs WPF).</summary>
        static List<PrintRecord> Records(PrintBuilder builder)
        {
            return (List<PrintRecord>)typeof(PrintBuilder).GetMethod("ToRecords", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(builder, new object[] { false });
        }

        static SettleOfOrder SettledOrder()
        {
            var order = new SettleOfOrder
            {
                UserId = "u1", SerialNo = "S1", SerialNoDaily = "D1", TableName = "A1", ShopName = "Test Shop",
                OrderTime = DateTime.Now, SettleTime = DateTime.Now, AmountOfReceivable = 50, AmountOfPaid = 50,
                PaymentTypeA = "现金", PaymentMoneyA = 50
            };
            order.Products.Add(new Product { OnlineId = 7, Name = "Rice", UnitPriceOfOriginal = 20, PrinterId = 3, PrinterIp = "127.0.0.1", PrinterPort = "9100" }.ToSettleOfProduct(2));
            order.Products.Add(new Product { OnlineId = 8, Name = "Tea", UnitPriceOfOriginal = 10, PrinterId = 4, PrinterIp = "127.0.0.2", PrinterPort = "9100" }.ToSettleOfProduct(1));
            return order;
        }

        [Fact]
        public void GuestSlip_FromSettledOrder_WithTheBillTemplateAsSaved()
        {
            var order = SettledOrder();
            // A line flagged member-priced whose product has no member price prints at its own price.
            order.Products[1].IsMemberPrice = true;
            var data = order.ToPrinterTemplateDataFromOrderList(new Shop { Phone = "123" });
            Assert.Equal("Test Shop", data.ShopName);
            Assert.Equal(new[] { "Rice", "Tea" }, data.GoodsList.Select(q => q.Name).ToArray());
            Assert.Equal(40, data.GoodsList[0].TotalPrice, 6);
            Assert.Equal(50, data.PaidIn, 6);
            Assert.Equal(50, data.OriginalPrice, 6);
            Assert.False(string.IsNullOrEmpty(data.PaymentMethod));
            Assert.NotNull(data.Tips);

            // The template as the program saves it (PageInfoEx.SaveBillTemplate: Code PrintFk3, the page JSON).
            using (var db = new Database())
                db.Add(new PrintTemplate { UserId = "u1", Code = "PrintFk3", Name = "结账单", Template = Template("结账单").ToString(), IsEnabled = true });
            string saved;
            using (var db = new Database())
                saved = db.Set<PrintTemplate>().Where(q => "PrintFk3".Equals(q.Code, StringComparison.Ordinal) && q.UserId == "u1").ToList()[0].Template;
            // The blocks the Extension/ PrinterTemplateDataEx fill addresses: shop 0, goods 4 (rows 3 and 4), count 6, other 8.
            var blocks = JObject.Parse(saved)["Blocks"];
            Assert.Contains("{ShopName}", blocks[0].ToString());
            Assert.Contains("{GoodsName}", blocks[4]["Blocks"][3].ToString());
            Assert.Contains("{Coupon}", blocks[4]["Blocks"][4].ToString());
            Assert.Contains("{PaymentMethod}", blocks[6]["Blocks"][2].ToString());
            Assert.Contains("{PaidIn}", blocks[6]["Blocks"][3].ToString());
            Assert.Contains("{Note}", blocks[8]["Blocks"][4].ToString());
        }

        [Fact]
        public void ReceiptTemplateSave_PutsEachPlaceholderWhereTheShippedLayoutHasIt()
        {
            // PageInfo carries WPF types, so each Save* is read from its compiled code: every
            // jobj[..]..["InLines"][k]["Text"] = "..." it does is replayed on the layout the fill reads.
            var type = Mono.Cecil.ModuleDefinition.ReadModule(typeof(RegexHelper).Assembly.Location).GetType("Selvania.Common.PageInfoEx");
            var saves = new Dictionary<string, string> { { "SavePreKnotTemplate", "结账单" }, { "SaveBillTemplate", "结账单" }, { "SavTemplateOfSingleStation", "宾客单" },
                { "SaveTemplateOfAlwaysSingle", "小票总单" }, { "SaveTemplateOfTakeOutFk", "外卖单" }, { "SaveTemplateOfDistributionFk", "配送单" },
                { "SaveTemplateOfDailyStatement", "收银报表" }, { "SaveTemplateOfTopUp", "充值小票" } };
            foreach (var save in saves)
            {
                var method = type.Methods.Single(m => m.Name == save.Key);
                var ints = new Dictionary<int, int>();
                var stack = new Stack<object>();
                var layout = Template(save.Value);
                var written = new HashSet<JToken>();
                foreach (var i in method.Body.Instructions)
                {
                    string op = i.OpCode.Code.ToString(), call = (i.Operand as Mono.Cecil.MethodReference)?.Name;
                    int? local = op.StartsWith("Ldloc") || op.StartsWith("Stloc") ? (i.Operand as Mono.Cecil.Cil.VariableDefinition)?.Index ?? int.Parse(op.Substring(6)) : (int?)null;
                    if (op.StartsWith("Ldc_I4")) stack.Push(i.Operand == null ? (op == "Ldc_I4_M1" ? -1 : int.Parse(op.Substring(7))) : Convert.ToInt32(i.Operand));
                    else if (op.StartsWith("Stloc") && stack.Count == 1 && stack.Peek() is int) ints[local.Value] = (int)stack.Pop();
                    else if (op.StartsWith("Ldloc") && ints.ContainsKey(local.Value)) stack.Push(ints[local.Value]);
                    else if (op.StartsWith("Ldloc") && method.Body.Variables[local.Value].VariableType.Name == "JObject") stack.Push(layout);
                    else if (op == "Ldstr") stack.Push(i.Operand);
                    else if (op == "Sub" || op == "Add") { int b = (int)stack.Pop(), a = (int)stack.Pop(); stack.Push(op == "Sub" ? a - b : a + b); }
                    else if (op == "Box" || op == "Nop" || call == "op_Implicit") continue;
                    else if (call == "get_Item" && stack.Count == 2) { var key = stack.Pop(); stack.Push(((JToken)stack.Pop())[key]); }
                    else if (call == "set_Item" && stack.Count == 3)
                    {
                        var value = stack.Pop(); var key = stack.Pop();
                        var inline = (JToken)stack.Pop();
                        if (!"Text".Equals(key)) continue;
                        var text = (string)value;
                        Assert.True(inline != null && inline["IsHide"] == null, save.Key + " writes " + text + " to no shown inline");
                        // The layout has the same placeholder there, or a plain label that Save rewrites.
                        string shipped = (string)inline["Text"];
                        Assert.True(text.Contains(shipped.Contains("{") ? shipped : "{"), save.Key + " writes " + text + " where the layout has " + shipped);
                        written.Add(inline);
                    }
                    else stack.Clear();
                }
                // Every placeholder the fill reads is put back; anything left keeps the editor's sample text.
                Assert.Empty(layout.Descendants().OfType<JObject>().Where(q => ((string)q["Text"])?.Contains("{") == true && !written.Contains(q)).Select(q => save.Key + " " + q));
            }
        }

        [Fact]
        public void Label_FromProduct_AndKitchenTickets_GroupedByPrinter()
        {
            var label = new Product { Name = "Milk Tea", UnitPriceOfOriginal = 18, BarCode = "6900000000001" }.ToLabelTemplateData();
            Assert.Equal("Milk Tea", label.Title);
            Assert.Equal(18, label.UnitPrice, 6);
            Assert.Equal("6900000000001", label.Barcode);
            var keys = ((JObject)Template("标签A")["Blocks"]).Properties().Select(q => q.Name).ToList();
            Assert.Equal(new[] { "Title", "UnitPrice", "Barcode", "BarcodeImage", "Specs" }, keys);

            // The dish labels of an order, as the counter prints them: a taste is listed, none leaves an empty list.
            var order = SettledOrder();
            order.Products[0].Tastes.Add(new Taste { Name = "辣" });
            order.Products.Add(new Product { OnlineId = 9, Name = "Peanuts", PricingMethod = (int)EnumPricingMethod.称重 }.ToSettleOfProduct(2.6));
            var labels = order.ToLabelTemplateData(new Shop());
            Assert.Equal(new[] { "辣" }, labels[0].Key.Taste);
            Assert.Empty(labels[1].Key.Taste);
            // One label per unit of a counted line (Rice ×2), one for a weighed line.
            Assert.Equal(new[] { 2, 1, 1 }, labels.Select(q => q.Value));

            var tickets = SettledOrder().ToPrinterTemplateDataGroupByPrintId();
            Assert.Equal(new long[] { 3, 4 }, tickets.Select(q => q.PrinterId).OrderBy(q => q).ToArray());
            Assert.Equal("Rice", tickets.Single(q => q.PrinterId == 3).GoodsList.Single().Name);
            Assert.Equal("127.0.0.2", tickets.Single(q => q.PrinterId == 4).PrinterIp);
            var kitchen = Template("厨打单")["Blocks"];
            Assert.Contains("{GoodsName}", kitchen[2]["Blocks"][3].ToString());
        }

        [Fact]
        public void RechargeTicket_FromMember()
        {
            var data = new Member { ShopName = "Test Shop", Name = "Li", CardNo = "C1", AmountOfRecharge = 100, BalanceBefore = 20, BalanceAfter = 120 }.ToMemberTemplateData();
            Assert.Equal("Li", data.Name);
            Assert.Equal(100, data.Amount, 6);
            Assert.Equal(120, data.AmountOfAfter, 6);
            Global.Setting.PrinterConfigs = new List<PrinterConfig>();
            Assert.Equal("充值小票", Records(new PrintBuilder { MemberTemplateData = data, PrinterTemplateType = PrinterTemplateType.PrintofMemberRecharge }).Single().Name);
            var blocks = Template("充值小票")["Blocks"];
            Assert.Contains("{AmountOfAfter}", blocks[2].ToString());
            Assert.Contains("{PaymentMethod}", blocks[2]["Blocks"][6].ToString());
        }

        /// <summary>
        /// Kitchen printers after 打印机关联 and a sync: the 厨打总单 goes to the kitchen printer that ticks it, each
        /// dish's ticket (by IP) to the printer its category is linked to, and the record is named as the ticket is
        /// titled. A printer edit the cloud refuses leaves the printer as it was.
        /// </summary>
        [Fact]
        public void KitchenTickets_AfterLinkAndSync_ReachEachCategorysPrinter_AndARefusedEditChangesNothing()
        {
            var server = TestServer.StartAndLogin();
            try
            {
                Func<bool> sync = () => new SyncMainController().Synchronize(true, true, null, a => a()).IsSucc;
                Assert.True(sync());
                // 新增 a second kitchen printer (PrinterSettingController.AddExecute, its detail dialog), then link 热菜 and 饮品.
                var bar = new PrinterConfig { Type = 2, Mode = (int)PrinterModule.Kitchen, IsEnabled = true };
                var detailType = typeof(PrintBuilder).Assembly.GetType("MelveLor.ViewModel.Operation.PrinterSettingDetailController");
                var detail = Activator.CreateInstance(detailType, bar);
                detailType.GetProperty("Name").SetValue(detail, "水吧打印机");
                detailType.GetProperty("PrinterIp").SetValue(detail, "127.0.0.2");
                ((ICommand)detailType.GetProperty("SaveCommand").GetValue(detail)).Execute(null);
                foreach (var link in new[] { Tuple.Create(1L, 1L), Tuple.Create(bar.OnlineId, 2L) })
                    Assert.True(PrintService.RapidSetProcut(Global.Setting.Token, new RapidSetProcutModel { sv_printer_id = link.Item1, user_id = "10001",
                        ProcutCategoryList = new List<RapidSetProcutCategoryModel> { new RapidSetProcutCategoryModel { ProcutCategoryId = link.Item2, sv_printer_id = link.Item1, user_id = "10001" } } }).IsSucc);
                Assert.True(sync());

                var order = new SettleOfOrder { SerialNo = "S1", TableName = "A01", OrderTime = DateTime.Now };
                order.Products.Add(Global.Setting.Products.Single(q => q.Name == "宫保鸡丁").ToSettleOfProduct(2));
                order.Products.Add(Global.Setting.Products.Single(q => q.Name == "鲜榨橙汁").ToSettleOfProduct(1));
                var total = order.ToPrinterTemplateDataOfKitchen();
                total.Title = "厨打总单";
                var record = Records(new PrintBuilder { PrinterTemplateData = total, PrinterTemplateType = PrinterTemplateType.WholeOrder }).Single();
                Assert.Equal(new object[] { 1, (int)PrinterModule.Kitchen, "厨打总单" }, new object[] { record.PrintId, record.PrintMode, record.Name });
                var dishes = order.ToPrinterTemplateDataGroupByPrintId();
                Assert.Equal(new[] { "1 127.0.0.1:9100", bar.OnlineId + " 127.0.0.2:9100" }, dishes.Select(q => q.PrinterId + " " + q.PrinterIp + ":" + q.PrinterPort));
                dishes[0].Title = "叫起单";
                Assert.Equal("叫起单", Records(new PrintBuilder { PrinterTemplateData = dishes[0], PrinterTemplateType = PrinterTemplateType.CallUpMenu, ByIp = true }).Single().Name);

                // Another till deletes 水吧打印机: this till's edit is refused (shown by PromptHelper, WPF) and changes nothing.
                Assert.True(PrintService.DeletePrinterModel(Global.Setting.Token, bar.OnlineId).IsSucc);
                detail = Activator.CreateInstance(detailType, bar);
                detailType.GetProperty("Name").SetValue(detail, "水吧打印机-改");
                try { ((ICommand)detailType.GetProperty("SaveCommand").GetValue(detail)).Execute(null); }
                catch (Exception e) when (e.ToString().Contains("PresentationFramework")) { }
                Assert.Equal("水吧打印机", bar.Name);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void TakeOutLabel_PrintsThroughPrintBuilder_ToTheSyncedLabelPrinter_AndAFailedPrintIsRecorded()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var received = Task.Run(() =>
            {
                var all = new List<byte>();
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var buffer = new byte[1024];
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0) all.AddRange(buffer.Take(n));
                }
                return all.ToArray();
            });
            Global.Kernel.Rebind<INetPrinter>().To<NetPrinter>();
            // A network label printer as the sync stores it: template code "21".
            Global.Setting.PrinterConfigs = new JArray(new JObject
            {
                { "sv_printer_id", 5 }, { "sv_enabled", true }, { "sv_print_type", 2 }, { "sv_print_model", 0 }, { "sv_printer_name", "标签机" },
                { "sv_printer_ip", "127.0.0.1" }, { "sv_printer_port", port.ToString() }, { "sv_binding_template", "21,21*1" }
            }).ParseJson<PrinterConfig>();
            // The take-out label page (the fill reads WPF resources, which Mono lacks), with the type AppSocket passes for it.
            var label = Newtonsoft.Json.JsonConvert.DeserializeObject<PageInfoOfLabel>(Template("外卖标签").ToString());
            label.Blocks["Title"].Text = "Rice";
            label.Blocks["Taste"].IsHide = true;
            new PrintBuilder { PageInfoOfLabel = label, PrinterTemplateType = PrinterTemplateType.TakeOutSingleForLabel }.Print();
            Assert.True(received.Wait(5000));
            listener.Stop();
            var text = Encoding.GetEncoding(936).GetString(received.Result);
            Assert.Contains("Rice", text);
            Assert.DoesNotContain("{Taste}", text);
            var printer = (NetPrinter)Global.Ioc<INetPrinter>();
            // Nothing listens on the port now: the connection is refused and the record says so.
            var failed = new PrintRecord { UserId = "u1", Code = "AddFood", PrinterIp = "127.0.0.1", PrinterPort = port.ToString(), Copies = 1, IsEnabled = true, CreatedDate = DateTime.Now };
            using (var db = new Database()) db.Add(failed);
            Assert.False(printer.Print(failed, Encoding.ASCII.GetBytes("X")));
            using (var db = new Database())
            {
                var row = db.Set<PrintRecord>().Where(q => q.OfflineId == failed.OfflineId).ToList().Single();
                Assert.Equal(1, row.Error);
                Assert.Equal(0, row.Success);
            }
        }

        [Fact]
        public void EditedLabelTemplate_IsSaved_AndReadBack()
        {
            var page = Newtonsoft.Json.JsonConvert.DeserializeObject<PageInfoOfLabel>(Template("店内标签").ToString());
            page.Blocks.Add("Custom1", new BlockInfoOfLabel { Text = "Thank you" });
            // The editor's sample hid the phone (the shop has none); the saved template must not keep it hidden.
            page.Blocks["Phone"].IsHide = true;
            var result = page.SaveTemplate(PrinterTemplateType.LabelFk1);
            Assert.True(result.IsSucc, result.Msg);
            using (var db = new Database())
            {
                var row = db.Set<PrintTemplate>().Where(q => q.Code == "LabelFk1" && q.UserId == "u1").ToList().Single();
                var saved = JObject.Parse(row.Template)["Blocks"];
                Assert.Equal("Thank you", (string)saved["Custom1"]["Text"]);
                Assert.Equal("单号：{OrderNo}", (string)saved["OrderNo"]["Text"]);
                Assert.Null(saved["Phone"]["IsHide"]);
            }
        }
    }
}
