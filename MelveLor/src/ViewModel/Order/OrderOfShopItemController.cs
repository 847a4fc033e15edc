/*
 * Represents one in-shop order row. Update stores the SettleOfOrder, raises changes for the
 * computed CanConfirm and CanReceipt flags and picks a status image from StatusOfDelivery. The
 * confirm and receipt commands send the same delivery request on a worker thread and remove the
 * row on success. PrintCommand sends a fixed sequence of slips and labels, plus kitchen slips if
 * the back-office switch is on, and DetailCommand shows the order in a flyout.
 */
using MelveLor.View.Order;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MelveLor.ViewModel.Order
{
    /// <summary>
    /// 店内订单事项控制器
    /// </summary>
    sealed class OrderOfShopItemController : ViewModelBase<OrderOfShopItem>
    {
        public OrderOfShopItemController(SettleOfOrder order)
        {
            // Update runs here so that Order and Image are set as soon as the row exists.
            Update(order);
        }

        /// <summary>
        /// 确认命令
        /// </summary>
        public ICommand ConfirmCommand { private set; get; }

        /// <summary>
        /// 收据命令
        /// </summary>
        public ICommand ReceiptCommand { private set; get; }

        /// <summary>
        /// 打印命令
        /// </summary>
        public ICommand PrintCommand { private set; get; }

        /// <summary>
        /// 详情命令
        /// </summary>
        public ICommand DetailCommand { private set; get; }

        /// <summary>
        /// 初始化命令
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
            ConfirmCommand = new DelegateCommand(obj => ConfirmExecute());
            ReceiptCommand = new DelegateCommand(obj => ReceiptExecute());
            PrintCommand = new DelegateCommand(obj => PrintExecute());
            DetailCommand = new DelegateCommand(obj => DetailExecute());
        }

        private void ConfirmExecute()
        {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                // The request carries the order's WithoutListId and its current StatusOfDelivery.
                var result = OrderService.HandleCateringOrderDeliverGoodsByOrderId(Global.Setting.Token, Order.WithoutListId, Order.StatusOfDelivery);
                DispatcherHelper.Invoke(() =>
                {
                    // A cancelled loading indicator drops the result; otherwise a success removes
                    // this row through AssociatedObject.Remove.
                    if (loading.IsCanceled)
                        return;
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg, 1000);
                    }
                    else
                    {
                        PromptHelper.Show("操作成功", 1000);
                        AssociatedObject.Remove();
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }, System.Threading.ThreadPriority.Normal);
        }

        private void ReceiptExecute()
        {
            // Receipt issues exactly the same request as confirm; only the StatusOfDelivery held
            // by Order differs between the two cases, as CanConfirm and CanReceipt show.
            ConfirmExecute();
        }

        private void PrintExecute()
        {
            // The same template object is printed twice, with its Title changed between the first
            // slip and the delivery slip; each print uses a newly resolved IPrintBuilder.
            var printObj = Order.ToPrinterTemplateDataFromWithoutList(Global.Setting.User.Shop);
            printObj.Title = "外卖单";
            var icnc = Global.Ioc<IPrintBuilder>();
            icnc.PrinterTemplateData = printObj;
            icnc.PrinterTemplateType = PrinterTemplateType.EmployeeOrder;
            icnc.Print();//外卖单
            printObj.Title = "配送单";
            icnc = Global.Ioc<IPrintBuilder>();
            icnc.PrinterTemplateData = printObj;
            icnc.PrinterTemplateType = PrinterTemplateType.AppDeliverOrder;
            icnc.Print();//外卖配送单
            // Each entry pairs label data with its copy count, and labels are sent by IP.
            var dataList = Order.ToLabelTemplateData(Global.Setting.User.Shop, false);
            foreach (var d in dataList)
            {
                icnc = Global.Ioc<IPrintBuilder>();
                icnc.LabelTemplateData = d.Key;
                icnc.PrinterTemplateType = PrinterTemplateType.Tag;
                icnc.Copies = d.Value;
                icnc.ByIp = true;
                icnc.Print();//标签
            }
            // Kitchen printing stops here unless the back-office master switch is enabled, and it
            // counts as off when unset.
            var enabled = Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);//根据后台总开关判断是否厨打
            if (!enabled)
                return;
            var ptdOfKitchen = Order.ToPrinterTemplateDataOfKitchen(false);
            ptdOfKitchen.Title = "外卖厨打总单";
            icnc = Global.Ioc<IPrintBuilder>();
            icnc.PrinterTemplateData = ptdOfKitchen;
            icnc.PrinterTemplateType = PrinterTemplateType.Kitchen;
            icnc.Print();//厨打总单
            // Per-printer detail slips are printed first; the same set is then regrouped by print
            // id for the Sign summaries.
            var ptds = Order.ToPrinterTemplateDataGroupByPrintId(false);
            foreach (var ptd in ptds)
            {
                ptd.Title = "厨打分单";
                icnc = Global.Ioc<IPrintBuilder>();
                icnc.PrinterTemplateData = ptd;
                icnc.PrinterTemplateType = PrinterTemplateType.KitchenDetial;
                icnc.ByIp = true;
                icnc.Print();//厨打分单
            }
            ptds = ptds.ToPrinterTemplateDataGroupByPrintId();
            foreach (var ptd in ptds)
            {
                ptd.Title = "分单总单";
                icnc = Global.Ioc<IPrintBuilder>();
                icnc.PrinterTemplateData = ptd;
                icnc.PrinterTemplateType = PrinterTemplateType.Sign;
                icnc.ByIp = true;
                icnc.Print();//厨打分单总单
            }
        }

        private void DetailExecute()
        {
            var flyout = Global.Ioc<IOrderFlyout>();
            // Builds the flyout from the same template conversion used for the first printed slip.
            flyout.PrinterTemplateData = order.ToPrinterTemplateDataFromWithoutList(Selvania.Common.Global.Setting.User.Shop);
            flyout.Show();
        }

        public void Update(SettleOfOrder order)
        {
            Order = order;
            // CanConfirm and CanReceipt are computed from Order, so their change notifications are
            // raised here explicitly.
            OnPropertyChanged("CanConfirm");
            OnPropertyChanged("CanReceipt");
            // Status 0 shows the waiting-for-confirmation image, 1 the delivering image, and 2 or
            // 4 the completed image; any other status keeps the previous Image, which is null on a
            // new row.
            switch (Order.StatusOfDelivery)
            {
                case 0:
                    Image = PublicResources.ImageOfWaitForConfirm;//待确认
                    break;
                case 1:
                    Image = PublicResources.ImageOfWaitForDeliver;//配送中
                    break;
                case 2:
                case 4:
                    Image = PublicResources.ImageOfCompleted;//已完成
                    break;
            }
        }

        private SettleOfOrder order;

        /// <summary>
        /// 订单信息
        /// </summary>
        public SettleOfOrder Order
        {
            set
            {
                Set(ref order, value, () => Order);
            }
            get
            {
                return order;
            }
        }

        /// <summary>
        /// 可确认（待确认）
        /// </summary>
        public bool CanConfirm
        {
            get { return Order.StatusOfDelivery == 0; }
        }

        /// <summary>
        /// 可送达（配送中）
        /// </summary>
        public bool CanReceipt
        {
            get { return Order.StatusOfDelivery == 1; }
        }

        private System.Windows.Media.Imaging.BitmapImage image;

        public System.Windows.Media.Imaging.BitmapImage Image
        {
            set
            {
                Set(ref image, value, () => Image);
            }
            get
            {
                return image;
            }
        }
    }
}
