/*
 * Maps a takeout order from the API model onto printer template data. Header fields are copied
 * directly, the payment and logistics codes become display labels, and the send time is parsed
 * when it is valid. The JSON detail string is then expanded into goods lines, from which the
 * original price, the discount and the line count are derived.
 */
using Selvania.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selvania.Common
{
    public static class TakeOutFoodOrderInfoAPIModelEx
    {
        public static PrinterTemplateData ToPrinterTemplateData(this TakeOutFoodOrderInfoAPIModel order)
        {
            if (order == null)
                return null;
            var pd = new PrinterTemplateData()
            {
                OrderNo = order.order_id.ToString(),
                ShopName = order.poiName,
                MemberName = order.recipientName,
                Phone = order.recipientPhone,
                Address = order.recipientAddress,
                Note = order.sv_remark,
                PersonNum = order.dinnersNumber,
                Freight = order.shippingFee,
                PaidIn = order.total,
            };
            // A payType of 1 is printed as cash on delivery and unpaid; any other value counts as
            // paid online.
            switch (order.payType)
            {
                case 1:
                    pd.PaymentMethod = "货到付款";
                    pd.PaymentStatus = "待付款";
                    break;
                default:
                    pd.PaymentMethod = "在线支付";
                    pd.PaymentStatus = "已付款";
                    break;
            }

            // A logistics status of 0 means self-delivery, the four grouped codes share one
            // courier label, 1003 is crowdsourced, and any other code gets a generic label.
            switch (order.logisticsStatus)
            {
                case 0:
                    pd.DeliveryMethod = "自配送";
                    break;
                case 1001:
                case 1002:
                case 1004:
                case 3001:
                    pd.DeliveryMethod = "美团专送";
                    break;
                case 1003:
                    pd.DeliveryMethod = "美团配送 - 众包";
                    break;
                default:
                    pd.DeliveryMethod = "其他配送";
                    break;
            }

            DateTime dt;
            // If the send time cannot be parsed, OrderTime keeps its default value.
            if (DateTime.TryParse(order.orderSendTime, out dt))
                pd.OrderTime = dt;

            // Without detail JSON, the goods list, original price, discount and counts stay unset.
            if (string.IsNullOrEmpty(order.detail))
                return pd;

            var goodsList = JsonConvert.DeserializeObject<List<MeiTuanOrderProductModel>>(order.detail);
            var originalPrice = default(decimal);//商品原价（商品销售价格累加）

            var tmpGoodsList = new List<GoodsInfo>();
            foreach (var theGoods in goodsList)
            {
                var totalPrice = theGoods.price * theGoods.quantity;
                originalPrice += totalPrice;//累加商品原价
                tmpGoodsList.Add(new GoodsInfo()
                {
                    Name = theGoods.food_name,
                    UnitPrice = theGoods.price,
                    Count = theGoods.quantity,
                    TotalPrice = totalPrice,
                });
            }
            pd.GoodsList = tmpGoodsList;
            pd.OriginalPrice = originalPrice;
            // Discount is goods plus freight minus the amount paid: goods 2×15 + 1×8 = 38, freight
            // 5 and total 40 give a Coupon of 3.
            pd.Coupon = originalPrice + pd.Freight - order.total; //优惠金额 = 商品原价+配送费 - 实际收入
            pd.GoodsTatolCount = tmpGoodsList.Count;
            // The count is of goods lines, not quantities, so 2 of one dish and 1 of another
            // prints as 2.
            pd.NumberOfDishes = string.Format("合计：{0}份", pd.GoodsTatolCount.ToString());
            return pd;
        }
    }
}
