/*
 * Turns a takeout order from the API into print data: ToPrinterTemplateData fills one receipt with
 * header fields, payment and delivery labels and a goods list, while ToLabelTemplateData makes one
 * label per product line with a copy count. Both get the product lines by deserializing the
 * order's detail JSON, and both return early, with no goods or labels, when detail is empty.
 * ToLabelTemplateData also rewrites food_name on the items it deserializes.
 */
using Selvania.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selvania.Common.Extension
{
    public static class TakeOutFoodOrderInfoAPIModelEx
    {
        /// <summary>
        /// 外卖订单数据转打印模板数据
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static PrinterTemplateData ToPrinterTemplateData(this TakeOutFoodOrderInfoAPIModel order)
        {
            if (order == null)
                return null;

            PrinterTemplateData data = new PrinterTemplateData()
            {
                OrderNo = order.order_id.ToString(),
                ShopName = order.poiName,
                MemberName = order.recipientName,
                Phone = order.poiPhone,
                Address = order.poiAddress,
                PhoneOfMember = order.recipientPhone,
                AddressOfMember = order.recipientAddress,
                Note = order.sv_remark,
                PersonNum = order.dinnersNumber,
                Freight = order.shippingFee,
                PaidIn = order.total,
            };

            #region 支付方式
            //支付方式，1.货到付款，其他.在线支付
            switch (order.payType)
            {
                // payType 1 means pay on delivery, so the receipt shows it as unpaid; every other
                // value is treated as paid online.
                case 1:
                    data.PaymentMethod = "货到付款";
                    data.PaymentStatus = "待付款";
                    break;
                default:
                    data.PaymentMethod = "在线支付";
                    data.PaymentStatus = "已付款";
                    break;
            }
            #endregion

            #region 配送方式
            //配送方式，0.商家自配送，1001.美团专送，1002.快送，1003.众包，1004.第三方配送，3001.达达平台
            switch (order.logisticsStatus)
            {
                case 0:
                    data.DeliveryMethod = "自配送";
                    break;
                // These four logistics codes share one delivery label, 1003 gets its own, 0 means
                // the shop delivers, and unknown codes fall to the default.
                case 1001:
                case 1002:
                case 1004:
                case 3001:
                    data.DeliveryMethod = "美团专送";
                    break;
                case 1003:
                    data.DeliveryMethod = "美团配送-众包";
                    break;
                default:
                    data.DeliveryMethod = "其他配送";
                    break;
            }
            #endregion

            #region 订单时间
            DateTime dt;
            // If orderSendTime doesn't parse, OrderTime keeps its default value.
            if (DateTime.TryParse(order.orderSendTime, out dt))
                data.OrderTime = dt;
            #endregion

            if (string.IsNullOrEmpty(order.detail))
                return data;

            List<MeiTuanOrderProductModel> list = JsonConvert.DeserializeObject<List<MeiTuanOrderProductModel>>(order.detail);

            double originalPrice = 0;
            var goodsList = new List<GoodsInfo>();
            foreach (var item in list)
            {
                double total = item.price * item.quantity;
                originalPrice += total;
                GoodsInfo goodsInfo = new GoodsInfo()
                {
                    Name = item.food_name,
                    UnitPrice = item.price,
                    Count = item.quantity,
                    TotalPrice = total,
                };

                goodsList.Add(goodsInfo);
            }

            data.GoodsList = goodsList;
            data.OriginalPrice = originalPrice;
            // Coupon is the amount by which goods plus freight exceed what was paid: goods 30 plus
            // freight 5 against a total of 32 gives a coupon of 3.
            data.Coupon = (originalPrice + data.Freight) - order.total;
            // Counts product lines, not units: lines with quantities 3 and 1 give 2, which
            // NumberOfDishes then shows.
            data.GoodsTatolCount = goodsList.Count();

            data.NumberOfDishes = string.Format("合计：{0}份", data.GoodsTatolCount.ToString());

            return data;
        }

        /// <summary>
        /// 将外卖订单转化为标签数据
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static List<KeyValuePair<LabelTemplateData, int>> ToLabelTemplateData(this TakeOutFoodOrderInfoAPIModel order)
        {
            // Each pair is one label and the number of copies to print of it. Unlike the receipt
            // method, a null order is not handled here.
            List<KeyValuePair<LabelTemplateData, int>> labels = new List<KeyValuePair<LabelTemplateData, int>>();

            // Sources 2 and 3 get a platform name; any other value leaves it null, which
            // string.Format prints as empty, so the shop name ends with empty parentheses.
            string orderSource = null;
            switch (order.sv_order_source)
            {
                case 2:
                    orderSource = "美团";
                    break;
                case 3:
                    orderSource = "饿了么";
                    break;
            }

            if (string.IsNullOrEmpty(order.detail))
                return labels;

            List<MeiTuanOrderProductModel> orderProducts = JsonConvert.DeserializeObject<List<MeiTuanOrderProductModel>>(order.detail);

            // One label per product line; its copy count is the quantity when that is a whole
            // number and 1 otherwise, so 2 prints two copies, 1.5 prints one and 0 prints none.
            for (int i = 0; i < orderProducts.Count; i++)
            {
                MeiTuanOrderProductModel product = orderProducts[i];

                // NumberOfDishes shows the line's position among all lines, so the second of four
                // lines gives 2/4.
                LabelTemplateData dataItem = new LabelTemplateData
                {
                    ShopName = string.Format("{0}({1})", order.poiName, orderSource),

                    //订单号
                    OrderNo = order.order_id.ToString(),

                    //菜单名称
                    Title = product.food_name,

                    //份数/单价（数量/价格）
                    UnitPrice = product.price,
                    Count = product.quantity,
                    TotalPrice = product.price * product.quantity,

                    //份数/总份数 (1/4)
                    NumberOfDishes = string.Format("{0}/{1}", (i + 1).ToString(), orderProducts.Count.ToString())
                };

                // A comma-separated food_property becomes the taste list directly; empty pieces
                // from doubled commas are kept here, unlike in the name-parsing branch.
                if (!string.IsNullOrEmpty(product.food_property))
                {
                    string[] As = product.food_property.Split(new char[] { ',' });

                    dataItem.Taste.AddRange(As);
                }
                else
                {
                    //菜品附加信息解析(如果菜品属性为空就从菜名解析) 括号内的内容就是附件信息
                    string preg = @"\([\u4e00-\u9fa5_a-zA-Z0-9,]+\)";

                    // Each match is a parenthesised group of CJK or ASCII letters, digits,
                    // underscores and commas; a space or other punctuation inside stops the match.
                    var strList = RegexHelper.Search(product.food_name, preg);

                    foreach (var str in strList)
                    {
                        // The group is cut from the name and the deserialized item's food_name is
                        // updated too, so later groups act on the shortened name; Tea(ice,sweet)
                        // gives title Tea with tastes ice and sweet.
                        dataItem.Title = product.food_name = product.food_name.Replace(str, string.Empty);

                        // Strips the enclosing parentheses before splitting, and drops empty
                        // pieces.
                        var items = str.Remove(str.Length - 1, 1).Remove(0, 1).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        dataItem.Taste.AddRange(items);
                    }
                }

                //多份菜，打印多份标签
                labels.Add(new KeyValuePair<LabelTemplateData, int>(
                    dataItem,
                    product.quantity == (int)product.quantity ? (int)product.quantity : 1));
            }

            return labels;
        }
    }
}
