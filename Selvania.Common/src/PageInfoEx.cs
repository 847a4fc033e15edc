/*
 * Turns a PageInfo layout tree into a WPF FlowDocument for printing or preview, and saves edited
 * layouts as per-user print templates that hold placeholder tokens. ToFlowDocument first sets the
 * shared static margin and the document font, then passes each visible top-level block to
 * BuildBlock, which picks a paragraph, table or divider builder; table cells call BuildBlock
 * again, so tables can nest. The SetFontInfo overloads copy only the font settings that have a
 * value, so a null setting inherits from the enclosing element. SaveTemplate routes a template
 * type to one of eight savers. Each saver serializes the layout to JSON, writes tokens such as
 * {OrderNo} at fixed index paths, then inserts or updates one PrintTemplate row found by a fixed
 * code and the current user. ResetFontInfo walks the same tree and clears the style settings.
 */
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selvania.Common.Extension;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Selvania.Common
{
    /// <summary>
    /// Builds WPF print documents from stored layouts and saves per-user receipt templates with
    /// placeholder fields in fixed positions.
    /// </summary>
    public static class PageInfoEx
    {
        /// <summary>
        /// Shared outer margin for every paragraph, table and divider line. ToFlowDocument sets it
        /// before building any block, so every builder must run after that assignment. It is
        /// static, so two documents built at the same time on different threads would share one
        /// value.
        /// </summary>
        private static Thickness margin;

        /// <summary>
        /// 将打印信息转化为可打印的文档信息
        /// </summary>
        /// <param name="pageInfo"></param>
        /// <returns></returns>
        public static FlowDocument ToFlowDocument(this PageInfo pageInfo)
        {
            // The white background is set explicitly so the printed or previewed page does not
            // take its colour from the surrounding UI theme.
            FlowDocument doc = new FlowDocument
            {
                DataContext = pageInfo, //绑定打印的数据
                Background = new SolidColorBrush(Colors.White),
                PagePadding = pageInfo.PagePadding.ToThickness(UnitConverter.cm_x / UnitConverter.pt_x) //把打印纸张的边距由Cm转换为数字
            };
            // A width of zero or below leaves the FlowDocument default width, so the layout then
            // follows the page or viewer size instead of the paper roll.
            if (pageInfo.PageWidth > 0) 
                doc.PageWidth = pageInfo.PageWidth * UnitConverter.cm_x; //纸张宽度由Cm转成数字

            // This must be assigned before the block loop below, because BuildParagraph,
            // BuildTable and BuildLine read it. It is converted without a scale factor, unlike
            // PagePadding above.
            margin = pageInfo.Padding.ToThickness(); //把打印的边距由Cm转换为数字
            //设置文档字体样式
            SetFontInfo(doc, pageInfo);
            // This runs after SetFontInfo on purpose. SetFontInfo only assigns a family that is
            // installed, so an unknown or missing family would otherwise leave the FlowDocument
            // default font. This line replaces it with the main window's font.
            if (!FontHelper.IsInstalled(pageInfo.FontFamily))
                doc.FontFamily = System.Windows.Application.Current.MainWindow.FontFamily; //字体
            // A null Blocks list still yields a document that carries the page width, padding and
            // font settings, so the caller gets an empty page and no exception.
            if (pageInfo.Blocks != null)
            {
                // Only the top level is visited here. Rows, cells and blocks inside cells are
                // reached through BuildTable, BuildTableRow and BuildTableCell, and each of those
                // levels checks IsHide on its own.
                foreach (var block in pageInfo.Blocks)
                {
                    // A hidden block is dropped together with all of its children, because
                    // BuildBlock is never called for it. It stays in pageInfo.Blocks with its
                    // index unchanged, so the index paths in the Save methods still reach the same
                    // sections.
                    if (block.IsHide) continue;
                    // Blocks are added in list order. That order is the vertical order on the
                    // receipt, and the Save methods address blocks by the same positions.
                    doc.Blocks.Add(BuildBlock(block));
                }
            }

            // The document's DataContext is pageInfo. Any element without its own DataContext
            // inherits it, and only named blocks replace it with their own BlockInfo.
            return doc;
        }

        /// <summary>
        /// 设置字体样式
        /// </summary>
        /// <param name="text"></param>
        /// <param name="font"></param>
        private static void SetFontInfo(TextElement text, FontInfo font)
        {
            // An uninstalled family is ignored rather than passed to FontFamily, so the element
            // keeps the inherited font.
            if (FontHelper.IsInstalled(font.FontFamily))
                text.FontFamily = new FontFamily(font.FontFamily); //字体
            // The size is stored in points and scaled to device units. For example, 10 × pt_y
            // gives the WPF FontSize.
            if (font.FontSize.HasValue)
                text.FontSize = font.FontSize.Value * UnitConverter.pt_y; //字号大小
            // The weight is two-state only: true gives 600 (semi-bold) and false gives 300
            // (light). Neither gives the regular weight of 400.
            if (font.IsBold.HasValue) //字体粗细
                text.FontWeight = font.IsBold.Value ? FontWeight.FromOpenTypeWeight(600) : FontWeight.FromOpenTypeWeight(300);
            // Italic is two-state as well. False writes Normal explicitly, which overrides an
            // italic parent, while null leaves the inherited style in place.
            if (font.IsItalic.HasValue) //字体倾斜
                text.FontStyle = font.IsItalic.Value ? FontStyles.Italic : FontStyles.Normal;
        }

        /// <summary>
        /// 设置文档的字体样式
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="font"></param>
        private static void SetFontInfo(FlowDocument doc, FontInfo font)
        {
            // FlowDocument is not a TextElement, so this overload repeats the family, size, weight
            // and style logic instead of calling the TextElement overload. It also sets LineHeight
            // and TextAlignment, which the document exposes directly.
            if (FontHelper.IsInstalled(font.FontFamily))
                doc.FontFamily = new FontFamily(font.FontFamily);
            // The document size becomes the inherited default for every block, cell and run whose
            // FontSize is null. For example, 12 here and null on a paragraph gives that paragraph
            // 12 × pt_y as well.
            if (font.FontSize.HasValue)
                doc.FontSize = font.FontSize.Value * UnitConverter.pt_y;
            // LineHeight uses the same pt_y factor as FontSize, so both settings are stored in
            // points and scaled the same way.
            if (font.LineHeight.HasValue)
                doc.LineHeight = font.LineHeight.Value * UnitConverter.pt_y;
            // Weight uses the same two-state mapping as the TextElement overload: true gives 600
            // and false gives 300.
            if (font.IsBold.HasValue)
                doc.FontWeight = font.IsBold.Value ? FontWeight.FromOpenTypeWeight(600) : FontWeight.FromOpenTypeWeight(300);
            if (font.IsItalic.HasValue)
                doc.FontStyle = font.IsItalic.Value ? FontStyles.Italic : FontStyles.Normal;
            // Paragraphs, tables and cells whose own TextAlignment is null inherit this
            // document-level alignment.
            if (font.TextAlignment.HasValue)
                doc.TextAlignment = font.TextAlignment.Value;
        }

        /// <summary>
        /// 设置表格行或表格单元格的字体
        /// </summary>
        /// <param name="block"></param>
        /// <param name="font"></param>
        private static void SetFontInfo(Block block, FontInfo font)
        {
            // The base overload sets family, size, weight and style. This method then adds the two
            // properties that only Block has.
            SetFontInfo((TextElement)block, font);
            // Without a value the block keeps the LineHeight it inherits from the document or from
            // the cell it sits in.
            if (font.LineHeight.HasValue)
                block.LineHeight = font.LineHeight.Value * UnitConverter.pt_y;
            // On a Table this alignment passes down to every cell that leaves its own
            // TextAlignment null.
            if (font.TextAlignment.HasValue)
                block.TextAlignment = font.TextAlignment.Value;
        }

        /// <summary>
        /// TableCell is not a Block, so it needs its own overload to get LineHeight and
        /// TextAlignment. The cast again avoids self-recursion.
        /// </summary>
        private static void SetFontInfo(TableCell cell, FontInfo font)
        {
            SetFontInfo((TextElement)cell, font);
            if (font.LineHeight.HasValue)
                cell.LineHeight = font.LineHeight.Value * UnitConverter.pt_y;
            // A cell's alignment overrides the table alignment for that cell's contents only.
            // Neighbouring cells keep the table value.
            if (font.TextAlignment.HasValue)
                cell.TextAlignment = font.TextAlignment.Value;
        }

        /// <summary>
        /// 实例化打印信息块
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        private static Block BuildBlock(BlockInfo block)
        {
            //根据打印信息实例化表格信息
            if (block.Type == BlockType.Table) return BuildTable(block);
            // A Line block becomes a BlockUIContainer that holds shapes and a TextBlock. BuildLine
            // reads none of the block's font settings.
            if (block.Type == BlockType.Line) return BuildLine(block);
            // Any type that is neither Table nor Line falls through to here, so an unset or
            // unrecognised BlockType renders as a paragraph.
            return BuildParagraph(block);
        } 

        /// <summary>
        /// 根据打印段落信息块实例段落打印信息块
        /// </summary>
        /// <param name="blockInfo"></param>
        /// <returns></returns>
        private static Paragraph BuildParagraph(BlockInfo blockInfo)
        {
            // Margin comes from the static field that ToFlowDocument set, so every paragraph on
            // the page gets the same outer spacing. Only Padding differs from block to block.
            Paragraph paragraph = new Paragraph
            {
                Margin = margin, //外边距
                Padding = blockInfo.Padding.ToThickness() //内边距
            };
            // DataContext is set only for named blocks. Unnamed ones inherit the context of their
            // parent, and at the top level that is the PageInfo.
            if (!string.IsNullOrEmpty(blockInfo.Name))
                paragraph.DataContext = blockInfo; //绑定的打印数据信息
            // Paragraph is a Block, so this call binds to the Block overload, which adds
            // LineHeight and TextAlignment to the four base settings.
            SetFontInfo(paragraph, blockInfo); //设置Zi体样式
            //实例段落信息
            if (blockInfo.InLines != null)
            {
                // Runs are added in list order and WPF puts no separator between adjacent runs.
                // Any space between a label and its value must therefore be part of the Text
                // itself.
                foreach (var inline in blockInfo.InLines)
                {
                    // The parent is assigned before the hide and empty checks, so skipped inlines
                    // also get their back-reference.
                    inline.Parent = blockInfo;
                    // Inlines that are hidden, null or empty are dropped, so they produce no run
                    // and no spacing.
                    if (inline.IsHide || string.IsNullOrEmpty(inline.Text)) continue;
                    // Each run inherits the paragraph's font for every setting its InlineInfo
                    // leaves null.
                    paragraph.Inlines.Add(BuildRun(inline));
                }
            }
            // The paragraph is returned even when every inline was skipped. It is then still added
            // by the caller with its margin and padding.
            return paragraph;
        }

        /// <summary>
        /// 实例段落内容
        /// </summary>
        /// <param name="inline"></param>
        /// <returns></returns>
        private static Run BuildRun(InlineInfo inline)
        {
            Run run = new Run
            {
                Text = inline.Text
            };
            // Run is an Inline, not a Block, so this binds to the TextElement overload. LineHeight
            // and TextAlignment on an InlineInfo are not applied.
            SetFontInfo(run, inline);
            return run;
        }

        /// <summary>
        /// 根据表格打印信息块实例化表格打印信息块
        /// </summary>
        /// <param name="blockInfo"></param>
        /// <returns></returns>
        private static Table BuildTable(BlockInfo blockInfo)
        {
            // Tables use the same shared margin as paragraphs, so tables and paragraphs line up at
            // the page edges.
            Table table = new Table
            {
                Margin = margin,
                Padding = blockInfo.Padding.ToThickness()
            };
            // As with paragraphs, an unnamed table inherits the DataContext of its parent, which
            // is the page or the cell it sits in.
            if (!string.IsNullOrEmpty(blockInfo.Name))
                table.DataContext = blockInfo;
            // Table is a Block, so the Block overload runs. Rows and cells inherit these values
            // wherever their own settings are null.
            SetFontInfo(table, blockInfo);
            //创建表格列
            if (blockInfo.Columns != null)
            {
                // Columns are added in list order. Cells in each row fill them from left to right
                // in the order of the row's Blocks.
                foreach (var column in blockInfo.Columns)
                {
                    // Column values are star weights, not absolute widths. For example, {2,1,1}
                    // splits the width 50% / 25% / 25%. With no columns, WPF lays out the cells by
                    // its own defaults.
                    table.Columns.Add(new TableColumn { Width = new GridLength(column, GridUnitType.Star) });
                }
            }
            // All rows go into this single group, so a row's index in Blocks is its visual row.
            TableRowGroup tableRowGroup = new TableRowGroup();
            // The group is attached before it has any rows. This causes no problem, because the
            // rows are added to the group object itself below.
            table.RowGroups.Add(tableRowGroup);
            //生成表格行
            if (blockInfo.Blocks != null)
            {
                // The direct children of a table block are rows, and each row's own Blocks list
                // holds its cells.
                foreach (var block in blockInfo.Blocks)
                {
                    // A hidden row is left out, and the rows below it move up by one.
                    if (block.IsHide) continue;
                    tableRowGroup.Rows.Add(BuildTableRow(block));
                }
            }
            // A table with no visible rows is still returned with its columns, margin and padding.
            return table;
        }

        /// <summary>
        /// 生成表格行
        /// </summary>
        /// <param name="blockInfo"></param>
        /// <returns></returns>
        private static TableRow BuildTableRow(BlockInfo blockInfo)
        {
            // TableRow has neither Margin nor Padding, so rows take none from the block, and the
            // spacing in a row comes from its cells.
            TableRow tableRow = new TableRow();
            if (!string.IsNullOrEmpty(blockInfo.Name))
                tableRow.DataContext = blockInfo;
            // TableRow is a TextElement but not a Block, so this binds to the TextElement
            // overload. Family, size, weight and style reach the row's cells, but the row's
            // LineHeight and TextAlignment are not applied.
            SetFontInfo(tableRow, blockInfo);
            if (blockInfo.Blocks != null)
            {
                // Each child BlockInfo of a row becomes one TableCell.
                foreach (var block in blockInfo.Blocks)
                {
                    // When a cell is hidden, the cells after it shift left. If the first cell is
                    // hidden, for example, the second cell's content is shown under the first
                    // column.
                    if (block.IsHide) continue;
                    tableRow.Cells.Add(BuildTableCell(block));
                }
            }
            return tableRow;
        }

        /// <summary>
        /// 生成表格单元格
        /// </summary>
        /// <param name="blockInfo"></param>
        /// <returns></returns>
        private static TableCell BuildTableCell(BlockInfo blockInfo)
        {
            // A cell takes Padding from its block but no Margin, because TableCell has no Margin
            // property.
            TableCell cell = new TableCell
            {
                Padding = blockInfo.Padding.ToThickness()
            };
            // With no span set, the cell keeps the WPF default span of 1.
            if (blockInfo.ColumnSpan.HasValue)
            {
                // A span covers several of the table's star columns. With columns {2,1,1}, a span
                // of 2 on the first cell gives it (2+1)/4 = 75% of the width.
                cell.ColumnSpan = blockInfo.ColumnSpan.Value;
            }
            // This binds to the TableCell overload, so all six settings apply to the cell,
            // including LineHeight and TextAlignment.
            SetFontInfo(cell, blockInfo);
            if (blockInfo.Blocks != null)
            {
                // Cell contents are normally a single paragraph, which is why the Save paths reach
                // a value through Blocks[0] of the cell before InLines.
                foreach (var block in blockInfo.Blocks)
                {
                    if (block.IsHide) continue;
                    // Cell contents go through BuildBlock again, so a cell can hold paragraphs,
                    // lines or nested tables.
                    cell.Blocks.Add(BuildBlock(block));
                }
            }
            // A cell with no visible blocks is still added, so it keeps its column position in the
            // row.
            return cell;
        }

        /// <summary>
        /// 生成分割线
        /// </summary>
        /// <param name="blockInfo"></param>
        /// <returns></returns>
        private static BlockUIContainer BuildLine(BlockInfo blockInfo)
        {
            // The divider container shares the page margin but takes no padding from the block.
            BlockUIContainer blockUIContainer = new BlockUIContainer
            {
                Margin = margin
            };
            // Naming a divider changes only its DataContext. Its drawing is the same either way.
            if (!string.IsNullOrEmpty(blockInfo.Name))
                blockUIContainer.DataContext = blockInfo;
            // X2 = 1 makes a unit-length line. Stretch.Uniform scales it to the available width.
            // The dash pattern 5,2 is measured in stroke thicknesses, so with thickness 1 it draws
            // 5 units of line and 2 units of gap.
            Line line = new Line
            {
                X2 = 1,
                Stretch = Stretch.Uniform,
                Stroke = new SolidColorBrush(Colors.Black),
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection(new double[] { 5, 2 })
            };
            // A null InLines list, or one whose texts are all null or empty, gives a plain divider
            // without the grid.
            if (blockInfo.InLines == null ||
                blockInfo.InLines.All(q => string.IsNullOrEmpty(q.Text)))
            {
                // With no label, the single dashed line is the container's only child and fills
                // the width available to it.
                blockUIContainer.Child = line;
                return blockUIContainer;
            }
            // All texts are joined, including empty and hidden ones, so {"A","","B"} gives "A  B"
            // with two spaces.
            var text = string.Join(" ", blockInfo.InLines.Select(q => q.Text));
            // The grid lays out the label between two dashed lines, in the shape ---- label ----.
            Grid grid = new Grid();
            // Star / Auto / Star columns: the text takes its natural width in the middle, and the
            // two lines share what is left equally.
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // The Auto column takes the TextBlock's desired width first. If the label is wider
            // than the page, the star columns get no width left and the lines do not show.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // A ColumnDefinition with no Width defaults to one star, which is what makes the first
            // and third columns share the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // The first line stays in column 0, which is the default.
            grid.Children.Add(line);
            // A second Line instance is required. A WPF element can have only one visual parent,
            // so the same Line cannot be added to the grid twice.
            line = new Line
            {
                X2 = 1,
                Stretch = Stretch.Uniform,
                Stroke = new SolidColorBrush(Colors.Black),
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection(new double[] { 5, 2 })
            };
            // Column 2 is the right-hand star column. The first line sits in column 0, so the
            // label ends up between the two lines.
            Grid.SetColumn(line, 2);
            grid.Children.Add(line);
            // The TextBlock sets no font of its own, and the joined text is shown as one string
            // with no separate runs.
            TextBlock textBlock = new TextBlock
            {
                Text = text
            };
            // Column 1 is the Auto column, so the label sets that column's width.
            Grid.SetColumn(textBlock, 1);
            grid.Children.Add(textBlock);
            // The grid replaces the single line as the container's only child, so each divider
            // holds either one line or one grid.
            blockUIContainer.Child = grid;
            return blockUIContainer;
        }

        /// <summary>
        /// 把打印模板的美化样式设置为传入的打印模板
        /// </summary>
        /// <param name="pageInfo"></param>
        /// <param name="printerTemplateType"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SaveTemplate(this PageInfo pageInfo, PrinterTemplateType printerTemplateType)
        {
            // Each template type matches exactly one of these checks. The saver it reaches writes
            // its own fixed Code, so types never share a stored row.
            if (printerTemplateType == PrinterTemplateType.PreKnot) return SavePreKnotTemplate(pageInfo);
            if (printerTemplateType == PrinterTemplateType.PrintBIll) return SaveBillTemplate(pageInfo);
            if (printerTemplateType == PrinterTemplateType.SingleStation) return SavTemplateOfSingleStation(pageInfo);
            if (printerTemplateType == PrinterTemplateType.AlwaysSingle) return SaveTemplateOfAlwaysSingle(pageInfo);
            if (printerTemplateType == PrinterTemplateType.TakeOutFk) return SaveTemplateOfTakeOutFk(pageInfo);    //外卖小票
            if (printerTemplateType == PrinterTemplateType.DistributionFk) return SaveTemplateOfDistributionFk(pageInfo);    //预定小票
            if (printerTemplateType == PrinterTemplateType.DailyStatement) return SaveTemplateOfDailyStatement(pageInfo);    //日报表
            if (printerTemplateType == PrinterTemplateType.TopUp) return SaveTemplateOfTopUp(pageInfo); //储值小票
            // A type without a saver only gets this message. Nothing is written to the database,
            // and IsSucc is not set here.
            return new ResultInfo<bool>
            {
                Msg = "该模板不支持保存"
            };
        }

        /// <summary>
        /// 保存预结单打印模板
        /// </summary>
        /// <param name="pageInfo"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SavePreKnotTemplate(PageInfo pageInfo)
        {
            // This one object is filled in on success, failure and exception alike, and is what
            // the method returns.
            ResultInfo<bool> result = new ResultInfo<bool>();
            // Serialization, every path assignment and the database write sit in one try block. A
            // path that does not exist in the layout therefore stops the save before the database
            // is opened, and no row is changed.
            try
            {
                // These are top-level block positions in this layout: 3 order info, 4 goods, 5
                // totals, 6 prices, 7 member, 8 notes. The indices are 0-based.
                int blockIndex = 3;
                int goodsBlockIndex = 4;
                int totalBlockIndex = 5;
                int adviceBlockIndex = 6;
                int contatcBlockIndex = 7;
                int noteBlockIndex = 8;
                // Ignore omits properties whose value is the default, so null font settings are
                // not stored and stay inherited when the template is loaded. It also means an
                // all-default node has no key, so a path through it cannot be indexed.
                string json = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                });
                // The tokens are written into a parsed copy, so the caller's PageInfo keeps its
                // sample text and stays usable in the editor.
                JObject jobj = JObject.Parse(json);
                #region 填充文本
                #region 根据参数指定的打印模板的板块
                // Each token replaces whatever sample text the editor showed. For most label rows
                // the label sits in InLines[0] and the value in InLines[1].
                jobj["Blocks"][1]["InLines"][0]["Text"] = "{Title}"; //打印标题
                // Top-level blocks 0, 1 and 2 are the shop-name, title and table-number
                // paragraphs. Assigning a string to a JObject key adds the key when it is missing,
                // so a Text that was null and dropped by DefaultValueHandling.Ignore is created
                // here.
                jobj["Blocks"][0]["InLines"][0]["Text"] = "{ShopName}"; //门店名
                jobj["Blocks"][2]["InLines"][1]["Text"] = "{TableNo}"; //桌号标识
                // The full-width colon is part of the stored text, so the label prints as the
                // resolved value followed by '：'.
                jobj["Blocks"][2]["InLines"][0]["Text"] = "{LebelOfTableNo}："; //桌号、牌号

                //订单信息
                jobj["Blocks"][blockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OrderNo}"; //订单号
                // Each path reads as section table, row, cell, the first block in that cell, then
                // the inline. For example, Blocks[3].Blocks[1].Blocks[0].Blocks[0].InLines[1] is
                // the value run in row 1, cell 0 of the order-info table.
                jobj["Blocks"][blockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OrderTime}"; //下单时间
                jobj["Blocks"][blockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Cashier}"; //收银员
                // Cashier and PersonNum share row 2, in cells 0 and 1. The two values print side
                // by side.
                jobj["Blocks"][blockIndex]["Blocks"][2]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{PersonNum}"; //就餐人数

                //商品信息
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsName}";
                // Row 3 of the goods table is the item row, with one token per cell. The token
                // goes in InLines[0] because these cells have no label run.
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsCount}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][2]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsUnitPrice}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][3]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsTotalPrice}";
                // Fixed text and two tokens share one inline, so both values print on a single
                // line under the item row.
                jobj["Blocks"][goodsBlockIndex]["Blocks"][4]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "原价：{OriginalPrice}  优惠：{Coupon}"; //商品优惠

                //价格信息
                jobj["Blocks"][totalBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{GoodsTatolCount}";  //商品总数
                jobj["Blocks"][totalBlockIndex]["Blocks"][1]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{GoodsTatol}"; //合计
                // The tips row has no label, so {Tips} replaces InLines[0] in row 2.
                jobj["Blocks"][totalBlockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{Tips}"; //提示
                // 示例数据只有一个商品，合计行在编辑时是隐藏的；打印填充时才按数据隐藏
                jobj["Blocks"][totalBlockIndex]["Blocks"][1]["IsHide"] = false;
                // The price section pairs values by row: original price and wipe-zero in row 1,
                // coupon and payment method in row 2, paid-in and change in row 3.
                jobj["Blocks"][adviceBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OriginalPrice}"; //原价
                jobj["Blocks"][adviceBlockIndex]["Blocks"][1]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{WipeZero}"; //抹零
                jobj["Blocks"][adviceBlockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Coupon}"; //优惠
                jobj["Blocks"][adviceBlockIndex]["Blocks"][2]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{PaymentMethod}"; //收银方式
                jobj["Blocks"][adviceBlockIndex]["Blocks"][3]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{Change}"; //找零
                // PaidIn is written after Change but sits in cell 0, so on the page it is on the
                // left of Change.
                jobj["Blocks"][adviceBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{PaidIn}"; //实收

                //会员结账信息
                jobj["Blocks"][contatcBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{MemberName}"; //结账会员名
                // Member rows start at row 1. Row 0 of each section is not written by any path
                // here, so it keeps the text the editor shows.
                jobj["Blocks"][contatcBlockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{MemberCardNo}"; //会员卡号
                jobj["Blocks"][contatcBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{AvailableAmount}"; //会员可用金额
                jobj["Blocks"][contatcBlockIndex]["Blocks"][3]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{MemberConsumption}"; //会员消费
                jobj["Blocks"][contatcBlockIndex]["Blocks"][4]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Integral}"; //获得积分
                jobj["Blocks"][contatcBlockIndex]["Blocks"][4]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{IntegralSum}"; //累计积分
                #endregion
                #region 固定模板板块
                // Row 0 of the note section keeps its edited text. Only the values in rows 1 to 4
                // become tokens.
                jobj["Blocks"][noteBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{SettleTime}"; //结账时间
                jobj["Blocks"][noteBlockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Phone}"; //联系电话
                jobj["Blocks"][noteBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Address}";
                jobj["Blocks"][noteBlockIndex]["Blocks"][4]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Note}";
                #endregion
                #endregion
                // The database is opened only after every path has been written. The using block
                // disposes it whether the write succeeds or throws.
                using (DataBase db = new DataBase())
                {
                    // The match is on an exact, case-sensitive code plus the current user. Only
                    // the first match is updated, and any further rows with the same code are left
                    // unchanged.
                    var list = db.Set<PrintTemplate>().Where(q => "PreOrderSheet".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Global.Setting.User.UserId)).ToList();
                    // An existing row for this code and user is updated, and otherwise a new one
                    // is inserted, so each call leaves at least one row for the pair.
                    if (list.Count > 0)  //修改
                    {
                        // Only Template, Modifier and ModifyDate are assigned. Name, Creator,
                        // CreatedDate, IsEnabled and PrintMode keep their stored values.
                        PrintTemplate temp = list[0];
                        // The JObject with its tokens is stored, not the PageInfo itself, so the
                        // saved template always contains the placeholders.
                        temp.Template = JsonConvert.SerializeObject(jobj);
                        temp.Modifier = Global.Setting.User.UserId;
                        // DateTime.Now is local time, the same clock the insert branch uses for
                        // both CreatedDate and ModifyDate.
                        temp.ModifyDate = DateTime.Now;
                        // Success means at least one row was affected. Zero rows reports "保存失败"
                        // below, and no exception is thrown.
                        result.IsSucc = db.Update(temp) > 0;
                    }
                    else  //新增
                    {
                        // The current user's id fills UserId, Creator and Modifier alike. Code and
                        // Name are the fixed values that the lookup above matches on.
                        PrintTemplate temp = new PrintTemplate
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "PreOrderSheet",
                            Name = "预结单",
                            Template = JsonConvert.SerializeObject(jobj),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 2
                        };
                        // An insert also counts as success only when at least one row was
                        // affected.
                        result.IsSucc = db.Add(temp) > 0;
                    }
                }
                // Msg is left unset on success, so a non-empty Msg comes only from this failure or
                // from the catch below.
                if (!result.IsSucc)
                    result.Msg = "保存失败";
            }
            catch (Exception ex)
            {
                // Any failure, including a wrong index path or a database error, is logged and
                // reported through Msg. The method never throws to the caller.
                AppLogger.Error(ex.Message, ex);
                // The message is fixed text. The real cause, such as the failing path or database
                // error, is only in the log entry.
                result.Msg = "保存模板期间，程序发生错误";
            }
            return result;
        }

        /// <summary>
        /// 保存结账单的打印模板
        /// </summary>
        /// <param name="pageInfo"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SaveBillTemplate(PageInfo pageInfo)
        {
            // The steps, index paths and tokens are the same as in SavePreKnotTemplate. Only the
            // Code and Name of the stored row differ.
            ResultInfo<bool> result = new ResultInfo<bool>();
            try
            {
                #region 填充模板信息
                // The section indexes match SavePreKnotTemplate, so both layouts must keep their
                // sections in the same top-level order.
                int blockIndex = 3;
                int goodsBlockIndex = 4;
                int totalBlockIndex = 5;
                int adviceBlockIndex = 6;
                int contatcBlockIndex = 7;
                int noteBlockIndex = 8;
                string json = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                });
                JObject jobj = JObject.Parse(json);

                #region 根据参数指定的打印模板的板块
                // The header paths match the pre-settlement layout exactly, so both layouts must
                // place the shop name, title and table number in paragraphs 0 to 2.
                jobj["Blocks"][1]["InLines"][0]["Text"] = "{Title}"; //打印标题
                jobj["Blocks"][0]["InLines"][0]["Text"] = "{ShopName}"; //门店名
                jobj["Blocks"][2]["InLines"][1]["Text"] = "{TableNo}"; //桌号标识
                jobj["Blocks"][2]["InLines"][0]["Text"] = "{LebelOfTableNo}："; //桌号、牌号

                //订单信息
                jobj["Blocks"][blockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OrderNo}"; //订单号
                jobj["Blocks"][blockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OrderTime}"; //下单时间
                jobj["Blocks"][blockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Cashier}"; //收银员
                jobj["Blocks"][blockIndex]["Blocks"][2]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{PersonNum}"; //就餐人数
                //商品信息
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsName}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsCount}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][2]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsUnitPrice}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][3]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsTotalPrice}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][4]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "原价：{OriginalPrice}  优惠：{Coupon}"; //商品优惠
                //价格信息
                jobj["Blocks"][totalBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{GoodsTatolCount}";  //商品总数
                jobj["Blocks"][totalBlockIndex]["Blocks"][1]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{GoodsTatol}"; //合计
                jobj["Blocks"][totalBlockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{Tips}"; //提示
                // 示例数据只有一个商品，合计行在编辑时是隐藏的；打印填充时才按数据隐藏
                jobj["Blocks"][totalBlockIndex]["Blocks"][1]["IsHide"] = false;
                jobj["Blocks"][adviceBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OriginalPrice}"; //原价
                jobj["Blocks"][adviceBlockIndex]["Blocks"][1]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{WipeZero}"; //抹零
                jobj["Blocks"][adviceBlockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Coupon}"; //优惠
                jobj["Blocks"][adviceBlockIndex]["Blocks"][2]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{PaymentMethod}"; //收银方式
                jobj["Blocks"][adviceBlockIndex]["Blocks"][3]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{Change}"; //找零
                jobj["Blocks"][adviceBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{PaidIn}"; //实收

                //会员结账信息
                jobj["Blocks"][contatcBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{MemberName}"; //结账会员名
                jobj["Blocks"][contatcBlockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{MemberCardNo}"; //会员卡号
                jobj["Blocks"][contatcBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{AvailableAmount}"; //会员可用金额
                jobj["Blocks"][contatcBlockIndex]["Blocks"][3]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{MemberConsumption}"; //会员消费
                jobj["Blocks"][contatcBlockIndex]["Blocks"][4]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Integral}"; //获得积分
                jobj["Blocks"][contatcBlockIndex]["Blocks"][4]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{IntegralSum}"; //累计积分
                #endregion

                #region 固定模板板块
                jobj["Blocks"][noteBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{SettleTime}"; //结账时间
                jobj["Blocks"][noteBlockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Phone}"; //联系电话
                jobj["Blocks"][noteBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Address}";
                jobj["Blocks"][noteBlockIndex]["Blocks"][4]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Note}";
                #endregion
                #endregion
                using (DataBase db = new DataBase())
                {
                    // Because the Code here is PrintFk3, this row stays separate from the
                    // PreOrderSheet row even though both hold the same token layout.
                    var list = db.Set<PrintTemplate>().Where(q => "PrintFk3".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Global.Setting.User.UserId)).ToList();
                    if (list.Count > 0)  //修改
                    {
                        PrintTemplate temp = list[0];
                        temp.Template = JsonConvert.SerializeObject(jobj);
                        temp.Modifier = Global.Setting.User.UserId;
                        temp.ModifyDate = DateTime.Now;
                        result.IsSucc = db.Update(temp) > 0;
                    }
                    else  //新增
                    {
                        PrintTemplate temp = new PrintTemplate
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "PrintFk3",
                            Name = "结账单",
                            Template = JsonConvert.SerializeObject(jobj),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 2
                        };
                        result.IsSucc = db.Add(temp) > 0;
                    }
                }
                if (!result.IsSucc)
                    result.Msg = "保存失败";
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                result.Msg = "保存模板期间，程序发生错误";
            }
            return result;
        }

        /// <summary>
        /// 保存宾客单（单站点打印）的模板信息
        /// </summary>
        /// <param name="pageInfo"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SavTemplateOfSingleStation(PageInfo pageInfo)
        {
            // This layout has no member section. Its sections run from index 3 to 6, with the
            // price block at 5 and the notes at 6.
            ResultInfo<bool> result = new ResultInfo<bool>();
            try
            {
                #region  填充模板信息
                int blockIndex = 3;
                int goodsBlockIndex = 4;
                // The price block uses the advice index here, and only its count and total rows
                // carry tokens.
                int adviceBlockIndex = 5;
                int noteBlockIndex = 6;
                string json = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                });
                JObject jobj = JObject.Parse(json);

                #region 根据参数指定的打印模板的板块
                jobj["Blocks"][1]["InLines"][0]["Text"] = "{Title}"; //打印标题
                jobj["Blocks"][0]["InLines"][0]["Text"] = "{ShopName}"; //门店名
                jobj["Blocks"][2]["InLines"][1]["Text"] = "{TableNo}"; //桌号标识
                jobj["Blocks"][2]["InLines"][0]["Text"] = "{LebelOfTableNo}："; //桌号、牌号

                //订单信息
                jobj["Blocks"][blockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OrderNo}"; //订单号
                jobj["Blocks"][blockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OrderTime}"; //下单时间
                jobj["Blocks"][blockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Cashier}"; //收银员
                jobj["Blocks"][blockIndex]["Blocks"][2]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{PersonNum}"; //就餐人数
                //商品信息
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsName}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsCount}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][2]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsUnitPrice}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][3]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsTotalPrice}";
                //价格信息
                jobj["Blocks"][adviceBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{GoodsTatolCount}";  //商品总数
                // Only the count and the total are written. There are no payment, change or
                // wipe-zero rows in this layout.
                jobj["Blocks"][adviceBlockIndex]["Blocks"][1]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{GoodsTatol}"; //合计
                // 示例数据只有一个商品，合计块在编辑时是隐藏的；打印填充时才按数据隐藏
                jobj["Blocks"][adviceBlockIndex]["IsHide"] = false;
                #endregion
                #region 固定模板板块
                // Only row 1 of the note section gets a token, and its other rows keep their
                // edited text.
                jobj["Blocks"][noteBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Note}";
                #endregion
                #endregion
                using (DataBase db = new DataBase())
                {
                    // The lookup uses the SingleStation code with the current user, so edits to
                    // this layout never touch the checkout rows.
                    var list = db.Set<PrintTemplate>().Where(q => "SingleStation".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Global.Setting.User.UserId)).ToList();
                    if (list.Count > 0)  //修改
                    {
                        PrintTemplate temp = list[0];
                        temp.Template = JsonConvert.SerializeObject(jobj);
                        temp.Modifier = Global.Setting.User.UserId;
                        temp.ModifyDate = DateTime.Now;
                        result.IsSucc = db.Update(temp) > 0;
                    }
                    else  //新增
                    {
                        PrintTemplate temp = new PrintTemplate
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "SingleStation",
                            Name = "宾客单",
                            Template = JsonConvert.SerializeObject(jobj),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 2
                        };
                        result.IsSucc = db.Add(temp) > 0;
                    }
                }
                if (!result.IsSucc)
                    result.Msg = "保存失败";
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                result.Msg = "保存模板期间，程序发生错误";
            }
            return result;
        }

        /// <summary>
        /// 保存小票总单（小票总单把标题和实收的文字颜色设置为可见颜色的字体）的模板信息
        /// </summary>
        /// <param name="pageInfo"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SaveTemplateOfAlwaysSingle(PageInfo pageInfo)
        {
            // This layout has five sections like the checkout layouts, but has no goods-discount
            // line and no tips row. Member data is at index 6 and notes at index 7.
            ResultInfo<bool> result = new ResultInfo<bool>();
            try
            {
                #region  填充模板信息
                int blockIndex = 3;
                int goodsBlockIndex = 4;
                int adviceBlockIndex = 5;
                int contatcBlockIndex = 6;
                int noteBlockIndex = 7;
                string json = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                });
                JObject jobj = JObject.Parse(json);

                #region 根据参数指定的打印模板的板块
                jobj["Blocks"][1]["InLines"][0]["Text"] = "{Title}"; //打印标题
                jobj["Blocks"][0]["InLines"][0]["Text"] = "{ShopName}"; //门店名
                jobj["Blocks"][2]["InLines"][1]["Text"] = "{TableNo}"; //桌号标识
                jobj["Blocks"][2]["InLines"][0]["Text"] = "{LebelOfTableNo}："; //桌号、牌号

                //订单信息
                jobj["Blocks"][blockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OrderNo}"; //订单号
                jobj["Blocks"][blockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OrderTime}"; //下单时间
                jobj["Blocks"][blockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Cashier}"; //收银员
                jobj["Blocks"][blockIndex]["Blocks"][2]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{PersonNum}"; //就餐人数

                //商品信息
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsName}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsCount}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][2]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsUnitPrice}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][3]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsTotalPrice}";

                //价格信息
                jobj["Blocks"][adviceBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{GoodsTatolCount}";  //商品总数
                // Row 1 pairs the goods count with the original price here, while the checkout
                // layouts pair the count with the total.
                jobj["Blocks"][adviceBlockIndex]["Blocks"][1]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{OriginalPrice}"; //原价
                jobj["Blocks"][adviceBlockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Coupon}"; //优惠
                // PaidIn sits in row 2, cell 1, next to Coupon, and there is no change or
                // wipe-zero row.
                jobj["Blocks"][adviceBlockIndex]["Blocks"][2]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{PaidIn}"; //实收

                //会员结账信息
                jobj["Blocks"][contatcBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{MemberName}"; //结账会员名
                jobj["Blocks"][contatcBlockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{MemberCardNo}"; //会员卡号
                jobj["Blocks"][contatcBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{AvailableAmount}"; //会员可用金额
                jobj["Blocks"][contatcBlockIndex]["Blocks"][3]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{MemberConsumption}"; //会员消费
                jobj["Blocks"][contatcBlockIndex]["Blocks"][4]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Integral}"; //获得积分
                jobj["Blocks"][contatcBlockIndex]["Blocks"][4]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{IntegralSum}"; //累计积分
                #endregion

                #region 固定模板板块
                // Row 1 of the note section takes {PrintTime} here, where the checkout layouts put
                // {SettleTime}.
                jobj["Blocks"][noteBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{PrintTime}"; //打印时间
                jobj["Blocks"][noteBlockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Phone}"; //联系电话
                jobj["Blocks"][noteBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Address}";
                jobj["Blocks"][noteBlockIndex]["Blocks"][4]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Note}";
                #endregion
                #endregion
                // No IsHide flag is reset in this saver, so rows hidden in the editor stay hidden
                // in the stored template.
                using (DataBase db = new DataBase())
                {
                    var list = db.Set<PrintTemplate>().Where(q => "AlwaysSingle".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Global.Setting.User.UserId)).ToList();
                    if (list.Count > 0)  //修改
                    {
                        PrintTemplate temp = list[0];
                        temp.Template = JsonConvert.SerializeObject(jobj);
                        temp.Modifier = Global.Setting.User.UserId;
                        temp.ModifyDate = DateTime.Now;
                        result.IsSucc = db.Update(temp) > 0;
                    }
                    else  //新增
                    {
                        PrintTemplate temp = new PrintTemplate
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "AlwaysSingle",
                            Name = "小票总单",
                            Template = JsonConvert.SerializeObject(jobj),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 2
                        };
                        result.IsSucc = db.Add(temp) > 0;
                    }
                }
                if (!result.IsSucc)
                    result.Msg = "保存失败";
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                result.Msg = "保存模板期间，程序发生错误";
            }
            return result;
        }

        /// <summary>
        /// 保存外卖小票的模板信息
        /// </summary>
        /// <param name="pageInfo"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SaveTemplateOfTakeOutFk(PageInfo pageInfo)
        {
            // Header paragraph 2 holds the payment method instead of a table number, and there are
            // no cashier, person-count or member-account rows.
            ResultInfo<bool> result = new ResultInfo<bool>();
            try
            {
                #region 填充模板信息
                int blockIndex = 3;
                int goodsBlockIndex = 4;
                int adviceBlockIndex = 5;
                int contatcBlockIndex = 6;
                int noteBlockIndex = 7;
                string json = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                });
                JObject jobj = JObject.Parse(json);

                #region 根据参数指定的打印模板的板块
                jobj["Blocks"][0]["InLines"][0]["Text"] = "{ShopName}"; //门店名
                jobj["Blocks"][1]["InLines"][0]["Text"] = "{Title}"; //打印标题
                // InLines[0] is replaced, so the paragraph's first run becomes the token with no
                // label in front of it.
                jobj["Blocks"][2]["InLines"][0]["Text"] = "{PaymentMethod}"; //付款方式


                //订单信息
                jobj["Blocks"][blockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OrderNo}"; //订单号
                // Only two order rows are written, number and time. Any other rows keep their
                // edited text.
                jobj["Blocks"][blockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OrderTime}"; //下单时间

                //商品信息
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsName}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsCount}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][2]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsUnitPrice}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][3]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsTotalPrice}";

                //价格信息
                jobj["Blocks"][adviceBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Freight}";  //配送费
                // The "contact" index holds the price totals here, not member data. Only the
                // positions are shared with the other layouts.
                jobj["Blocks"][contatcBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{GoodsTatolCount}";  //商品总数
                // Original price shares row 1 with the goods count, and coupon and paid-in share
                // row 2.
                jobj["Blocks"][contatcBlockIndex]["Blocks"][1]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{OriginalPrice}"; //原价
                jobj["Blocks"][contatcBlockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Coupon}"; //优惠
                jobj["Blocks"][contatcBlockIndex]["Blocks"][2]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{PaidIn}"; //实收

                //会员结账信息
                jobj["Blocks"][noteBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{AddressOfMember}"; //地址信息
                // The trailing two spaces separate the name from the phone run that follows in the
                // same paragraph.
                jobj["Blocks"][noteBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][1]["InLines"][0]["Text"] = "{MemberName}  "; //联系人
                // Name and phone are runs 0 and 1 of one paragraph, the second block inside row 1,
                // cell 0. The address paragraph is block 0 of that same cell.
                jobj["Blocks"][noteBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][1]["InLines"][1]["Text"] = "{PhoneOfMember}"; //顾客的联系人方式
                // The note is block 2 of the same cell, so address, contact and note stack
                // vertically in one cell.
                jobj["Blocks"][noteBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][2]["InLines"][1]["Text"] = "{Note}"; //备注
                #endregion
                #endregion
                using (DataBase db = new DataBase())
                {
                    var list = db.Set<PrintTemplate>().Where(q => "TakeOutFk".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Global.Setting.User.UserId)).ToList();
                    if (list.Count > 0)  //修改
                    {
                        PrintTemplate temp = list[0];
                        temp.Template = JsonConvert.SerializeObject(jobj);
                        temp.Modifier = Global.Setting.User.UserId;
                        temp.ModifyDate = DateTime.Now;
                        result.IsSucc = db.Update(temp) > 0;
                    }
                    else  //新增
                    {
                        PrintTemplate temp = new PrintTemplate
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "TakeOutFk",
                            Name = "外卖单",
                            Template = JsonConvert.SerializeObject(jobj),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 2
                        };
                        result.IsSucc = db.Add(temp) > 0;
                    }
                }
                if (!result.IsSucc)
                    result.Msg = "保存失败";
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                result.Msg = "保存模板期间，程序发生错误";
            }
            return result;
        }

        /// <summary>
        /// 保存配送单（预订单）的小票打印模板
        /// </summary>
        /// <param name="pageInfo"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SaveTemplateOfDistributionFk(PageInfo pageInfo)
        {
            // The section order differs from the take-out layout: the customer details sit at
            // index 3, above the order info at index 4.
            ResultInfo<bool> result = new ResultInfo<bool>();
            try
            {
                #region 填充模板信息
                int blockIndex = 4;
                int goodsBlockIndex = 5;
                int adviceBlockIndex = 6;
                int contatcBlockIndex = 7;
                // noteBlockIndex is 3 here and points at the customer block, which is placed
                // before the order section.
                int noteBlockIndex = 3;
                string json = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                });
                JObject jobj = JObject.Parse(json);
                #region 根据参数指定的打印模板的板块
                jobj["Blocks"][0]["InLines"][0]["Text"] = "{ShopName}"; //门店名
                jobj["Blocks"][1]["InLines"][0]["Text"] = "{Title}"; //打印标题
                jobj["Blocks"][2]["InLines"][0]["Text"] = "{PaymentMethod}"; //付款方式


                //订单信息
                jobj["Blocks"][blockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OrderNo}"; //订单号
                jobj["Blocks"][blockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OrderTime}"; //下单时间

                //商品信息
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsName}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsCount}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][2]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsUnitPrice}";
                jobj["Blocks"][goodsBlockIndex]["Blocks"][3]["Blocks"][3]["Blocks"][0]["InLines"][0]["Text"] = "{GoodsTotalPrice}";

                //价格信息
                jobj["Blocks"][adviceBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Freight}";  //配送费
                jobj["Blocks"][contatcBlockIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{GoodsTatolCount}";  //商品总数
                jobj["Blocks"][contatcBlockIndex]["Blocks"][1]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{OriginalPrice}"; //原价
                jobj["Blocks"][contatcBlockIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Coupon}"; //优惠
                jobj["Blocks"][contatcBlockIndex]["Blocks"][2]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{PaidIn}"; //实收

                //会员结账信息
                jobj["Blocks"][noteBlockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{MemberName}"; //会员名称
                // The customer fields are blocks 0 to 3 inside row 0, cell 0. Each is a
                // label-value paragraph with the value in InLines[1].
                jobj["Blocks"][noteBlockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][1]["InLines"][1]["Text"] = "{PhoneOfMember}"; //会员联系电话
                jobj["Blocks"][noteBlockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][2]["InLines"][1]["Text"] = "{AddressOfMember}"; //会员地点
                jobj["Blocks"][noteBlockIndex]["Blocks"][0]["Blocks"][0]["Blocks"][3]["InLines"][1]["Text"] = "{Note}"; //备注
                #endregion
                #endregion
                using (DataBase db = new DataBase())
                {
                    // The DistributionFk code keeps this row apart from the TakeOutFk row,
                    // although the two layouts share most of their price paths.
                    var list = db.Set<PrintTemplate>().Where(q => "DistributionFk".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Global.Setting.User.UserId)).ToList();
                    if (list.Count > 0)  //修改
                    {
                        PrintTemplate temp = list[0];
                        temp.Template = JsonConvert.SerializeObject(jobj);
                        temp.Modifier = Global.Setting.User.UserId;
                        temp.ModifyDate = DateTime.Now;
                        result.IsSucc = db.Update(temp) > 0;
                    }
                    else  //新增
                    {
                        PrintTemplate temp = new PrintTemplate
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "DistributionFk",
                            Name = "配送单",
                            Template = JsonConvert.SerializeObject(jobj),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 2
                        };
                        result.IsSucc = db.Add(temp) > 0;
                    }
                }
                if (!result.IsSucc)
                    result.Msg = "保存失败";
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                result.Msg = "保存模板期间，程序发生错误";
            }
            return result;
        }

        /// <summary>
        /// 保存日报表的小票打印模板
        /// </summary>
        /// <param name="pageInfo"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SaveTemplateOfDailyStatement(PageInfo pageInfo)
        {
            // The report has no shop-name header paragraph. Block 0 is the title, and the shop
            // name lives in a row of the workspace table.
            ResultInfo<bool> result = new ResultInfo<bool>();
            try
            {
                #region 填充模板信息
                // These are declared out of on-page order. The sections run workspace 1, payment
                // 2, coupon 3, recharge 4, refund 5 and category 6.
                int workspaceIndex = 1;
                int paymentMethodIndex = 2;
                int refundIndex = 5;
                int goodsTotalIndex = 3;
                int rechargeIndex = 4;
                int categoryIndex = 6;
                string json = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                });
                JObject jobj = JObject.Parse(json);
                #region 根据参数指定的打印模板的板块
                jobj["Blocks"][0]["InLines"][0]["Text"] = "{Title}"; //打印标题
                // Workspace rows keep the label in cell 0 and the value in cell 1. Each value is
                // that cell's InLines[0].
                jobj["Blocks"][workspaceIndex]["Blocks"][0]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{BeginTime}";
                jobj["Blocks"][workspaceIndex]["Blocks"][1]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{EndTime}";
                // ShopName is row 3 and Cashier row 2. Writing them out of row order does not
                // change the result.
                jobj["Blocks"][workspaceIndex]["Blocks"][3]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{ShopName}";
                jobj["Blocks"][workspaceIndex]["Blocks"][2]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{Cashier}";
                jobj["Blocks"][workspaceIndex]["Blocks"][4]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{Turnover}";
                jobj["Blocks"][workspaceIndex]["Blocks"][5]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{CountOfPay}";

                //付款金额合计
                jobj["Blocks"][paymentMethodIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{TotalOfAmountByPaymentMethod}";
                // {Name} and {Total} appear in several sections. Each is resolved against the data
                // of the row it belongs to, so the same token repeats.
                jobj["Blocks"][paymentMethodIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{Name}";
                // Row 1 of the payment table is the per-method detail row, with the name in cell 0
                // and the total in cell 1.
                jobj["Blocks"][paymentMethodIndex]["Blocks"][1]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{Total}";

                //优惠折扣合计
                jobj["Blocks"][goodsTotalIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{TotalOfAmountByCoupon}";
                // The coupon section follows the payment pattern: the heading total is in row 0
                // and the name-total detail row is row 1.
                jobj["Blocks"][goodsTotalIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{Name}";
                jobj["Blocks"][goodsTotalIndex]["Blocks"][1]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{Total}";

                //充值合计
                jobj["Blocks"][rechargeIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{TotalOfAmountByRecharge}";
                // The recharge detail is row 2, not row 1, and has three cells for name, count and
                // total. Row 1 keeps its edited text.
                jobj["Blocks"][rechargeIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{Name}";
                jobj["Blocks"][rechargeIndex]["Blocks"][2]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{Count}";
                jobj["Blocks"][rechargeIndex]["Blocks"][2]["Blocks"][2]["Blocks"][0]["InLines"][0]["Text"] = "{Total}";

                //退款合计
                jobj["Blocks"][refundIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{TotalOfAmountByRefund}";
                // The refund section uses the two-cell detail layout of the payment section, in
                // row 1.
                jobj["Blocks"][refundIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{Name}";
                jobj["Blocks"][refundIndex]["Blocks"][1]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{Total}";

                //类别收入统计
                jobj["Blocks"][categoryIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{TotalOfCategory}";
                // Category row 2 shows the name and price together in one paragraph. Row 3 is a
                // three-cell detail row.
                jobj["Blocks"][categoryIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{Name}";
                // {Name} and {TotalPrice} are runs 0 and 1 of a single paragraph in cell 0, so
                // they print on one line.
                jobj["Blocks"][categoryIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{TotalPrice}";

                // Row 3 repeats {Name} beside {Count} and {Total} across three cells.
                jobj["Blocks"][categoryIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{Name}";
                jobj["Blocks"][categoryIndex]["Blocks"][3]["Blocks"][1]["Blocks"][0]["InLines"][0]["Text"] = "{Count}";
                jobj["Blocks"][categoryIndex]["Blocks"][3]["Blocks"][2]["Blocks"][0]["InLines"][0]["Text"] = "{Total}";
                #endregion
                #endregion
                using (DataBase db = new DataBase())
                {
                    // The DailyStatement code keeps the report template in its own row for the
                    // user.
                    var list = db.Set<PrintTemplate>().Where(q => "DailyStatement".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Global.Setting.User.UserId)).ToList();
                    if (list.Count > 0)  //修改
                    {
                        PrintTemplate temp = list[0];
                        temp.Template = JsonConvert.SerializeObject(jobj);
                        temp.Modifier = Global.Setting.User.UserId;
                        temp.ModifyDate = DateTime.Now;
                        result.IsSucc = db.Update(temp) > 0;
                    }
                    else  //新增
                    {
                        PrintTemplate temp = new PrintTemplate
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "DailyStatement",
                            Name = "日报表",
                            Template = JsonConvert.SerializeObject(jobj),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 2
                        };
                        result.IsSucc = db.Add(temp) > 0;
                    }
                }
                if (!result.IsSucc)
                    result.Msg = "保存失败";
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                result.Msg = "保存模板期间，程序发生错误";
            }
            return result;
        }

        /// <summary>
        /// 保存储值小票的打印模板
        /// </summary>
        /// <param name="pageInfo"></param>
        /// <returns></returns>
        public static ResultInfo<bool> SaveTemplateOfTopUp(PageInfo pageInfo)
        {
            // There are three sections after the header: member and deal info at 1, amounts at 2
            // and notes at 3.
            ResultInfo<bool> result = new ResultInfo<bool>();
            try
            {
                #region 填充模板信息
                int dealInfoIndex = 1;
                int dealAmountIndex = 2;
                int noteIndex = 3;
                string json = JsonConvert.SerializeObject(pageInfo, new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore
                });
                JObject jobj = JObject.Parse(json);
                #region 根据参数指定的打印模板的板块
                // This layout has only one header paragraph, at index 0, and the token written
                // into it is {ShopName}.
                jobj["Blocks"][0]["InLines"][0]["Text"] = "{ShopName}"; //打印标题
                // Rows 0 and 1 of the deal-info table each hold two label-value pairs: name with
                // level, then card number with deal type.
                jobj["Blocks"][dealInfoIndex]["Blocks"][0]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Name}";
                jobj["Blocks"][dealInfoIndex]["Blocks"][0]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{LevelName}";
                jobj["Blocks"][dealInfoIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{CardNo}";
                jobj["Blocks"][dealInfoIndex]["Blocks"][1]["Blocks"][1]["Blocks"][0]["InLines"][1]["Text"] = "{DealType}";

                // The label token keeps its fixed suffix. For example, a DealType of "充值" would
                // read "充值前金额：".
                jobj["Blocks"][dealAmountIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{DealType}前金额：";
                // Labels built on {DealType} sit in InLines[0] and their amounts in InLines[1] of
                // the same paragraph.
                jobj["Blocks"][dealAmountIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{AmountOfBefore}";
                jobj["Blocks"][dealAmountIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{DealType}后金额：";
                jobj["Blocks"][dealAmountIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{AmountOfAfter}";
                jobj["Blocks"][dealAmountIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{DealType}金额：";
                jobj["Blocks"][dealAmountIndex]["Blocks"][3]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Amount}";
                // Rows 4 to 6 keep their edited labels, and only their values become tokens.
                jobj["Blocks"][dealAmountIndex]["Blocks"][4]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{AmountOfGive}";
                jobj["Blocks"][dealAmountIndex]["Blocks"][5]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{IntegralOfGive}";
                jobj["Blocks"][dealAmountIndex]["Blocks"][6]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{PaymentMethod}";

                // The time label uses the same {DealType} pattern as the amount rows, so it
                // changes with the deal type.
                jobj["Blocks"][noteIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][0]["Text"] = "{DealType}时间：";
                jobj["Blocks"][noteIndex]["Blocks"][1]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{OperateTime}";
                // The note is in row 2 of the note section, and row 0 keeps its edited text.
                jobj["Blocks"][noteIndex]["Blocks"][2]["Blocks"][0]["Blocks"][0]["InLines"][1]["Text"] = "{Note}";
                #endregion
                #endregion
                using (DataBase db = new DataBase())
                {
                    // The TopUp code is the lookup key for this user's stored-value template row.
                    var list = db.Set<PrintTemplate>().Where(q => "TopUp".Equals(q.Code, StringComparison.Ordinal) && q.UserId.Equals(Global.Setting.User.UserId)).ToList();
                    if (list.Count > 0)  //修改
                    {
                        PrintTemplate temp = list[0];
                        temp.Template = JsonConvert.SerializeObject(jobj);
                        temp.Modifier = Global.Setting.User.UserId;
                        temp.ModifyDate = DateTime.Now;
                        result.IsSucc = db.Update(temp) > 0;
                    }
                    else  //新增
                    {
                        PrintTemplate temp = new PrintTemplate
                        {
                            UserId = Global.Setting.User.UserId,
                            Code = "TopUp",
                            Name = "充值小票",
                            Template = JsonConvert.SerializeObject(jobj),
                            Creator = Global.Setting.User.UserId,
                            CreatedDate = DateTime.Now,
                            Modifier = Global.Setting.User.UserId,
                            ModifyDate = DateTime.Now,
                            IsEnabled = true,
                            PrintMode = 2
                        };
                        result.IsSucc = db.Add(temp) > 0;
                    }
                }
                if (!result.IsSucc)
                    result.Msg = "保存失败";
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                result.Msg = "保存模板期间，程序发生错误";
            }
            return result;
        }

        /// <summary>
        /// 把打印模板的样式设置为默认的样式
        /// </summary>
        /// <param name="pageInfo"></param>
        public static void ResetFontInfo(this PageInfo pageInfo)
        {
            // A null Blocks list leaves the page as it is. The page's own FontInfo is never
            // cleared here, so the document-level font settings survive a reset.
            if (pageInfo.Blocks != null)
            {
                foreach (var block in pageInfo.Blocks)
                {
                    // Hidden blocks are reset too, because IsHide is not checked anywhere in the
                    // reset path.
                    ReSetBlockFontInfo(block);
                }
            }
        }

        /// <summary>
        /// Null means "inherit" in SetFontInfo, so clearing all six settings makes the element
        /// follow its parent again.
        /// </summary>
        public static void ResetFontInfo(FontInfo fontInfo)
        {
            // Once these six settings are null, SetFontInfo skips every one of them, and the
            // element then shows the values of its parent.
            fontInfo.FontFamily = null;
            fontInfo.FontSize = null;
            fontInfo.IsBold = null;
            fontInfo.IsItalic = null;
            fontInfo.LineHeight = null;
            fontInfo.TextAlignment = null;
        }

        /// <summary>
        /// 把美化样式设置为默认样式
        /// </summary>
        /// <param name="blockInfo"></param>
        public static void ReSetBlockFontInfo(BlockInfo blockInfo)
        {
            // A BlockInfo is passed as a FontInfo here, and only its own style is cleared.
            ResetFontInfo(blockInfo);
            // The recursion follows the same Blocks nesting as the table builders, so rows, cells
            // and the blocks inside cells are all reached.
            if (blockInfo.Blocks != null)
            {
                foreach (var block in blockInfo.Blocks)
                {
                    ReSetBlockFontInfo(block);
                }
            }
            if (blockInfo.InLines != null)
            {
                // Inlines hold no children, so one call clears each of them, whether it is hidden
                // or not.
                foreach (var inline in blockInfo.InLines)
                {
                    ResetFontInfo(inline);
                }
            }
        }
    }
}
