/*
 * Connects a Socket.IO client to the configured server and, on each connect, binds handlers for
 * two server events. A broadcast carrying an id is answered with this shop's user_id, sent on an
 * event name built from that id. A takeaway notification serves only as a trigger. When the
 * auto-print setting allows it, the handler fetches the pending print list, loads each order's
 * detail and prints a receipt and a delivery slip for each order on the UI thread. Until
 * InitSocket has run, socket is null and SendSocket returns without sending.
 */
using System;
using System.Collections.Generic;
using Selvania.Interfaces;
using Quobject.SocketIoClientDotNet.Client;
using Selvania.Common.Extension;
using Newtonsoft.Json.Linq;
using Selvania.Common;
using Selvania.DAL;
using Selvania.Model;

namespace Selvania.Retail.Utils
{
    /// <summary>
    /// 零售店的推送通道：连接后按服务端的广播注册本店，收到外卖通知时拉取待打印的外卖单并打印。
    /// 扫码点餐、桌台刷新是餐饮的消息，零售店不订阅。
    /// </summary>
    public sealed class AppSocket : IAppSocket
    {
        public Socket socket;

        public void InitSocket()
        {
            // 连接成功后才订阅服务端事件
            socket = IO.Socket(Global.SocketUrl);
            socket.On(Socket.EVENT_CONNECT, OnConnected);
        }

        public void SendSocket(string msg)
        {
            // 未连接、无事件名或离线时不发送
            if (socket == null || string.IsNullOrEmpty(msg) || Global.IsOffline)
            {
                return;
            }
            // The payload has the same single-field shape as the registration reply in Register.
            var jObject = new JObject { { "user_id", Global.Setting.User.UserId } };
            socket.Emit(msg, jObject);
        }

        private void OnConnected()
        {
            // 每次连接都会进入这里，先移除上次连接时订阅的事件，避免重连后重复处理
            socket.Off("common_alluser");
            socket.Off("common_by_android_refresh_Switch");
            socket.On("common_alluser", Register);
            socket.On("common_by_android_refresh_Switch", OnTakeawayOrderReceived);
        }

        /// <summary>
        /// 服务端广播带一个 id，本店以 "reg_shop_event" + id 回复自己的 user_id 完成注册
        /// </summary>
        private void Register(object obj)
        {
            JObject jObject = obj as JObject;

            if (jObject == null)
            {
                return;
            }

            var jObject2 = new JObject { { "user_id", Global.Setting.User.UserId } };
            // The event name is the prefix plus the broadcast id with no separator, so an id of
            // "7" gives "reg_shop_event7".
            socket.Emit("reg_shop_event" + jObject.GetString("id"), jObject2);
        }

        /// <summary>
        /// 通知只作触发：待打印的外卖单从服务端重新拉取，打印外卖单和配送单
        /// </summary>
        private void OnTakeawayOrderReceived(object obj)
        {
            if (obj == null)
            {
                return;
            }

            // 未设置时默认自动接单打印
            var enbale = Global.Ioc<IUserManager>().GetUserConfigIsEnable("CateringOnlineIsAutoOrderAndPrint", "CateringOnlineIsAutoOrderAndPrint", true);

            if (!enbale)
            {
                return;
            }

            // This fetch and the per-order fetches below run on the thread that delivered the
            // socket event. Only the printing is handed to the UI thread.
            var result = OrderService.GetTakeOutFoodAPIPrintDataByUserId(Global.Setting.Token);

            // An empty list and a failed fetch both end here, so no per-order requests are made.
            if (!result.IsSucc || result.Data.Count == 0)
            {
                return;
            }

            var orderInfos = new List<TakeOutFoodOrderInfoAPIModel>();

            // 单个订单详情取不到时跳过，不影响其他订单
            foreach (var item in result.Data)
            {
                var order = OrderService.GetTakeOutFoodAPIInfoByOrderId(Global.Setting.Token, item.order_id, item.sv_order_source);

                // Orders whose detail fetch fails are left out of orderInfos, so the list can be
                // shorter than result.Data.
                if (order.IsSucc)
                {
                    orderInfos.Add(order.Data);
                }
            }

            if (orderInfos.Count == 0)
            {
                return;
            }

            DispatcherHelper.Invoke(new Action<List<TakeOutFoodOrderInfoAPIModel>>(orders =>
            {
                foreach (var item in orders)
                {
                    var platform = (string)null;

                    // Only sources 2 and 3 get a platform label. Any other value leaves platform
                    // null, and concatenating null gives an empty pair of parentheses in the
                    // title.
                    switch (item.sv_order_source)
                    {
                        case 2:
                            platform = "美团";
                            break;
                        case 3:
                            platform = "饿了么";
                            break;
                    }

                    var template = item.ToPrinterTemplateData();

                    template.Title = "外卖单(" + platform + ")";

                    // A new builder is resolved for each print. The same template object is
                    // reused, and only its Title and the template type change between the two
                    // prints.
                    var printBuilder = Global.Ioc<IPrintBuilder>();

                    printBuilder.PrinterTemplateData = template;
                    printBuilder.PrinterTemplateType = PrinterTemplateType.TakeOutSingleForReceipt;
                    printBuilder.Print();

                    template.Title = "配送单(" + platform + ")";

                    printBuilder = Global.Ioc<IPrintBuilder>();

                    printBuilder.PrinterTemplateData = template;
                    printBuilder.PrinterTemplateType = PrinterTemplateType.TakeOutSingleForDelivery;
                    printBuilder.Print();
                }
            }), orderInfos, System.Windows.Threading.DispatcherPriority.Normal);
        }
    }
}
