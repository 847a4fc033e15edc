/*
 * Converts a without_list record into catering models: ToCateringTable gives a table entry in the
 * make-up-orders region with WithoutList status, and ToSettleOfOrder gives a settlement order with
 * its products. ToSettleOfOrder copies header fields, fills defaults for discounts and times, then
 * builds products from prlist, deserializing it from order_product_json_str when prlist is null
 * and storing the result back on the record. Each product is converted by ToSettleOfProduct with
 * the parent order and takes the order's time and serial number when it lacks them.
 */
using Selvania.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selvania.Common.Extension
{
    public static class Without_List_Ex
    {
        public static CateringTable ToCateringTable(this without_list without_list)
        {
            #region CateringTable

            // The table's Name comes from sv_catering_grade, the same field ToSettleOfOrder uses
            // as TableName; RegionId is the QuickOrderType.MakeUpOrders enum value cast to long.
            CateringTable ct = new CateringTable()
            {
                RegionId = (long)QuickOrderType.MakeUpOrders,
                NumberOfPeople = without_list.sv_person_num,
                OpenTime = without_list.sv_table_opendate,
                BeginTime = without_list.wt_datetime,
                Name = without_list.sv_catering_grade,
                WithoutListId = without_list.sv_without_list_id,
                Status = (int)TableStatus.WithoutList
            };

            #endregion

            return ct;
        }

        public static SettleOfOrder ToSettleOfOrder(this without_list without_list)
        {
            #region Order

            // Discounts are multipliers where 1 means none: a stored 0.8 is kept, while 0 or a
            // negative value becomes 1, and the coupon discount starts at 1. IsAntiSettlement is
            // true exactly when wt_state is 3.
            SettleOfOrder order = new SettleOfOrder()
            {
                #region Details

                /// <summary>
                /// 主键索引
                /// </summary>
                SerialNo = without_list.wt_nober,

                WithoutListId = without_list.sv_without_list_id,

                /// <summary>
                /// 后台订单索引
                /// </summary>
                OrderId = without_list.sv_order_list_id.ToObject<long>(),

                /// <summary>
                /// 系统单号
                /// </summary>
                SystemNo = without_list.sv_sys_ordernumber,

                /// <summary>
                /// 后台用户索引
                /// </summary>
                UserId = without_list.user_id,

                /// <summary>
                /// 操作员工
                /// </summary>
                Creator = without_list.wt_operator,

                /// <summary>
                /// 待结账订单的状态，0.已审核，1.已核销，2.已返回，3.已结账。
                /// </summary>
                StatusOfWithoutList = without_list.wt_state,

                /// <summary>
                /// 取消结账
                /// </summary>
                IsAntiSettlement = without_list.wt_state == 3,

                /// <summary>
                /// 会员索引
                /// </summary>
                MemberId = without_list.member_id.ToObject<long>(),

                /// <summary>
                /// 备注
                /// </summary>
                Remarks = without_list.sv_remark,

                /// <summary>
                /// 台台号
                /// </summary>
                TableId = without_list.sv_table_id,

                TableName = without_list.sv_catering_grade,

                /// <summary>
                /// 就餐人数
                /// </summary>
                NumberOfPeople = without_list.sv_person_num,

                /// <summary>
                /// 订单来源
                /// </summary>
                OrderSource = without_list.sv_order_source,

                /// <summary>
                /// 是否加菜
                /// </summary>
                IsAddNew = without_list.ContinueToAddFood,

                /// <summary>
                /// 支付类型,1现金,2银联,3微信,4支付宝,5挂账,6优惠券 7微信支付宝
                /// </summary>
                PaymentType = (int)without_list.sv_payment_type,

                /// <summary>
                /// 是否接单  0待审核 1已审核 2未通过
                /// </summary>
                StatusOfAccept = (int)without_list.sv_mobile_order_is_accept,

                /// <summary>
                /// 付款状态 0.待付款 1.已付款 2.已取消
                /// </summary>
                StatusOfPayment = (int)without_list.sv_shop_payment_status,

                /// <summary>
                /// 配送状态 0.未配送 1.已配送 2.已签收
                /// </summary>
                StatusOfDelivery = without_list.sv_delivery_status,

                /// <summary>
                /// 订单打印状态 0.未打印 1.已打印
                /// </summary>
                StatusOfPrint = without_list.sv_order_print_status,

                /// <summary>
                /// 应收金额
                /// </summary>
                AmountOfReceivable = without_list.sv_order_receivable,

                /// <summary>
                /// 实收金额
                /// </summary>
                AmountOfPaid = without_list.sv_order_actual_money,

                /// <summary>
                /// 所属门店
                /// </summary>
                ShopName = without_list.ThisShopName,

                /// <summary>
                /// 收货人姓名
                /// </summary>
                MemberName = without_list.sv_receipt_name,

                /// <summary>
                /// 收货人电话
                /// </summary>
                MemberPhone = without_list.sv_receipt_phone,

                /// <summary>
                /// 收货人地址
                /// </summary>
                MemberAddress = without_list.sv_receipt_address,

                /// <summary>
                /// 开台时间
                /// </summary>
                TableOpenTime = without_list.sv_table_opendate,

                /// <summary>
                /// 优惠券索引
                /// </summary>
                CouponId = without_list.sv_record_id,

                /// <summary>
                /// 手动单折扣
                /// </summary>
                Discount = without_list.sv_order_discount > 0 ? without_list.sv_order_discount : 1,

                /// <summary>
                /// 会员折扣
                /// </summary>
                DiscountOfMember = without_list.sv_member_discount > 0 ? without_list.sv_member_discount : 1,

                DiscountOfCoupon = 1,

                /// <summary>
                /// 删除
                /// </summary>
                IsDeleted = without_list.sv_is_active,

                #endregion
            };

            // DateTime.MinValue counts as no time and leaves OrderTime and SettleTime at their
            // defaults; otherwise wt_datetime is the order time and, when wt_state is 3, the
            // settle time as well.
            if (without_list.wt_datetime != DateTime.MinValue)
            {
                #region mtime

                order.OrderTime = without_list.wt_datetime;
                if (order.IsAntiSettlement)
                    order.SettleTime = without_list.wt_datetime;

                #endregion
            }

            #endregion

            // Empties Products so the list holds only the lines added below.
            order.Products.Clear();

            // The parsed list is stored on without_list.prlist, so the input record is changed and
            // a later call reuses the list instead of parsing the JSON again.
            if (without_list.prlist == null)
            {
                if (!string.IsNullOrEmpty(without_list.order_product_json_str))
                    without_list.prlist = JsonConvert.DeserializeObject<List<order_product>>(without_list.order_product_json_str);
            }

            // With neither a list nor JSON, the order is returned with no products.
            if (without_list.prlist == null)
                return order;

            #region KitchenOrder

            foreach (order_product op in without_list.prlist)
            {
                SettleOfProduct sop = op.ToSettleOfProduct(order, true);

                // A product missing its own order time or serial number takes the order's value;
                // one that has them keeps its own.
                if (!sop.OrderTime.HasValue)
                    sop.OrderTime = order.OrderTime;

                if (string.IsNullOrEmpty(sop.SerialNo))
                    sop.SerialNo = order.SerialNo;

                // Products are added in prlist order.
                order.Products.Add(sop);
            }

            #endregion

            return order;
        }
    }
}
