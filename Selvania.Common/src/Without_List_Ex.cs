/*
 * Maps a stored order record into the catering-table model and the settlement-order model.
 * ToSettleOfOrder first fills the order's header fields, such as the member, the discounts and the
 * times. It then loads the order lines from the record's list, or parses them from its JSON
 * string, and converts each line with ToSettleOfProduct, passing the order so that each line can
 * read the member id and member discount. Lines with no time or serial number take the order's
 * own.
 */
namespace Selvania.Common
{
    using Selvania.Model;
    using Selvania.Model.Map;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public static class Without_List_Ex
    {
        public static CateringTable ToCateringTable(this without_list without_list)
        {
            // RegionId -2 and Status 6 are fixed values; every table built here gets them,
            // whatever the record holds.
            return new CateringTable
            {
                RegionId = -2L,
                NumberOfPeople = without_list.sv_person_num,
                BeginTime = new DateTime?(without_list.wt_datetime),
                Name = without_list.sv_catering_grade,
                WithoutListId = without_list.sv_without_list_id,
                Status = 6
            };
        }

        public static SettleOfOrder ToSettleOfOrder(this without_list without_list)
        {
            SettleOfOrder order = new SettleOfOrder
            {
                SerialNo = without_list.wt_nober,
                WithoutListId = without_list.sv_without_list_id,
                OrderId = without_list.sv_order_list_id.ToObject<long>(),
                SystemNo = without_list.sv_sys_ordernumber,
                UserId = without_list.user_id,
                Creator = without_list.wt_operator,
                StatusOfWithoutList = without_list.wt_state,
                IsAntiSettlement = without_list.wt_state == 3,
                MemberId = without_list.member_id.ToObject<long>(),
                Remarks = without_list.sv_remark,
                TableId = without_list.sv_table_id,
                TableName = without_list.sv_catering_grade,
                NumberOfPeople = without_list.sv_person_num,
                OrderSource = without_list.sv_order_source,
                IsAddNew = without_list.ContinueToAddFood,
                PaymentType = (int) without_list.sv_payment_type,
                StatusOfAccept = (int) without_list.sv_mobile_order_is_accept,
                StatusOfPayment = (int) without_list.sv_shop_payment_status,
                StatusOfDelivery = without_list.sv_delivery_status,
                StatusOfPrint = without_list.sv_order_print_status,
                AmountOfReceivable = without_list.sv_order_receivable,
                AmountOfPaid = without_list.sv_order_actual_money,
                ShopName = without_list.ThisShopName,
                MemberName = without_list.sv_receipt_name,
                MemberPhone = without_list.sv_receipt_phone,
                MemberAddress = without_list.sv_receipt_address,
                TableOpenTime = without_list.sv_table_opendate,
                CouponId = without_list.sv_record_id,
                Discount = (without_list.sv_order_discount > 0.0) ? without_list.sv_order_discount : 1.0,
                DiscountOfMember = (without_list.sv_member_discount > 0.0) ? without_list.sv_member_discount : 1.0
            };
            if (without_list.wt_datetime != DateTime.MinValue)
            {
                order.OrderTime = new DateTime?(without_list.wt_datetime);
                if (order.IsAntiSettlement)
                {
                    order.SettleTime = without_list.wt_datetime;
                }
            }
            // The product list is emptied before it is refilled, so an order never holds lines
            // from an earlier pass.
            order.Products.Clear();
            if ((without_list.prlist == null) && !string.IsNullOrEmpty(without_list.order_product_json_str))
            {
                // The parsed lines are stored back onto the record, so a later call reuses them
                // instead of parsing the string again.
                without_list.prlist = JsonConvert.DeserializeObject<List<order_product>>(without_list.order_product_json_str);
            }
            // With no list and no JSON string, the order is returned with no products.
            if (without_list.prlist == null)
            {
                return order;
            }
            foreach (order_product orderProduct in without_list.prlist)
            {
                // The whole order is passed in, and its header fields must already be set, because
                // the line's discount calculation reads MemberId and DiscountOfMember.
                SettleOfProduct product = orderProduct.ToSettleOfProduct(order);
                if (!product.OrderTime.HasValue)
                {
                    product.OrderTime = order.OrderTime;
                }
                if (string.IsNullOrEmpty(product.SerialNo))
                {
                    product.SerialNo = order.SerialNo;
                }
                order.Products.Add(product);
            }
            return order;
        }
    }
}
