/*
 * Controls one takeout order item. Each action command wraps an OrderService call in Execute.
 * Execute shows a loading window, runs the call on a new thread and handles the result on the UI
 * thread; state-changing actions remove the item from its list on success. Detail and print first
 * load the order synchronously through LoadTemplate. Update swaps in new order data and raises
 * change events for the state flags, which are computed from meituan_status and Platform.
 */
using MelveLor.View.Order;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelveLor.ViewModel.Order
{
    /// <summary>
    /// 外卖平台订单事项控制器（美团、饿了么）
    /// </summary>
    sealed class OrderOfAppItemController : ViewModelBase<OrderOfAppItem>
    {
        public OrderOfAppItemController(OrderListExtendModel order)
        {
            Update(order);
        }

        /// <summary>
        /// 接单命令
        /// </summary>
        public ICommand ConfirmCommand { private set; get; }

        /// <summary>
        /// 拒单、取消订单命令
        /// </summary>
        public ICommand CancelCommand { private set; get; }

        /// <summary>
        /// 自配送发货命令
        /// </summary>
        public ICommand DeliveringCommand { private set; get; }

        /// <summary>
        /// 呼叫平台配送命令
        /// </summary>
        public ICommand DispatchCommand { private set; get; }

        /// <summary>
        /// 众包配送命令（美团）
        /// </summary>
        public ICommand ZbDispatchCommand { private set; get; }

        /// <summary>
        /// 加小费命令（美团众包）
        /// </summary>
        public ICommand TipCommand { private set; get; }

        /// <summary>
        /// 取消配送命令
        /// </summary>
        public ICommand CancelDispatchCommand { private set; get; }

        /// <summary>
        /// 详情命令
        /// </summary>
        public ICommand DetailCommand { private set; get; }

        /// <summary>
        /// 打印命令
        /// </summary>
        public ICommand PrintCommand { private set; get; }

        protected override void InitCommand()
        {
            base.InitCommand();
            // Some calls take the order id as a string and others take it unconverted, so each
            // call's form should be kept as written.
            ConfirmCommand = new DelegateCommand(obj => Execute(() => OrderService.ConfirmOrderByOrderId(Global.Setting.Token, Platform, Order.order_id.ToString()), true));
            CancelCommand = new DelegateCommand(obj => CancelExecute());
            // The delivery person is the clerk's name, or the user's CodeName when the clerk name
            // is null.
            DeliveringCommand = new DelegateCommand(obj => Execute(() => OrderService.DeliveringOrderByOrderId(Global.Setting.Token, Order.order_id.ToString(),
                Global.Setting.Salesclerk.Name ?? Global.Setting.User.CodeName, Global.Setting.User.Shop.Phone, Platform), true));
            // 饿了么呼叫配送不加小费
            DispatchCommand = new DelegateCommand(obj => Execute(() => Platform == EnumTakeOutFoodConfig.EleMe
                ? OrderService.EleMeCallDelivery(Global.Setting.Token, Order.order_id.ToString(), 0)
                : OrderService.DispatchShipByOrderId(Global.Setting.Token, Order.order_id), true));
            ZbDispatchCommand = new DelegateCommand(obj => Execute(() => OrderService.PrepareZbDispatchByOrderId(Global.Setting.Token, Order.order_id, Order.shipping_fee, 0), true));
            TipCommand = new DelegateCommand(obj => TipExecute());
            CancelDispatchCommand = new DelegateCommand(obj => Execute(() => OrderService.CancelDispatchByOrderId(Global.Setting.Token, Order.order_id.ToString(), Platform), true));
            DetailCommand = new DelegateCommand(obj => DetailExecute());
            PrintCommand = new DelegateCommand(obj => PrintExecute());
        }

        private EnumTakeOutFoodConfig Platform
        {
            // Source 3 means EleMe; every other value, including unknown ones, is treated as
            // MeiTuan.
            get { return Order.sv_order_source == 3 ? EnumTakeOutFoodConfig.EleMe : EnumTakeOutFoodConfig.MeiTuan; }
        }

        /// <summary>
        /// 调用外卖平台操作；订单状态变化的操作成功后，订单移出当前页签
        /// </summary>
        private void Execute(Func<ResultInfo<bool>> action, bool remove)
        {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                var result = action();
                // If the user cancelled the loading window, the result is dropped with no prompt
                // and no removal, although the platform call has already run.
                DispatcherHelper.Invoke(() =>
                {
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
                        if (remove) AssociatedObject.Remove();
                    }
                }, DispatcherPriority.Normal);
            });
        }

        private void CancelExecute()
        {
            var input = Global.Ioc<IInputText>();
            input.Label = "取消原因";
            // The cancel reason comes from the text input; an empty string is passed before it.
            input.Confirmed = reason => Execute(() => OrderService.CancelOrderByOrderId(Global.Setting.Token, Platform, Order.order_id.ToString(), "", reason), true);
            input.Show();
        }

        private void TipExecute()
        {
            var number = Global.Ioc<INumberKeypad>();
            number.Title = "小费";
            number.Tips = "请输入小费金额";
            // Only amounts above 0 pass; Msg is set every time but matters only when IsSucc is
            // false.
            number.Verify = val => new ResultInfo<bool> { IsSucc = val > 0, Msg = "请输入大于0的金额" };
            // remove is false, so the order stays in the list after adding a tip.
            number.Confirmed = val => Execute(() => OrderService.UpdateZbDispatchTipByOrderId(Global.Setting.Token, Order.order_id, val), false);
            number.Show();
        }

        /// <summary>
        /// 读取外卖单（详情、打印）
        /// </summary>
        private PrinterTemplateData LoadTemplate()
        {
            // Runs on the calling thread; on failure it shows the message and returns null, which
            // makes detail and print stop.
            var info = OrderService.GetTakeOutFoodAPIInfoByOrderId(Global.Setting.Token, Order.order_id, Order.sv_order_source);
            if (!info.IsSucc)
            {
                PromptHelper.Show(info.Msg, 1000);
                return null;
            }
            return info.Data.ToPrinterTemplateData();
        }

        private void DetailExecute()
        {
            var template = LoadTemplate();
            if (template == null) return;
            var flyout = Global.Ioc<IOrderFlyout>();
            flyout.PrinterTemplateData = template;
            flyout.Show();
        }

        private void PrintExecute()
        {
            var template = LoadTemplate();
            if (template == null) return;
            var platform = Platform == EnumTakeOutFoodConfig.EleMe ? "饿了么" : "美团";
            // One template is printed twice with a different title and a new builder each time;
            // afterwards Title still holds the delivery title.
            template.Title = "外卖单(" + platform + ")";
            var builder = Global.Ioc<IPrintBuilder>();
            builder.PrinterTemplateData = template;
            builder.PrinterTemplateType = PrinterTemplateType.TakeOutSingleForReceipt;
            builder.Print();
            template.Title = "配送单(" + platform + ")";
            builder = Global.Ioc<IPrintBuilder>();
            builder.PrinterTemplateData = template;
            builder.PrinterTemplateType = PrinterTemplateType.TakeOutSingleForDelivery;
            builder.Print();
        }

        public void Update(OrderListExtendModel order)
        {
            Order = order;
            // The flags have no backing fields, so their change events are raised here by name; a
            // new flag must be added to this list.
            foreach (var name in new[] { "IsNew", "IsConfirmed", "IsDelivering", "IsMeiTuanConfirmed", "IsMeiTuanDelivering" })
                OnPropertyChanged(name);
        }

        private OrderListExtendModel order;

        /// <summary>
        /// 订单信息
        /// </summary>
        public OrderListExtendModel Order
        {
            set { Set(ref order, value, () => Order); }
            get { return order; }
        }

        /// <summary>
        /// 待接单：可接单、拒单
        /// </summary>
        public bool IsNew
        {
            // Every flag reads Order without a null check, so Order must be set before bindings
            // read them.
            get { return Order.meituan_status == (int)EnumMeiTuanStatus.PushAPP; }
        }

        /// <summary>
        /// 已接单：可发货、呼叫配送、取消订单
        /// </summary>
        public bool IsConfirmed
        {
            get { return Order.meituan_status == (int)EnumMeiTuanStatus.Confirmed; }
        }

        /// <summary>
        /// 配送中：可取消配送
        /// </summary>
        public bool IsDelivering
        {
            get { return Order.meituan_status == (int)EnumMeiTuanStatus.AlreadyDelivered; }
        }

        /// <summary>
        /// 美团已接单：可众包配送
        /// </summary>
        public bool IsMeiTuanConfirmed
        {
            get { return IsConfirmed && Platform == EnumTakeOutFoodConfig.MeiTuan; }
        }

        /// <summary>
        /// 美团配送中：可加小费
        /// </summary>
        public bool IsMeiTuanDelivering
        {
            get { return IsDelivering && Platform == EnumTakeOutFoodConfig.MeiTuan; }
        }
    }
}
