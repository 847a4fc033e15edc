/*
 * Backs the editor for one front-of-house print template type. The constructor builds sample data
 * suited to that type. The Loaded handler turns the sample into a PageInfo layout on a worker
 * thread, then on the UI thread renders it to a FlowDocument and opens the page-level settings
 * view. Four data shapes are used: ConnectTemplateData for the day report, MemberTemplateData for
 * top-up tickets, ChangeTableTemplateData for table changes, and PrinterTemplateData for every
 * other type, so Init and LoadedExecute must choose the same branch. SetDisplay picks a settings
 * view by the kind of element passed in; Print hands PageInfo to the print builder, Save stores it
 * under the type, and Refresh re-renders the preview after edits.
 */
using System;
using System.Windows.Input;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using System.Windows;
using Selvania.Model;
using System.Collections.Generic;

namespace MelveLor.ViewModel.Print
{
    /// <summary>
    /// 前台打印模板设置控制类
    /// </summary>
    internal sealed class PrintTemplateOfFrontController : ViewModelBase<object>
    {
        /// <summary>
        /// Rendered preview of PageInfo; rebuilt after loading and on each RefreshCommand.
        /// </summary>
        private System.Windows.Documents.FlowDocument document;
        /// <summary>
        /// The layout being edited, produced in LoadedExecute and shared by printing, saving,
        /// refreshing and the settings views.
        /// </summary>
        private PageInfo pageInfo;
        private FrameworkElement display;
        /// <summary>
        /// Fixed at construction; it decides which sample field Init fills and which conversion
        /// LoadedExecute calls.
        /// </summary>
        private PrinterTemplateType type;
        /// <summary>
        /// Sample data holders: Init creates only the one that matches type, and the other three
        /// stay null.
        /// </summary>
        private ConnectTemplateData ctd;
        private PrinterTemplateData ptd;
        private MemberTemplateData mtd;
        private ChangeTableTemplateData cttd;

        /// <summary>
        /// Init has to run here, before the view raises Loaded, because LoadedExecute reads the
        /// sample field Init filled.
        /// </summary>
        public PrintTemplateOfFrontController(PrinterTemplateType type)
        {
            this.type = type;
            Init();
        }

        public ICommand PrintCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public ICommand RefreshCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            PrintCommand = new DelegateCommand(obj => PrintExecute());
            SaveCommand = new DelegateCommand(obj => SaveExecute());
            RefreshCommand = new DelegateCommand(obj => RefreshExecute());
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            // The Loaded parameter is converted to bool and passed on as is_default to whichever
            // template conversion runs.
            bool is_default = obj.ToObject<bool>();
            ILoading loading = Global.Ioc<ILoading>();
            loading.Show();

            ThreadHelper.CreateThread(() =>
            {
                try
                {
                    // The branch order mirrors Init: the day report, top-up and table-change types
                    // use their own data, and every other type goes through ptd.
                    if (type == PrinterTemplateType.DaySellDetailReport)
                        PageInfo = ctd.ToConnectTemplete(is_default, !Global.Setting.IsCatering);
                    else if (type == PrinterTemplateType.TopUpTicket)
                        PageInfo = mtd.ToTopUpTemplete(is_default);
                    else if (type == PrinterTemplateType.ChangeTableTicket)
                        PageInfo = cttd.ToChangeChannelsTemplete(is_default);
                    else
                    {
                        // Before building, ptd.Title is set to the ticket name: the kitchen types
                        // all share "厨打单", while the last group of cases, and any type not listed,
                        // keep the title set in Init.
                        switch (type)
                        {
                            case PrinterTemplateType.CheckOutTicket:
                                ptd.Title = "结账单";
                                break;
                            case PrinterTemplateType.PreCheckOut:
                                ptd.Title = "预结单";
                                break;
                            case PrinterTemplateType.GuestTicket:
                                ptd.Title = "宾客单";
                                break;
                            case PrinterTemplateType.PosDoc:
                                ptd.Title = "小票总单";
                                break;
                            case PrinterTemplateType.TakeoutTicket:
                                ptd.Title = "外卖单";
                                break;
                            case PrinterTemplateType.DistributionTicket:
                                ptd.Title = "配送单";
                                break;
                            case PrinterTemplateType.KitchenDoc:
                            case PrinterTemplateType.KitchenLabel:
                            case PrinterTemplateType.KitchenLabel_A:
                            case PrinterTemplateType.Kitchen1:
                            case PrinterTemplateType.Kitchen2:
                            case PrinterTemplateType.Kitchen3:
                            case PrinterTemplateType.Kitchen4:
                            case PrinterTemplateType.Kitchen5:
                            case PrinterTemplateType.Kitchen6:
                            case PrinterTemplateType.Kitchen7:
                                ptd.Title = "厨打单";
                                break;
                            case PrinterTemplateType.Label_A:
                            case PrinterTemplateType.Label:
                            case PrinterTemplateType.Change:
                            case PrinterTemplateType.Label_B:
                            case PrinterTemplateType.MilkTeaLable:
                            case PrinterTemplateType.LabelUnit:
                            case PrinterTemplateType.RefundTicket:
                            case PrinterTemplateType.Test:
                            case PrinterTemplateType.TopUpTicket:
                            case PrinterTemplateType.ChangeTableTicket:
                            case PrinterTemplateType.DaySellDetailReport:
                                break;
                        }
                        // The type is passed along with the data, so ToTemplate builds the layout
                        // for this ticket type from the shared sample.
                        PageInfo = ptd.ToTemplate(type, is_default);
                    }     
                }
                finally
                {
                    // The finally block queues the UI update even when building throws, so the
                    // loading overlay is dealt with either way.
                    DispatcherHelper.Invoke(() =>
                    {
                        // If the user cancelled the overlay, the preview and settings view are
                        // left untouched and the overlay is not closed here.
                        if (loading.IsCanceled) return;

                        loading.Close();
                        Document = PageInfo.ToFlowDocument();
                        // Passing the page itself opens the page-level settings first.
                        SetDisplay(PageInfo);
                    });
                }
            });
        }

        private void PrintExecute()
        {
            // With no layout built yet, only a prompt is shown and nothing is sent to the printer.
            if (PageInfo == null)
            {
                PromptHelper.Show("", 1000);
            }
            else
            {
                // The builder is resolved from the container on each print and given the layout,
                // the template type and CanRecord set to false before Print is called.
                IPrintBuilder builder = Global.Ioc<IPrintBuilder>();
                builder.PageInfo = PageInfo;
                builder.PrinterTemplateType = type;
                builder.CanRecord = false;
                builder.Print();
            }
        }

        private void SaveExecute()
        {
            ILoading loading = Global.Ioc<ILoading>();
            loading.Show();

            // SaveTemplate runs off the UI thread; its result is then shown on the UI thread.
            ThreadHelper.CreateThread(() =>
            {
                ResultInfo<bool> result = PageInfo.SaveTemplate(type);

                DispatcherHelper.Invoke(() =>
                {
                    // A cancelled overlay suppresses both the failure and the success prompt,
                    // though the save itself has already run.
                    if (loading.IsCanceled) return;

                    loading.Close();
                    if (!result.IsSucc)
                    {
                        // On failure the message carried by the result is shown for 1000.
                        PromptHelper.Show(result.Msg, 1000);
                        return;
                    }
                    PromptHelper.Show("", 1000);
                });
            });
        }

        private void RefreshExecute()
        {
            // Only the FlowDocument is rebuilt from the edited PageInfo; the settings view in
            // Display stays as it is.
            DispatcherHelper.RunInBackground(new DelegateInfo()
            {
                Name = "刷新打印模板",
                Task = new Action(() => 
                {
                    Document = PageInfo.ToFlowDocument();
                })
            }, true);
        }

        /// <summary>
        /// Public so the preview can pass in the element the user picked: null clears Display, a
        /// PageInfo opens page settings, an InlineInfo opens inline settings, and a BlockInfo opens
        /// a view chosen by its Type.
        /// </summary>
        public void SetDisplay(object value)
        {
            if (value == null)
            {
                Display = null;
                return;
            }

            PageInfo pageInfo = value as PageInfo;
            if (pageInfo != null)
            {
                Display = new View.Print.PrintTemplateSetting.SettingOfPageInfo(pageInfo);
                return;
            }

            InlineInfo inlineInfo = value as InlineInfo;
            if (inlineInfo != null)
            {
                Display = new View.Print.PrintTemplateSetting.SettingOfInline(inlineInfo);
                return;
            }

            BlockInfo blockInfo = value as BlockInfo;
            if (blockInfo != null)
            {
                // A BlockInfo whose Type is none of Line, Paragraph or Table, or any object of
                // another kind, leaves Display unchanged.
                switch (blockInfo.Type)
                {
                    case BlockType.Line:
                        Display = new View.Print.PrintTemplateSetting.SettingOfLine(blockInfo);
                        break;
                    case BlockType.Paragraph:
                        Display = new View.Print.PrintTemplateSetting.SettingOfParagraph(blockInfo);
                        break;
                    case BlockType.Table:
                        Display = new View.Print.PrintTemplateSetting.SettingOfTable(blockInfo);
                        break;
                }
            }
        }

        private void Init()
        {
            // Exactly one sample field is filled, chosen by the same type tests as LoadedExecute.
            if (type == PrinterTemplateType.DaySellDetailReport)
            {
                // The report period runs from midnight today (DateTime.Now.Date) to the current
                // time; the cashier falls back to the user's CodeName when the clerk's name is
                // null.
                ctd = new ConnectTemplateData()
                {
                    Title = "交接班小结",
                    BeginTime = DateTime.Now.Date,
                    EndTime = DateTime.Now,
                    Cashier = Global.Setting.Salesclerk.Name ?? Global.Setting.User.CodeName,
                    ShopName = Global.Setting.User.Shop.Name,
                    Turnover = 12345,
                    CountOfPay = 123,
                    AmountByPaymentMethod = new Dictionary<string, double> { { "现金", 10 } },
                    TotalOfAmountByPaymentMethod = 60,
                    AmountByCoupon = new Dictionary<string, double> { { "积分抵扣", 10 } },
                    TotalOfAmountByCoupon = 60,
                    AmountByRecharge = new Dictionary<string, Tuple<int, double>> { { "现金", new Tuple<int, double>(1, 10) } },
                    TotalOfAmountByRecharge = 140,
                    AmountByRefund = new Dictionary<string, double> { { "现金", 10 } },
                    TotalOfAmountByRefund = 60,
                    CategoryList = new List<CategoryInfo>
                    {
                        new CategoryInfo
                        {
                            // The amounts in this sample are fixed preview values and are not
                            // computed from the items under them.
                            TotalPrice=99,
                            Name="蔬菜",
                            GoodsList=new List<GoodsInfo>()
                            {
                                new GoodsInfo()
                                {
                                    Name="青瓜",
                                    Count=2,
                                    UnitPrice=9,
                                    TotalPrice=18
                                }
                            }
                        }
                    },
                    TotalOfCategory = 48
                };
            } else if (type == PrinterTemplateType.TopUpTicket)
            {
                // Top-up sample; the clerk name falls back to the user's CodeName in the same way
                // as the other samples.
                mtd = new MemberTemplateData()
                {
                    ShopName = Global.Setting.User.Shop.Name,
                    Name = Global.Setting.Salesclerk.Name ?? Global.Setting.User.CodeName,
                    LevelName = "黄金",
                    CardNo = "123456",
                    DealType = "充值",
                    AmountOfBefore = 300,
                    AmountOfAfter = 900,
                    Amount = 300,
                    AmountOfGive = 300,
                    PaymentMethod = "微信支付",
                    OperateTime = DateTime.Now,
                    Note = "充值备注",
                };
            }
            else if (type == PrinterTemplateType.ChangeTableTicket)
            {
                // Table-change sample with fixed table names and note; only the time comes from
                // the clock.
                cttd = new ChangeTableTemplateData()
                {
                    Title = "换台单",
                    ChangedTime = DateTime.Now,
                    OriginalTableName = "A1",
                    TargetTableName = "A2",
                    Note = "少油少辣"
                };
            }
            else
            {
                // Shared sample for every remaining ticket type; the shop name, phone and address
                // come from the current settings so the preview shows the real shop.
                ptd = new PrinterTemplateData()
                {
                    ShopName = Global.Setting.User.Shop.Name,
                    Title = "小票标题",
                    TableNo = "A1",
                    OrderNo = "0000000021",
                    SerialNo = "2019032100001",
                    OrderTime = DateTime.Now,
                    SettleTime = DateTime.Now,
                    Cashier = Global.Setting.Salesclerk.Name ?? Global.Setting.User.CodeName,
                    PersonNum = 2,
                    GoodsList =new List<GoodsInfo>()
                    {
                            new GoodsInfo()
                            {
                                // Count 10 at UnitPrice 12.98 gives 129.8, the figure used for
                                // this line's TotalPrice and for GoodsTatol below.
                                Name =  "青椒牛肉炒火腿",
                                Count = 10,
                                UnitPrice = 12.98,
                                TotalPrice = 129.8,
                                BarCode = "6922868286003",
                                OriginalPrice = 14.5,
                                Coupon = 15.2,
                                ShowCoupon = true,
                            }
                    },
                    GoodsTatolCount = 10,
                    GoodsTatol = 129.8,
                    Tips = new List<string>()
                    {
                        "活动满100元，立减10元"
                    },                
                    OriginalPrice = 145,
                    Coupon = 25.2,
                    WipeZero = 0.8,
                    PaymentMethod = "现金",
                    Change = 21,
                    PaidIn = 150,
                    MemberName = "张三",
                    MemberCardNo = "123456",
                    AvailableAmount = 300,
                    MemberConsumption = 12,
                    Integral = 12,
                    IntegralSum = 300,
                    Phone = Global.Setting.User.Shop.Phone,
                    Note = "不加辣",
                    Address = Global.Setting.User.Shop.FullAddress,
                    Freight = 8,
                    PhoneOfMember = "13088888888",
                    AddressOfMember = "示例市示例区示例街3030号",
                    NumberOfDishes="合计：1份",
                };
            }
        }

        /// <summary>
        /// Bound preview document; Set raises change notification whenever it is replaced.
        /// </summary>
        public System.Windows.Documents.FlowDocument Document
        {
            get { return document; }
            set { this.Set(ref document, value, p => p.Document); }
        }

        /// <summary>
        /// Assigned from the worker thread in LoadedExecute, then read on the UI thread once the
        /// dispatcher runs the update.
        /// </summary>
        public PageInfo PageInfo
        {
            get { return pageInfo; }
            set { this.Set(ref pageInfo, value, p => p.PageInfo); }
        }

        /// <summary>
        /// The settings view chosen by SetDisplay.
        /// </summary>
        public FrameworkElement Display
        {
            get { return display; }
            set { this.Set(ref display, value, p => p.Display); }
        }
    }
}
