/*
 * Replays requests that were recorded offline against the server. Sync reads the current user's
 * HttpQueue rows in OfflineId order and dispatches each one by its Method name to one of three
 * replay methods, passing ParamsJson decoded as a string array. A row is deleted only after its
 * replay succeeds, and the first failure or unknown method stops the run, leaving that row and
 * every later row queued. The UpdateGlobal, ReadDatabase and UpdateDatabase overrides do nothing.
 * The replay methods post the stored payload and then rewrite local SettleOfOrder rows with data
 * refetched from the server.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Common.Synchronize;
using Selvania.DAL;
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveLor.View.Synchronize
{
    /// <summary>
    /// 待处理HTTP请求同步，【讨厌单例、怪癖、封装】
    /// </summary>
    sealed class SyncHttpQueue : SynchronizeListBase<HttpQueue>
    {

        public override ResultInfo<List<HttpQueue>> Sync()
        {
            // Data holds the whole queue as read, even when the run stops early; IsSucc stays
            // false unless every row replays.
            var result = new ResultInfo<List<HttpQueue>>();
            try
            {
                List<HttpQueue> queues = null;

                // This read context is disposed before any network call, and each deletion below
                // opens its own.
                using (var db = new Database())
                    queues = result.Data = db.Set<HttpQueue>().Where(q => q.UserId == Global.Setting.User.UserId).OrderBy(q => q.OfflineId).ToList();

                // Processing is strictly sequential, and stopping at the first failure keeps later
                // rows from replaying ahead of it.
                foreach (var q in queues)
                {
                    var busResult = new ResultInfo<bool>();

                    // A null or empty ParamsJson yields a null array. The replay methods then
                    // throw when they index args[0], and their catch blocks turn that into a
                    // failed result.
                    var paraArray = string.IsNullOrEmpty(q.ParamsJson) ? null : JsonConvert.DeserializeObject<string[]>(q.ParamsJson);

                    switch (q.Method)
                    {
                        case "OperateCateringTableByOperateTypeOffline":
                            busResult = OperateCateringTableByOperateTypeOffline(paraArray);
                            break;
                        case "PlaceOrderWithTableOffline":
                            busResult = PlaceOrderWithTableOffline(paraArray);
                            break;
                        case "SettleOffline":
                            busResult = SettleOffline(paraArray);
                            break;
                        default:
                            // An unrecognised Method aborts the whole run without deleting the
                            // row, so the row stays at the head of the queue.
                            result.Msg = "不存在上传数据的方法";
                            return result;
                    }

                    if (!busResult.IsSucc)
                    {
                        result.Msg = busResult.Msg;
                        return result;
                    }

                    // Each row is deleted right after its own success, so a later failure or
                    // exception does not cause finished rows to replay again.
                    using (var db = new Database())
                        db.Delete<HttpQueue>(q);
                }

                result.IsSucc = true;
                return result;
            }
            catch (Exception e)
            {
                // Any exception, e.g. from JSON decoding or the database, ends the run with its
                // message and IsSucc false.
                AppLogger.Error(e.Message, e);
                result.Msg = e.Message;
                return result;
            }
        }

        public override void UpdateGlobal(List<HttpQueue> list, bool canDelete = false)
        {
            //不做任何操作
        }

        /// <summary>
        /// Always succeeds with an empty list; queued rows are read only inside Sync.
        /// </summary>
        public override ResultInfo<List<HttpQueue>> ReadDatabase()
        {
            return new ResultInfo<List<HttpQueue>> { IsSucc = true, Data = new List<HttpQueue>() };
        }

        /// <summary>
        /// Reports success without writing anything; rows are removed only by Sync.
        /// </summary>
        public override ResultInfo<bool> UpdateDatabase(List<HttpQueue> list, bool canDelete = false)
        {
            return new ResultInfo<bool> { IsSucc = true };
        }


        /// <summary>
        /// args[0] is a serialized OperateCateringTableModel. On a failed server call, the
        /// service's message is kept and a hint that the table may be occupied or already operated
        /// is appended.
        /// </summary>
        public ResultInfo<bool> OperateCateringTableByOperateTypeOffline(params string[] args)
        {
            var result = new ResultInfo<bool>();

            try
            {
                var tableModel = JsonConvert.DeserializeObject<OperateCateringTableModel>(args[0]);

                result = CateringService.OperateCateringTableByOperateType(Global.Setting.Token, tableModel);

                if (!result.IsSucc)
                    result.Msg += "[可能是桌台被占用，或者已被操作]";

                return result;
            }
            catch (Exception e)
            {
                AppLogger.Error(e.Message, e);
                result.Msg = "同步桌台状态期间，应用程序发生异常";
                return result;
            }
        }

        /// <summary>
        /// args[0] is a serialized SettleOfOrder, and args[1] is the OfflineId of the local order
        /// row to overwrite. IsSucc is set as soon as the order is placed, but a failure while
        /// refetching below still returns a message, and the queue row is kept.
        /// </summary>
        public ResultInfo<bool> PlaceOrderWithTableOffline(params string[] args)
        {
            var result = new ResultInfo<bool>();

            try
            {
                var order = JsonConvert.DeserializeObject<SettleOfOrder>(args[0]);

                var placeOrderResult = ProductService.PlaceOrder(Global.Setting.Token, order);

                if (!placeOrderResult.IsSucc)
                {
                    result.Msg = placeOrderResult.Msg;
                    return result;
                }
                else
                    result.IsSucc = true;

                order.SerialNo = placeOrderResult.Data;

                //因为账单的局部相关信息如果与本地一致时就不会下载，得保存一份最新下来才能供OperateCateringTableByOperateType方法进行判断是否更新

                ResultInfo<SettleOfOrder> orderResult = OrderService.GetGuandanmModelByTableId(Global.Setting.Token, order.TableId, order.WithoutListId);

                if (!orderResult.IsSucc)
                {
                    result.Msg = orderResult.Msg;
                    return result;
                }

                // The server copy replaces the posted order. Its Products are flattened into
                // ProductsJson for storage, and OfflineId is restored from args[1] so that
                // db.Update targets the existing local row.
                order = orderResult.Data;
                order.ProductsJson = JsonConvert.SerializeObject(order.Products);

                order.OfflineId = args[1].ToObject<long>();

                using (var db = new Database())
                    db.Update(order);

                return result;
            }
            catch (Exception e)
            {
                AppLogger.Error(e.Message, e);
                result.Msg = "同步离线下单数据期间，应用程序发生异常";
                return result;
            }
        }


        /// <summary>
        /// args[0] is the serialized order and args[1] is the OfflineId of the local row to rewrite
        /// with the settled result. args[2] is the row that receives the anti-settlement copy when
        /// IsAntiSettlement is set.
        /// </summary>
        public ResultInfo<bool> SettleOffline(params string[] args)
        {
            var result = new ResultInfo<bool>();
            try
            {
                var order = JsonConvert.DeserializeObject<SettleOfOrder>(args[0]);

                // When WithoutListId equals a non-zero OfflineId, the WithoutListId from the local
                // SettleOfOrder row with that OfflineId is used instead. First throws if no such
                // row exists, and the catch reports that as a failure.
                if (order.OfflineId != 0 && order.WithoutListId == order.OfflineId)
                {
                    using (var db = new Database())
                    {
                        var settleOfOrder = db.Set<SettleOfOrder>().First(q => q.OfflineId == order.OfflineId);//考虑另外结账修改了，这里触发同步结账队列应该是进行线上结账，因而需要线下的WithoutListId   
                        order.WithoutListId = settleOfOrder.WithoutListId;
                    }
                }

                var settleResult = ProductService.Settle(Global.Setting.Token, order);

                if (!settleResult.IsSucc)
                {
                    result.Msg = settleResult.Msg;
                    return result;
                }
                else
                    result.IsSucc = true;

                order.SerialNo = settleResult.Data;
                order.IsDeleted = false;

                if (order.IsAntiSettlement) //线下修改了账单应该第一时间将订单离线数据反结算
                {
                    // This write goes to the args[2] row before OrderId, IsAntiSettlement and
                    // OfflineId are reassigned below.
                    order.OfflineId = args[2].ToObject<long>();

                    using (var db = new Database())
                        db.Update(order);
                }

                //因为账单的局部相关信息如果与本地一致时就不会下载，得保存一份最新下来才能供OperateCateringTableByOperateType方法进行判断是否更新

                ResultInfo<IntelligentSalesModel> orderResult = IntelligentService.GetIntelligentSalesList(
                    Global.Setting.Token, order.PaymentTypeA, null, 1, null, order.SerialNo);

                if (!orderResult.IsSucc)
                {
                    result.Msg = orderResult.Msg;
                    return result;
                }

                // A successful query that returns RowCount 0 still fails the replay, so the queue
                // row is kept.
                if (orderResult.Data.RowCount == 0)
                {
                    result.Msg = "查询订单失败";
                    return result;
                }

                // Only the first returned row is used; its sv_order_list_id becomes the local
                // OrderId.
                order.OrderId = orderResult.Data.OrderList[0].sv_order_list_id.ToObject<long>();
                order.IsAntiSettlement = false;

                // The final write targets the args[1] row, with IsAntiSettlement already cleared.
                order.OfflineId = args[1].ToObject<long>();

                using (var db = new Database())
                    db.Update(order);

                return result;
            }
            catch (Exception e)
            {
                AppLogger.Error(e.Message, e);
                result.Msg = "同步离线结账数据期间，应用程序发生异常";
                return result;
            }
        }
    }
}
