/*
 * Lets the user pick an order from a list shown as an overlay layer. Callers set IsAntiSettlement,
 * Type and the Taked and Received callbacks, then call Show. Show loads the orders through
 * LoadOrders, binds them to the list and adds the control to the main layer. Pressing a row's take
 * button closes the layer, then either accepts a pending order and raises Received, or raises
 * Taked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Catering.Views.Order
{
    /// <summary>
    /// OrderPicker.xaml 的交互逻辑
    /// 取单：挂单、反结账单、待接收的订单
    /// </summary>
    public sealed partial class OrderPicker : UserControl, IOrderPicker
    {
        public OrderPicker()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 是否取反结账单
        /// </summary>
        public bool IsAntiSettlement { get; set; }

        /// <summary>
        /// 订单状态：0 未完成（待接收），-1 全部
        /// </summary>
        public int Type { get; set; } = -1;

        /// <summary>
        /// 取单
        /// </summary>
        public Action<SettleOfOrder> Taked { get; set; }

        /// <summary>
        /// 接单（待接收的订单）
        /// </summary>
        public Action<SettleOfOrder> Received { get; set; }

        public void Show()
        {
            txt_title.Text = IsAntiSettlement ? "反结账单" : "取单";
            var result = LoadOrders();
            // On failure the message is shown and the layer is never added, so no Close is needed.
            if (!result.IsSucc)
            {
                PromptHelper.Show(result.Msg, 1000);
                return;
            }
            list_orders.ItemsSource = result.Data;
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }

        /// <summary>
        /// 读取挂单（离线时只有本地的反结账单）
        /// </summary>
        private ResultInfo<List<SettleOfOrder>> LoadOrders()
        {
            var result = new ResultInfo<List<SettleOfOrder>>();
            // Offline, only anti-settlement orders can be listed, and they come from the local
            // store; an ordinary pick fails with a message.
            if (Global.IsOffline)
            {
                if (!IsAntiSettlement)
                {
                    result.Msg = "离线状态下不能取单";
                    return result;
                }
                return OrderService.GetIsAntiSettlementOrders();
            }
            var list = OrderService.GetWithoutList(Global.Setting.Token, IsAntiSettlement, 100, 1, 0, Type);
            if (!list.IsSucc)
            {
                result.Msg = list.Msg;
                return result;
            }
            // Rows come from Item2 of the returned data and are mapped to SettleOfOrder for the
            // list.
            result.Data = list.Data.Item2.Select(q => q.ToSettleOfOrder()).ToList();
            result.IsSucc = true;
            return result;
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Take_Click(object sender, RoutedEventArgs e)
        {
            var order = (sender as FrameworkElement).DataContext as SettleOfOrder;
            if (order == null) return;
            // The layer is closed before any server call, so it is gone even when accepting fails.
            Close();
            // 待接收的订单先接单
            if (Type == 0 && !IsAntiSettlement)
            {
                // If accepting fails, the message is shown and neither callback runs.
                var result = OrderService.OperateCateringMobileOrderByWithOutOrderId(Global.Setting.Token, order.WithoutListId, 0);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg, 1000);
                    return;
                }
                Received?.Invoke(order);
                return;
            }
            Taked?.Invoke(order);
        }
    }
}
