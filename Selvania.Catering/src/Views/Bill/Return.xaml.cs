/*
 * Looks up orders by a serial number the user types, lists them, and lets the user return either a
 * whole order or a quantity of one of its lines. Each return asks for its input through an
 * IInputText prompt taken from Global.Ioc. It then calls ProductService.Return and, on success,
 * reruns the serial search so the list shows the orders as they are after the return.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Catering.Views.Bill
{
    /// <summary>
    /// Return.xaml 的交互逻辑
    /// 退货：按流水号找到订单，整单退货或退其中一个商品的数量
    /// </summary>
    public sealed partial class Return : UserControl, IReturnModule
    {
        public Return()
        {
            this.InitializeComponent();
        }

        private void Button_Search_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txt_serial.Text))
            {
                PromptHelper.Show("请输入流水号", 1000);
                return;
            }
            // Searches by the trimmed serial only; when the call fails, the previously bound
            // orders stay in the list.
            var result = IntelligentService.GetIntelligentSalesList(Global.Setting.Token, serial: txt_serial.Text.Trim());
            if (!result.IsSucc)
            {
                PromptHelper.Show(result.Msg, 1000);
                return;
            }
            list_orders.ItemsSource = result.Data.OrderList;
        }

        private void Button_Return_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is expected to be an order row; anything else ends
            // the handler without a prompt.
            var order = (sender as FrameworkElement).DataContext as OrderModel;
            if (order == null) return;
            var input = Global.Ioc<IInputText>();
            input.Label = "退货原因";
            input.Confirmed = cause =>
            {
                // Only the order ID is passed, with no line ID or count, so this call returns the
                // whole order.
                var result = ProductService.Return(Global.Setting.Token, cause, null, order.sv_order_list_id);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg, 1000);
                    return;
                }
                PromptHelper.Show("退货成功", 1000);
                // Reruns the search with whatever is in txt_serial now; if that box was emptied
                // meanwhile, the search only shows its prompt and the old list stays.
                Button_Search_Click(null, null);
            };
            input.Show();
        }

        private void Button_ReturnLine_Click(object sender, RoutedEventArgs e)
        {
            var line = (sender as FrameworkElement).DataContext as SalesModel;
            // The owning order is found by looking through the bound orders for the one whose
            // prlist holds this same line object, so ItemsSource must still be the list from the
            // last search.
            var order = line == null ? null : ((IEnumerable<OrderModel>)list_orders.ItemsSource).FirstOrDefault(q => q.prlist.Contains(line));
            // 商品行没有ID时不退（ID为0即整单退货）
            if (order == null || line.order_list_id == 0) return;
            var input = Global.Ioc<IInputText>();
            input.Label = "退货数量";
            input.Confirmed = text =>
            {
                double count;
                // Non-numeric text, zero or a negative number stops here before any reason is
                // asked; for example "1.5" passes, while "0" and "abc" do not.
                if (!double.TryParse(text, out count) || count <= 0)
                {
                    PromptHelper.Show("退货数量不正确", 1000);
                    return;
                }
                // The reason is asked in a second prompt only after a valid count, so the two
                // inputs always come in this order.
                var cause = Global.Ioc<IInputText>();
                cause.Label = "退货原因";
                cause.Confirmed = text2 =>
                {
                    // Both the order ID and the line ID are sent with the count, so only that line
                    // is returned.
                    var result = ProductService.Return(Global.Setting.Token, text2, null, order.sv_order_list_id, line.order_list_id, count);
                    if (!result.IsSucc)
                    {
                        PromptHelper.Show(result.Msg, 1000);
                        return;
                    }
                    PromptHelper.Show("退货成功", 1000);
                    Button_Search_Click(null, null);
                };
                cause.Show();
            };
            input.Show();
        }
    }
}
