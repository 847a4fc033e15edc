using MelveLor.View.Order;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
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

        protected override void InitCommand()
        {
            base.InitCommand();
            ConfirmCommand = new DelegateCommand(obj => ConfirmExecute());
        }

        private void ConfirmExecute()
        {
            var loading = Global.Ioc<ILoading>();
            loading.Show();
            var type = Order.sv_order_source == 3 ? EnumTakeOutFoodConfig.EleMe : EnumTakeOutFoodConfig.MeiTuan;
            ThreadHelper.CreateThread(() =>
            {
                var result = OrderService.ConfirmOrderByOrderId(Global.Setting.Token, type, Order.order_id.ToString());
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
                        AssociatedObject.Remove();
                    }
                }, DispatcherPriority.Normal);
            });
        }

        public void Update(OrderListExtendModel order)
        {
            Order = order;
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
    }
}
