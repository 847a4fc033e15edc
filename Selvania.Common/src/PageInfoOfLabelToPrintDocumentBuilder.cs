/*
 * Prints a label page as plain text. It collects the texts of the visible, non-empty blocks and
 * draws them one per line on a single page of the chosen printer. Print returns false when there
 * is no page or the printer is invalid, and also when any exception is thrown, which it logs
 * first.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using Selvania.Model;

namespace Selvania.Common
{
    /// <summary>
    /// 把标签页(PageInfoOfLabel)按块逐行打印到系统打印机
    /// </summary>
    public sealed class PageInfoOfLabelToPrintDocumentBuilder
    {
        private readonly PageInfoOfLabel pageInfo;

        public PageInfoOfLabelToPrintDocumentBuilder(PageInfoOfLabel pageInfo)
        {
            this.pageInfo = pageInfo;
        }

        /// <summary>
        /// 打印到名为printerName的打印机(为空时用默认打印机)，成功返回true
        /// </summary>
        public bool Print(string printerName, int copies)
        {
            if (this.pageInfo == null) return false;
            try
            {
                // Lines follow the enumeration order of Blocks.Values. Null, hidden or empty
                // blocks are dropped here, so they leave no blank line on the label.
                var lines = this.pageInfo.Blocks.Values
                    .Where(q => q != null && !q.IsHide && !string.IsNullOrEmpty(q.Text))
                    .Select(q => q.Text).ToList();
                using (var document = new PrintDocument())
                using (var font = new Font("宋体", 9))
                {
                    if (!string.IsNullOrEmpty(printerName))
                        document.PrinterSettings.PrinterName = printerName;
                    if (!document.PrinterSettings.IsValid) return false;
                    // A copies value of zero or less still prints once: both 0 and -2 become 1.
                    document.PrinterSettings.Copies = (short)Math.Max(copies, 1);
                    // StandardPrintController prints without the progress dialog that
                    // PrintDocument shows by default.
                    document.PrintController = new StandardPrintController();
                    document.PrintPage += (s, e) =>
                    {
                        float y = 0;
                        foreach (var line in lines)
                        {
                            e.Graphics.DrawString(line, font, Brushes.Black, 2, y);
                            y += font.GetHeight(e.Graphics) + 1;
                        }
                        // Every line goes on this one page, and lines that run past its bottom are
                        // not carried to a second page.
                        e.HasMorePages = false;
                    };
                    document.Print();
                }
                return true;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                return false;
            }
        }
    }
}
