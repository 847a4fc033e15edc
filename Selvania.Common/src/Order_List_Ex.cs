/*
 * Turns an order into other records through three extension methods. ToWithoutList builds an
 * open-table record and reshapes the order's own product lines in place: it scales discounts, sets
 * prices and totals, and splits catering JSON into flavours and packing charges. The two
 * ToSettleOfOrder overloads build a SettleOfOrder, one from an order_list and one from a report
 * OrderModel. The order_list overload converts each product through ToSettleOfProduct, handing it
 * the settlement being built. The OrderModel overload builds simple product lines itself and reads
 * the shop name from Global.Setting, so those settings must be loaded first.
 */
using Selvania.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Selvania.Common.Extension;

namespace Selvania.Common
{
    /// <summary>
    /// Maps an order_list to an open-table record or a settlement record.
    /// </summary>
    public static class Order_List_Ex
    {
        /// <summary>
        /// A null order gives null. Otherwise the header fields are copied across, and the product
        /// lines are handled only when prlist is present.
        /// </summary>
        public static without_list ToWithoutList(this order_list order)
        {
            if (order == null) return null;
            // order_datetime fills both the open date and wt_datetime. ContinueToAddFood and
            // sv_is_active are set to true whatever the order holds.
            var item = new without_list()
            {
                sv_remark = order.sv_remarks,
                sv_table_id = order.sv_table_id,
                sv_catering_grade = order.sv_catering_grade,
                sv_person_num = order.sv_person_num,
                sv_sys_ordernumber = order.sv_sys_ordernumber,
                sv_table_opendate = order.order_datetime,
                wt_datetime = order.order_datetime,
                wt_nober = order.order_running_id,
                sv_order_list_id = order.order_id,
                sv_without_list_id = order.sv_without_list_id,
                ContinueToAddFood = true,
                sv_is_active = true,
                sv_order_discount =order.order_discount_new ,
                sv_member_discount = order.sv_member_discount,

            };
            // Without products, the record is returned with prlist left unset.
            if (order.prlist == null) return item;

            item.prlist = order.prlist;
            foreach (var p in item.prlist)
            {
                // item.prlist is the same list as order.prlist, so these edits also change the
                // order's products. Each call multiplies product_discount by 10 again, e.g. 0.8
                // becomes 8.
                p.product_discount = p.product_discount * 10;
                // Every product is stamped with the order's table name, running id and
                // without-list id, overwriting whatever the line held before.
                p.sv_catering_grade = order.sv_catering_grade;
                p.wt_nober = order.order_running_id;
                p.sv_without_list_id = order.sv_without_list_id;

                // Return status is copied from order_stutia before the zero-price check below,
                // because that check reads it.
                p.sv_return_status = p.order_stutia;
                // Gifted items and items with return status 2 are priced at zero, so their
                // product_total is zero too.
                if (p.sv_product_is_give || p.sv_return_status== 2) p.product_unitprice = 0;
                // A null product_num counts as 0. For example, unit price 12 and quantity 3 give a
                // total of 36, and a null quantity gives 0.
                p.product_total = p.product_unitprice * p.product_num.GetValueOrDefault();

                // The list is always replaced, so flavours from an earlier call are not kept.
                p.ProductTasteList = new List<OrderProductTasteModel>();

                // The null-conditional makes a missing CateringChargingJson yield null, so neither
                // a null value nor an empty string is parsed.
                if (!string.IsNullOrEmpty(p.CateringChargingJson?.ToString()))
                {
                    // The text must be a JSON array of CateringTasteModel. If it is malformed,
                    // DeserializeObject throws, and any products already handled in this loop stay
                    // changed.
                    List<CateringTasteModel> list = JsonConvert.DeserializeObject<List<CateringTasteModel>>(p.CateringChargingJson.ToString());
                    foreach (var taste in list)
                    {
                        // A box entry is a packing charge, not a flavour. It sets the packing
                        // fields instead of being added to ProductTasteList. If there are several,
                        // the last one's price is kept.
                        if (taste.sv_taste_type == EnumTasteRelationTypeModel.IsBox)
                        {
                            p.sv_is_packing = true;
                            // One price fills both the packing unit price and the packing charges.
                            p.sv_packing_unitprice = p.sv_packing_charges = taste.sv_taste_price;
                        }
                        else
                        {
                            // The taste type enum is stored as its int value.
                            p.ProductTasteList.Add(new OrderProductTasteModel()
                            {
                                product_id = p.product_id,
                                sv_taste_data_name = taste.sv_taste_name,
                                sv_taste_id = taste.sv_taste_id,
                                sv_taste_price = taste.sv_taste_price,
                                sv_taste_data_type = (int)taste.sv_taste_type,
                            });
                        }
                    }
                }
            }
            // The record returned shares its product list with the order, so the caller sees the
            // changes through either object.
            return item;

        }

        /// <summary>
        /// Unlike ToWithoutList, there is no null check, so order must not be null.
        /// </summary>
        public static SettleOfOrder ToSettleOfOrder(this order_list order)
        {
            // Discount fields of zero or less become 1, meaning no discount. Receivable and change
            // take the larger of their two source fields, e.g. 0 and 58 give 58.
            var item = new SettleOfOrder
            {
                NotClearTable = order.NotClearTable,
                IntegralOfDeduction = order.integral,
                WithoutListId = order.sv_without_list_id,

                IsAntiSettlement = order.IsAntiSettlement,

                SerialNoDaily = order.everyday_serialnumber,

                SwitchOfMemberGroup = order.MembershipGradeGroupingIsON,
                SwitchOfRankDemotion = order.rankDemotion,
                SwitchOfAvailableIntegral = order.availableIntegralSwitch, 
                SwitchOfRankPromotion = order.rankPromotionIsON,

                SettleTime = order.order_datetime,
                SerialNo = order.order_running_id,
                AmountOfReceivable = Math.Max(order.order_receivabley, order.sv_order_total_money),
                AmountOfPaid = order.order_receivable,
                PaymentTypeA = order.order_payment,
                PaymentMoneyA = order.order_money,
                PaymentTypeB = order.order_payment2,
                PaymentMoneyB = order.order_money2,
                Change = Math.Max(order.order_change, order.sv_give_change),
                Integral = order.order_integral,
                MemberId = order.user_cardno.ToObject<long>(),
                Creator = order.order_operator,
                Discount = order.order_discount_new > 0 ? order.order_discount_new : 1,//订单折扣
                Authcode = order.authcode,
                Remarks = order.sv_remarks,
                MemberName = string.IsNullOrEmpty(order.sv_mr_name) ? order.recipient_name : order.sv_mr_name,
                GivingType = order.givingtype,
                Deserved = order.deserved,
                WipeZero = order.free_change,
                DiscountOfMember = order.sv_member_discount > 0 ? order.sv_member_discount : 1,//会员折扣
                TableId = order.sv_table_id,
                TableName = order.sv_catering_grade,
                AmountOfCoupon = order.sv_coupon_amount,//优惠券优惠金额
                DiscountOfCoupon = order.sv_coupon_discount > 0 ? order.sv_coupon_discount : 1,
                NumberOfPeople = order.sv_person_num,
                CouponId = order.sv_record_id,
                OrderSource = order.sv_order_source,
                MemberAddress = order.recipient_address,
                MemberPhone = order.recipient_phone,
                ShopName = order.consumeusername,
                UserId = order.user_id,

                OrderId = order.sv_order_list_id,
                SystemNo = order.sv_sys_ordernumber,

            };

            // DateTime.MinValue means no creation date, so OrderTime keeps its default.
            if (order.sv_creation_date != DateTime.MinValue) item.OrderTime = order.sv_creation_date;
            // With no product list, the settlement is returned with only its header fields, and
            // MemberName has already fallen back to recipient_name when sv_mr_name is null or
            // empty.
            if (order.prlist == null) return item;

            foreach (var reItem in order.prlist)
            {
                // Each product is converted with the settlement under construction passed in, so
                // it can read header values such as OrderTime set above. Products must already be
                // a list when item is created, or the Add below fails.
                var spg = reItem.ToSettleOfProduct(item, true);
                // A product with no time or serial number of its own takes the order's.
                if (spg.OrderTime == null) spg.OrderTime = item.OrderTime;
                if (string.IsNullOrEmpty(spg.SerialNo)) spg.SerialNo = item.SerialNo;
                // Products are added in the same order as prlist.
                item.Products.Add(spg);
            }

            // Header discounts were already normalised to 1 when zero or less, so a consumer can
            // multiply by them without special-casing.
            return item;
        }

        /// <summary>
        /// 销售报表的订单转为 <see cref="SettleOfOrder"/>（会员消费记录、补打小票）
        /// </summary>
        public static SettleOfOrder ToSettleOfOrder(this OrderModel order)
        {
            // Unlike the order_list overload, AmountOfPaid here is the sum of both payment amounts
            // (e.g. 50 + 8 = 58), and OrderTime and SettleTime both come from order_datetime. The
            // member details come only from sv_mr_name, sv_mr_mobile and sv_mr_cardno, with no
            // recipient fallback.
            var item = new SettleOfOrder
            {
                OrderId = order.sv_order_list_id,
                WithoutListId = order.sv_without_list_id,
                SerialNo = order.order_running_id,
                OrderTime = order.order_datetime,
                SettleTime = order.order_datetime,
                AmountOfReceivable = Math.Max(order.order_receivable, order.sv_order_total_money),
                AmountOfPaid = order.order_money + order.order_money2,
                PaymentTypeA = order.order_payment,
                PaymentMoneyA = order.order_money,
                PaymentTypeB = order.order_payment2,
                PaymentMoneyB = order.order_money2,
                Change = Math.Max(order.order_change, order.sv_give_change),
                Integral = order.order_integral,
                MemberId = order.user_cardno.ToObject<long>(),
                MemberName = order.sv_mr_name,
                MemberPhone = order.sv_mr_mobile,
                MemberCardNo = order.sv_mr_cardno,
                DiscountOfMember = order.sv_member_discount > 0 ? order.sv_member_discount : 1,
                AmountOfCoupon = order.sv_coupon_amount,
                DiscountOfCoupon = order.sv_coupon_discount > 0 ? order.sv_coupon_discount : 1,
                TableName = order.sv_catering_grade,
                NumberOfPeople = order.sv_person_num,
                Creator = order.order_operator,
                Remarks = order.sv_remarks,
                UserId = order.user_id,
                ShopName = Global.Setting.User.Shop.Name
            };
            // A null product list gives a settlement whose Products hold nothing added here.
            if (order.prlist == null) return item;
            foreach (var line in order.prlist)
            {
                // Lines are built directly, not through ToSettleOfProduct, and carry only the
                // name, quantity and prices. The effective unit price is total divided by
                // quantity, e.g. a total of 27 for 3 items gives 9. A zero quantity falls back to
                // the listed unit price, which avoids dividing by zero.
                item.Products.Add(new SettleOfProduct
                {
                    Product = new Product { Name = line.product_name },
                    QuantityOfBuy = line.product_num,
                    UnitPriceOfOriginal = line.product_unitprice,
                    UnitPriceOfProduct = line.product_num != 0 ? line.product_total / line.product_num : line.product_unitprice,
                    SerialNo = item.SerialNo,
                    OrderTime = item.OrderTime
                });
            }
            // Each product line takes the order's serial number and time, which were set in the
            // header above.
            return item;
        }
    }
}
