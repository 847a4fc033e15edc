/*
 * Turns print data into printable pages and sends them either to every configured printer that has
 * the template selected, or to one network printer given by IP. The parameterless Print builds a
 * page or label from whichever data property is set, or uses a ready page. It then makes one
 * PrintRecord per target through ToRecords, stores it when CanRecord is set, and prints it.
 * Print(PrintRecord) rebuilds the page from a stored record for reprinting. The private Print
 * sends network jobs through NetPrinter on a new thread and other jobs through the WPF print
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Documents;
using Newtonsoft.Json;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Model.Map;

namespace MelveLor.Utils
{
    /// <summary>
    /// 打印任务：由打印数据和模板类型生成打印页，打印到配置的打印机或按IP打印到网络打印机，
    /// CanRecord时保留打印记录
    /// </summary>
    public sealed class PrintBuilder : IPrintBuilder
    {
        /// <summary>
        /// 网络打印机(PrinterConfig.Type)
        /// </summary>
        private const int NetPrinterType = 2;

        public PrinterTemplateData PrinterTemplateData { get; set; }
        public PrinterTemplateType PrinterTemplateType { get; set; }
        public LabelTemplateData LabelTemplateData { get; set; }
        public MemberTemplateData MemberTemplateData { get; set; }
        public ChangeTableTemplateData ChangeTableTemplateData { get; set; }
        public PageInfo PageInfo { get; set; }
        public PageInfoOfLabel PageInfoOfLabel { get; set; }
        /// <summary>
        /// Multiplied by each configured template's own copy count; values below 1 count as 1.
        /// </summary>
        public int Copies { get; set; } = 1;
        /// <summary>
        /// When set, the printer comes from the template data instead of the printer configuration,
        /// and the record's mode is Kitchen.
        /// </summary>
        public bool ByIp { get; set; }
        public bool CanRecord { get; set; } = true;

        public void Print()
        {
            try
            {
                // 生成打印页：已有的页直接打印，否则由数据按模板生成
                PageInfo page = PageInfo;
                PageInfoOfLabel label = PageInfoOfLabel;
                // Only the first non-null data is used, in this order: label, member, change
                // table, printer data. So if LabelTemplateData and PrinterTemplateData are both
                // set, a label is printed.
                if (page == null && label == null)
                {
                    if (LabelTemplateData != null) label = LabelTemplateData.ToTemplate(PrinterTemplateType);
                    else if (MemberTemplateData != null) page = MemberTemplateData.ToTopUpTemplete();
                    else if (ChangeTableTemplateData != null) page = ChangeTableTemplateData.ToChangeChannelsTemplete();
                    else if (PrinterTemplateData != null) page = PrinterTemplateData.ToTemplate(PrinterTemplateType);
                }
                // Nothing to print: the method returns without a message.
                if (page == null && label == null) return;

                foreach (var record in ToRecords(label != null))
                {
                    // Stores the finished page rather than the source data, which is why
                    // Print(PrintRecord) deserializes POS records straight into a page.
                    record.PrintData = label != null ? JsonConvert.SerializeObject(label) : JsonConvert.SerializeObject(page);
                    if (CanRecord)
                    {
                        using (var db = new Database())
                        {
                            // Both print paths write a result back only when OfflineId is above 0.
                            // When CanRecord is false, the record is never added.
                            db.Add(record);
                        }
                    }
                    Print(record, page, label);
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                // An exception ends the loop, so printers after the failing one are skipped.
                PromptHelper.Show("打印失败：" + ex.Message, 1000);
            }
        }

        public void Print(PrintRecord record)
        {
            try
            {
                PrinterTemplateType type;
                // The parse result is ignored; an unknown Code leaves type at its default value.
                Enum.TryParse(record.Code, out type);
                PageInfo page = null;
                PageInfoOfLabel label = null;
                // Records made by this class carry a finished page; records of any other DataType
                // hold template data and are rebuilt from it according to their Code.
                if (record.DataType == (int)ClientType.POS)
                {
                    if (record.PrintMode == (int)PrinterModule.Label)
                        label = JsonConvert.DeserializeObject<PageInfoOfLabel>(record.PrintData);
                    else
                        page = JsonConvert.DeserializeObject<PageInfo>(record.PrintData);
                }
                else
                {
                    switch (type)
                    {
                        case PrinterTemplateType.ConnectMemberPrinter:
                            page = JsonConvert.DeserializeObject<ConnectTemplateData>(record.PrintData).ToConnectTemplete(false, !Global.Setting.IsCatering);
                            break;
                        case PrinterTemplateType.MemberPrinter:
                            page = JsonConvert.DeserializeObject<MemberTemplateData>(record.PrintData).ToTopUpTemplete();
                            break;
                        case PrinterTemplateType.ChangeTablePrinter:
                            page = JsonConvert.DeserializeObject<ChangeTableTemplateData>(record.PrintData).ToChangeChannelsTemplete();
                            break;
                        default:
                            if (record.PrintMode == (int)PrinterModule.Label)
                                label = JsonConvert.DeserializeObject<LabelTemplateData>(record.PrintData).ToTemplate(type);
                            else
                                page = JsonConvert.DeserializeObject<PrinterTemplateData>(record.PrintData).ToTemplate(type);
                            break;
                    }
                }
                Print(record, page, label);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                PromptHelper.Show("打印失败：" + ex.Message, 1000);
            }
        }

        public bool Test(string printerIp, int port, string text)
        {
            // Sends one text line as ESC/POS straight to the printer, creating no record. It
            // returns false when INetPrinter does not resolve to NetPrinter.
            return Global.Ioc<INetPrinter>() is NetPrinter printer
                && printer.Send(printerIp, port, ToEscPos(new List<string> { text }));
        }

        /// <summary>
        /// 每台目标打印机一条记录：按IP时用数据里的打印机，否则用勾选了该模板的打印机(标签任务只用标签打印机，其余用前台和后厨打印机)
        /// </summary>
        private List<PrintRecord> ToRecords(bool isLabel)
        {
            // For configured printers this mode is overwritten by the printer's own Mode below.
            var mode = isLabel ? PrinterModule.Label : ByIp ? PrinterModule.Kitchen : PrinterModule.Counter;
            // Fills the fields that every record shares. Name falls back from the printer data's
            // title, to the change-table title, to the template type's name.
            Func<PrintRecord> create = () => new PrintRecord
            {
                Code = PrinterTemplateType.ToString(),
                Name = PrinterTemplateData?.Title ?? ChangeTableTemplateData?.Title ?? PrinterTemplateType.GetName(),
                DataType = (int)ClientType.POS,
                PrintMode = (int)mode,
                Copies = Math.Max(Copies, 1),
                UserId = Global.Setting.User?.UserId,
                CreatedDate = DateTime.Now,
                IsEnabled = true,
            };
            var records = new List<PrintRecord>();
            if (ByIp)
            {
                var record = create();
                record.PrinterType = NetPrinterType;
                // PrintId is 0 when neither kind of data carries a printer id.
                record.PrintId = (int)(PrinterTemplateData?.PrinterId ?? LabelTemplateData?.PrinterId ?? 0);
                record.PrinterIp = PrinterTemplateData?.PrinterIp ?? LabelTemplateData?.PrinterIp;
                record.PrinterPort = PrinterTemplateData?.PrinterPort ?? LabelTemplateData?.PrinterPort;
                records.Add(record);
                return records;
            }
            // Templates are matched on the enum's numeric value as text, while the record's Code
            // stores the enum's name.
            var code = ((int)PrinterTemplateType).ToString();
            // Label jobs go only to enabled label printers; all other jobs go only to enabled
            // printers that are not label printers.
            foreach (var printer in Global.Setting.PrinterConfigs.Where(q => q.IsEnabled && (q.Mode == (int)PrinterModule.Label) == isLabel))
            {
                var template = printer.Templates?.FirstOrDefault(q => q.IsSelected && q.Code == code);
                if (template == null) continue;
                var record = create();
                record.PrinterType = printer.Type;
                record.PrintMode = printer.Mode;
                record.PrintId = (int)printer.OnlineId;
                record.PrinterIp = printer.PrinterIp;
                record.PrinterPort = printer.Port.ToString();
                // Example: the template asks for 2 copies and Copies is 3, so the record asks for
                // 6.
                record.Copies = Math.Max(template.Copies, 1) * Math.Max(Copies, 1);
                records.Add(record);
            }
            // 没有配置打印机时打印到系统默认打印机
            if (records.Count == 0) records.Add(create());
            // The fallback record has no PrinterIp, so a page goes to the print dialog's default
            // queue.
            return records;
        }

        /// <summary>
        /// 网络打印机在后台线程发送，系统打印机在当前线程打印
        /// </summary>
        private void Print(PrintRecord record, PageInfo page, PageInfoOfLabel label)
        {
            // The network path returns at once; NetPrinter updates Success, Error and the database
            // row itself on its thread.
            if (record.PrinterType == NetPrinterType)
            {
                var data = ToEscPos(label != null ? ToLines(label) : ToLines(page));
                var printer = (NetPrinter)Global.Ioc<INetPrinter>();
                ThreadHelper.CreateThread(() => printer.Print(record, data));
                return;
            }
            bool succeed;
            // Prints only the copies not yet done, at least one. Example: Copies 4 and Success 1
            // print 3.
            if (label != null)
                succeed = new PageInfoOfLabelToPrintDocumentBuilder(label).Print(record.PrinterIp, Math.Max(record.Copies - record.Success, 1));
            else
                succeed = PrintToSystem(page, record.PrinterIp, Math.Max(record.Copies - record.Success, 1));
            // System printing counts as all or nothing. Example: Copies 4, Success 1, failure
            // gives Error 3. A fully printed record that is reprinted prints 1 copy, and a failure
            // then gives Error 1.
            if (succeed) { record.Success = record.Copies; record.Error = 0; }
            else record.Error = Math.Max(record.Copies - record.Success, 1);
            if (record.OfflineId > 0)
            {
                using (var db = new Database())
                {
                    db.Update(record);
                }
            }
        }

        /// <summary>
        /// 用WPF把小票页打印到名为printerName的系统打印机(为空时用默认打印机)
        /// </summary>
        private static bool PrintToSystem(PageInfo page, string printerName, int copies)
        {
            try
            {
                var dialog = new System.Windows.Controls.PrintDialog();
                // For system printers, PrinterIp holds the print queue name.
                if (!string.IsNullOrEmpty(printerName))
                    dialog.PrintQueue = new System.Printing.LocalPrintServer().GetPrintQueue(printerName);
                for (int i = 0; i < copies; i++)
                {
                    // A new document is built for each copy, and each copy goes out as its own
                    // print job.
                    var document = page.ToFlowDocument();
                    dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, "小票");
                }
                return true;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 小票页的文字行：段落一行，表格每行的单元格以空格相连，分隔线为虚线
        /// </summary>
        private static List<string> ToLines(PageInfo page)
        {
            var lines = new List<string>();
            // Hidden blocks are skipped at every level of nesting.
            foreach (var block in page.Blocks.Where(q => !q.IsHide)) AddLines(block, lines);
            return lines;
        }

        private static void AddLines(BlockInfo block, List<string> lines)
        {
            switch (block.Type)
            {
                case BlockType.Line:
                    // A separator is a fixed run of 32 dashes.
                    lines.Add(new string('-', 32));
                    break;
                case BlockType.Paragraph:
                    lines.Add(string.Concat((block.InLines ?? new List<InlineInfo>()).Where(q => !q.IsHide).Select(q => q.Text)));
                    break;
                case BlockType.TableRow:
                    // Lines inside a cell are joined with one space and cells with two. Example:
                    // cells "Cola" and "2" give "Cola  2".
                    var cells = (block.Blocks ?? new List<BlockInfo>()).Where(q => !q.IsHide).Select(cell =>
                    {
                        var inner = new List<string>();
                        foreach (var b in (cell.Blocks ?? new List<BlockInfo>()).Where(q => !q.IsHide)) AddLines(b, inner);
                        return string.Join(" ", inner);
                    });
                    lines.Add(string.Join("  ", cells));
                    break;
                default:
                    // Any other block type is a container, and its children are flattened into the
                    // same list.
                    foreach (var b in (block.Blocks ?? new List<BlockInfo>()).Where(q => !q.IsHide)) AddLines(b, lines);
                    break;
            }
        }

        private static List<string> ToLines(PageInfoOfLabel label)
        {
            // Keeps the order of the dictionary's Values and drops null, hidden or empty blocks.
            return label.Blocks.Values.Where(q => q != null && !q.IsHide && !string.IsNullOrEmpty(q.Text)).Select(q => q.Text).ToList();
        }

        /// <summary>
        /// ESC/POS：初始化、GBK文字、走纸并切纸
        /// </summary>
        private static byte[] ToEscPos(List<string> lines)
        {
            var bytes = new List<byte> { 0x1B, 0x40 };
            // The three trailing newlines feed the paper past the last line before the cut
            // command.
            bytes.AddRange(Encoding.GetEncoding(936).GetBytes(string.Join("\n", lines) + "\n\n\n"));
            bytes.AddRange(new byte[] { 0x1D, 0x56, 0x42, 0x00 });
            return bytes.ToArray();
        }
    }
}
