/*
 * Extension methods that turn a SettleOfOrder and its product lines into print data (kitchen
 * tickets, customer receipts, labels), into the model objects used to place and settle an order,
 * into a table entry, and into a JSON pickup notice. The two receipt builders run the same
 * per-line pricing pass: each line becomes a GoodsInfo with prices, a coupon, status prefixes and
 * taste suffixes, and 套餐 lines are followed by child entries for their parts. The per-printer
 * kitchen and label builders make one entry per item or package part, carrying that item's
 * printer, and write an "a" placeholder that is replaced with the final item count after the loop.
 * The overload taking a list of templates then merges entries that share a printer IP. The only
 * state read outside the arguments is the global settings, used for the catering flag, the dinner
 * flag and the shop on the notice.
 */
using Selvania.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selvania.Common.Extension
{
    /// <summary>
    /// Stateless helpers; every method builds new result objects from the order passed in, though
    /// the printer-grouping overload also changes the templates it is given.
    /// </summary>
    public static class SettleOfOrderEx
    {
        /// <summary>
        /// Builds the kitchen tickets for a single order line. A 套餐 line gives one ticket per part,
        /// each routed to that part's printer, and then one more ticket for the package itself on
        /// the package's printer. Any other line gives exactly one ticket.
        /// </summary>
        public static List<PrinterTemplateData> ToPrinterTemplateDataOfKitchen(this SettleOfOrder order, SettleOfProduct product)
        {
            List<PrinterTemplateData> result = new List<PrinterTemplateData>();
            // A null order, a null line, a line with no product or a product whose OnlineId is 0
            // returns an empty list, so callers can add the result without a null check.
            if (order == null || product == null || product.Product == null || product.Product.OnlineId == 0) return result;
            Product p = product.Product;
            // Only 套餐 lines expand into part tickets; all other product types skip the loop and
            // get only the single ticket built below.
            if (p.ProductType == EnumProductType.套餐.GetHashCode())
            {
                for (int i = 0; i < product.PackageProducts.Count; i++)
                {
                    SettleOfProduct subProduct = product.PackageProducts[i];
                    Product p2 = subProduct.Product;
                    // Each part ticket shows its position within the package, so the second of
                    // three parts prints "合计：1/1-(套)2/3". The printer fields come from the part's
                    // product, not from the package.
                    PrinterTemplateData printerTemplateData = new PrinterTemplateData
                    {
                        OrderNo = order.SerialNo,
                        SerialNo = order.SerialNoDaily,
                        OrderTime = order.OrderTime,
                        Note = product.Remarks,
                        TableNo = order.TableName,
                        NumberOfDishes = string.Format("合计：1/1-(套){0}/{1}", (i + 1).ToString(), product.PackageProducts.Count.ToString()),
                        PrinterId = p2.PrinterId,
                        PrinterIp = p2.PrinterIp,
                        PrinterPort = p2.PrinterPort
                    };
                    GoodsInfo goodsInfo2 = new GoodsInfo();
                    // The part's quantity is scaled by the package quantity: a part bought twice
                    // per package, in a package ordered three times, prints a count of 6.
                    goodsInfo2.Count = subProduct.QuantityOfBuy * product.QuantityOfBuy;
                    // The name starts with "套-" followed by the part name and optional unit. Later
                    // prefixes are inserted at position 0, so the last insert ends up first: a
                    // returned gift part reads "退-赠-套-Name".
                    StringBuilder stringBuilder2 = new StringBuilder("套-" + p2.Name);
                    if (!string.IsNullOrEmpty(p2.NameOfUnit))
                        stringBuilder2.Append("(" + p2.NameOfUnit + ")");
                    // The gift, return, call-up and unpack markers are all read from the package
                    // line, so every part ticket carries its package's state; only the tastes
                    // below come from the part itself.
                    if (product.IsGift)
                        stringBuilder2.Insert(0, "赠-");
                    // A line counts as returned when either its settle status is 已退菜 or its return
                    // status is 退菜; both flags are checked because they are kept in separate
                    // fields.
                    if (product.Status == EnumSettleStatusOfOrderProduct.已退菜.GetHashCode() || product.StatusOfReturn == EnumSettleReturnStatusOfOrderProduct.退菜.GetHashCode())
                        stringBuilder2.Insert(0, "退-");
                    if (product.StatusOfCallUp == EnumCallUpStatusOfOrderProduct.等叫.GetHashCode())
                        stringBuilder2.Append("(等叫)");
                    if (product.IsUnpack)
                        stringBuilder2.Append("(打包)");


                    // Each taste of the part is added by name only, in parentheses; taste prices
                    // do not appear on kitchen tickets.
                    foreach (Taste t in subProduct.Tastes)
                    {
                        stringBuilder2.Append("(" + t.Name + ")");
                    }
                    goodsInfo2.Name = stringBuilder2.ToString();
                    printerTemplateData.GoodsList = new List<GoodsInfo> { goodsInfo2 };
                    result.Add(printerTemplateData);
                }
            }
            // This ticket is added for every line that passed the guard, including 套餐 lines after
            // their part tickets, and always shows the fixed count "合计：1/1".
            PrinterTemplateData printerTemplateData2 = new PrinterTemplateData
            {
                OrderNo = order.SerialNo,
                SerialNo = order.SerialNoDaily,
                OrderTime = order.OrderTime,
                Note = product.Remarks,
                TableNo = order.TableName,
                NumberOfDishes = "合计：1/1",
                PrinterId = p.PrinterId,
                PrinterIp = p.PrinterIp,
                PrinterPort = p.PrinterPort
            };
            GoodsInfo goodsInfo = new GoodsInfo();
            // Unlike the part tickets, the count here is the line quantity itself, with no
            // multiplication.
            goodsInfo.Count = product.QuantityOfBuy;
            // The same marker rules as for parts apply, except there is no "套-" prefix, so a
            // returned gift reads "退-赠-Name(unit)".
            StringBuilder stringBuilder = new StringBuilder(p.Name);
            if (!string.IsNullOrEmpty(p.NameOfUnit))
                stringBuilder.Append("(" + p.NameOfUnit + ")");
            if (product.IsGift)
                stringBuilder.Insert(0, "赠-");
            if (product.Status == EnumSettleStatusOfOrderProduct.已退菜.GetHashCode() || product.StatusOfReturn == EnumSettleReturnStatusOfOrderProduct.退菜.GetHashCode())
                stringBuilder.Insert(0, "退-");
            if (product.StatusOfCallUp == EnumCallUpStatusOfOrderProduct.等叫.GetHashCode())
                stringBuilder.Append("(等叫)");
            if (product.IsUnpack)
                stringBuilder.Append("(打包)");


            // Tastes come from the line itself and are printed by name only.
            foreach (Taste t in product.Tastes)
            {
                stringBuilder.Append("(" + t.Name + ")");
            }
            goodsInfo.Name = stringBuilder.ToString();

            printerTemplateData2.GoodsList = new List<GoodsInfo> { goodsInfo };

            result.Add(printerTemplateData2);

            return result;
        }

        /// <summary>
        /// Builds the customer receipt for a settled order. Shop contact details and member card
        /// and balance figures are filled only when shop and member are passed; line items,
        /// discount notes and totals come from the order alone.
        /// </summary>
        public static PrinterTemplateData ToPrinterTemplateDataFromOrderList(this SettleOfOrder order, Shop shop = null, Member member = null)
        {
            // An empty member name prints as "散客", and when the creator equals the user id the
            // cashier prints as "管理员" instead of the creator value.
            PrinterTemplateData printerTemplateData = new PrinterTemplateData
            {
                OrderNo = order.SerialNo,
                SerialNo = order.SerialNoDaily,
                OrderTime = order.OrderTime,
                SettleTime = order.SettleTime,
                ShopName = order.ShopName,
                MemberName = string.IsNullOrEmpty(order.MemberName) ? "散客" : order.MemberName,
                PhoneOfMember = order.MemberPhone,
                AddressOfMember = order.MemberAddress,
                Note = order.Remarks,
                PersonNum = order.NumberOfPeople,
                OriginalPrice = order.AmountOfReceivable,
                PaidIn = order.AmountOfPaid,
                Change = order.Change,
                Coupon = order.CouponOfOrder,
                TableNo = order.TableName,
                Cashier = (order.Creator == order.UserId ? "管理员" : order.Creator),
                WipeZero = order.WipeZero,
                Tips = order.Tips
            };
            // When the order time is missing or MinValue, the settle time is used instead,
            // provided that one is not MinValue itself.
            if ((printerTemplateData.OrderTime == null || printerTemplateData.OrderTime == DateTime.MinValue) && printerTemplateData.SettleTime != DateTime.MinValue)
                printerTemplateData.OrderTime = printerTemplateData.SettleTime;
            if (shop != null)
            {
                printerTemplateData.Phone = shop.Phone;
                printerTemplateData.Address = shop.FullAddress;
            }
            // Points are filled only for orders tied to a member id; the card, point total and
            // balance lines also need the member object.
            if (order.MemberId != 0)
            {
                printerTemplateData.Integral = order.Integral;
                if (member != null)
                {
                    printerTemplateData.MemberCardNo = member.CardNo;
                    // The point total is what remains after this order: available minus deducted
                    // plus earned, so 100 available, 20 deducted and 5 earned prints 85.
                    printerTemplateData.IntegralSum = member.IntegralAvailable - order.IntegralOfDeduction + order.Integral;
                    // Only one stored-value payment is counted: the first slot if it is "储值卡" with
                    // a positive amount, otherwise the second slot under the same test. If neither
                    // matches, MemberConsumption is not assigned here.
                    if (order.PaymentMoneyA > 0 && order.PaymentTypeA == "储值卡")
                        printerTemplateData.MemberConsumption = order.PaymentMoneyA;
                    else if (order.PaymentMoneyB > 0 && order.PaymentTypeB == "储值卡")
                        printerTemplateData.MemberConsumption = order.PaymentMoneyB;
                    // The remaining balance is the member's balance minus the stored-value amount
                    // just taken, e.g. a balance of 200 with 50 paid by card prints 150.
                    printerTemplateData.AvailableAmount = member.Balance - printerTemplateData.MemberConsumption;
                }
            }
            List<string> list = new List<string>();
            // Discounts are stored as fractions and shown in tenths, and only values strictly
            // between 0 and 1 count: 0.9 member and 0.85 order discounts print "9会员折+8.5折"; 0 or 1
            // add nothing.
            if (order.DiscountOfMember > 0 && order.DiscountOfMember < 1)
                list.Add((order.DiscountOfMember * 10).ToString("0.##") + "会员折");
            if (order.Discount > 0 && order.Discount < 1)
                list.Add((order.Discount * 10).ToString("0.##") + "折");
            if (list.Count > 0)
                printerTemplateData.DiscountType = string.Join("+", list);
            List<string> list2 = new List<string>();
            // With both payment slots positive, each payment type is followed by its amount, e.g.
            // "TypeA(50)+TypeB(30.5)". With one slot, only its type name is shown; with neither,
            // PaymentMethod becomes an empty string.
            if (order.PaymentMoneyA > 0)
            {
                string s = order.PaymentTypeA;
                if (order.PaymentMoneyB > 0)
                    s += string.Format("({0})", order.PaymentMoneyA.ToString("0.##"));
                list2.Add(s);
            }
            if (order.PaymentMoneyB > 0)
            {
                string s = order.PaymentTypeB;
                if (order.PaymentMoneyA > 0)
                    s += string.Format("({0})", order.PaymentMoneyB.ToString("0.##"));
                list2.Add(s);
            }
            printerTemplateData.PaymentMethod = string.Join("+", list2);
            // This builder always marks the receipt as paid, whatever the order's payment status
            // field holds.
            printerTemplateData.PaymentStatus = "已付款";
            // The candidates for a shared discount are lines that are not gifts, not returned by
            // either status flag, and have a non-zero OnlineId.
            IEnumerable<SettleOfProduct> source = from q in order.Products
                                                  where !q.IsGift && q.Status != EnumSettleStatusOfOrderProduct.已退菜.GetHashCode() && q.StatusOfReturn != EnumSettleReturnStatusOfOrderProduct.退菜.GetHashCode() && q.Product.OnlineId != 0
                                                  select q;
            // For member orders, found by id or by card number, lines that are flagged
            // member-priced with a non-zero member price are also removed, because their price
            // does not follow the order discount.
            bool flag = order.MemberId != 0 || !string.IsNullOrEmpty(order.MemberCardNo);
            if (flag)
                source = from q in source
                         where !q.IsMemberPrice || q.Product.UnitPriceOfMember == null || q.Product.UnitPriceOfMember.Value == 0
                         select q;
            List<double> list3 = (from q in source
                                  select q.Discount).ToList();
            // A shared discount is detected when more than one candidate remains, the first
            // discount is positive and not 1, and all discounts are equal. For example [0.8, 0.8,
            // 0.8] qualifies and prints "折扣(80%)"; a single line at 0.8 or a mix of 0.8 and 0.9
            // does not.
            bool flag2 = list3.Count > 1 && list3[0] > 0 && list3[0] != 1 && list3.Distinct().Count() == 1;
            StringBuilder stringBuilder = new StringBuilder();
            if (flag2)
                stringBuilder.Append("折扣(" + (list3[0] * 100).ToString("0.#") + "%)");
            // num holds amounts that are not reduced by the shared discount (member-priced lines,
            // OnlineId 0 lines, taste and add-price surcharges); num2 holds original prices that
            // are. The discounted total printed later is num2 × discount + num.
            double num = 0;
            double num2 = 0;
            List<GoodsInfo> list4 = new List<GoodsInfo>();
            // Dish count: a 称重 line adds its quantity cut down to an integer (2.7 adds 2), every
            // other line adds 1 whatever its quantity.
            int num3 = 0;
            foreach (SettleOfProduct settleOfProduct in order.Products)
            {
                Product product = settleOfProduct.Product;
                // The undiscounted unit price includes taste and add-price. With 20 + 2 + 0 at
                // quantity 3, the line is worth 66; if sales total 60, the coupon is 6 and
                // ShowCoupon is true.
                double num4 = settleOfProduct.OriginalPriceOfProduct + settleOfProduct.UnitPriceOfTaste + settleOfProduct.UnitPriceOfAddPrice;
                double num5 = num4 * settleOfProduct.QuantityOfBuy;
                GoodsInfo goodsInfo = new GoodsInfo
                {
                    UnitPrice = settleOfProduct.UnitPriceOfSales,
                    Count = settleOfProduct.QuantityOfBuy,
                    TotalPrice = settleOfProduct.TotalOfSales,
                    BarCode = product.BarCode,
                    OriginalPrice = num4,
                    Coupon = num5 - settleOfProduct.TotalOfSales,
                    ShowCoupon = (num5 > settleOfProduct.TotalOfSales)
                };
                // Under a shared discount each line shows its undiscounted price with no coupon;
                // the discount is then reported once, in the tips line added at the end.
                if (flag2)
                {
                    goodsInfo.UnitPrice = num4;
                    goodsInfo.TotalPrice = (settleOfProduct.IsGift ? 0 : num5);
                    goodsInfo.Coupon = 0;
                    goodsInfo.ShowCoupon = false;
                }
                num3 += ((product.PricingMethod == EnumPricingMethod.称重.GetHashCode()) ? ((int)settleOfProduct.QuantityOfBuy) : 1);
                StringBuilder stringBuilder2 = new StringBuilder(product.Name);
                if (!string.IsNullOrEmpty(product.NameOfUnit))
                    stringBuilder2.Append("(" + product.NameOfUnit + ")");
                // Prefixes are inserted at position 0 in the order 套-, 赠-, 退-, so a returned
                // package given as a gift reads "退-赠-套-Name(unit)".
                if (product.ProductType == EnumProductType.套餐.GetHashCode())
                    stringBuilder2.Insert(0, "套-");
                // A gift line prints a total of 0 and the 已赠菜 status. If it was also returned, the
                // next block overwrites the status with 已退菜.
                if (settleOfProduct.IsGift)
                {
                    stringBuilder2.Insert(0, "赠-");
                    goodsInfo.TotalPrice = 0;
                    goodsInfo.Status = EnumSettleStatusOfOrderProduct.已赠菜.GetHashCode();
                    goodsInfo.ShowCoupon = false;
                }
                if (settleOfProduct.Status == EnumSettleStatusOfOrderProduct.已退菜.GetHashCode() || settleOfProduct.StatusOfReturn == EnumSettleReturnStatusOfOrderProduct.退菜.GetHashCode())
                {
                    stringBuilder2.Insert(0, "退-");
                    goodsInfo.TotalPrice = 0;
                    goodsInfo.Status = EnumSettleStatusOfOrderProduct.已退菜.GetHashCode();
                    goodsInfo.ShowCoupon = false;
                }
                // The call-up marker is tested against the literal 1 here, whereas the kitchen
                // builders test the 等叫 enum value.
                if (settleOfProduct.StatusOfCallUp == 1)
                    stringBuilder2.Append("(等叫)");
                // Each taste is written as "(name)" or, with a non-zero price, "(name￥price)"; the
                // "￥0.##" format turns 3.5 into "￥3.5" and 3 into "￥3".
                foreach (Taste currentTaste2 in settleOfProduct.Tastes)
                {
                    StringBuilder stringBuilder3 = new StringBuilder(currentTaste2.Name);
                    if (currentTaste2.Price != 0)
                        stringBuilder3.Append(currentTaste2.Price.ToString("￥0.##"));
                    stringBuilder3.Insert(0, '(');
                    stringBuilder3.Append(')');
                    stringBuilder2.Append(stringBuilder3);
                }
                // This branch is taken when the line is flagged as member-priced and the product
                // has a member price set, or when the order has a member (by id or by card number)
                // and the product has a non-zero member price. Such lines count toward num, not
                // toward the discounted sum.
                if ((settleOfProduct.IsMemberPrice && product.UnitPriceOfMember != null) || ((order.MemberId != 0 || !string.IsNullOrEmpty(order.MemberCardNo)) && product.UnitPriceOfMember != null && product.UnitPriceOfMember.Value != 0))
                {
                    // The coupon is the drop from original to member price times quantity: 30
                    // versus 25 at quantity 2 gives 10. Taste and add-price are then added back to
                    // form the unit price.
                    stringBuilder2.Append("(会员价￥" + product.UnitPriceOfMember.Value.ToString("0.##") + ")");
                    goodsInfo.Coupon = (settleOfProduct.OriginalPriceOfProduct - product.UnitPriceOfMember.Value) * settleOfProduct.QuantityOfBuy;
                    goodsInfo.ShowCoupon = (goodsInfo.Coupon > 0);
                    goodsInfo.UnitPrice = product.UnitPriceOfMember.Value + settleOfProduct.UnitPriceOfTaste + settleOfProduct.UnitPriceOfAddPrice;
                    // A gift keeps its total of 0; any other member-priced line gets member unit
                    // price times quantity as its total.
                    if (!settleOfProduct.IsGift)
                        goodsInfo.TotalPrice = goodsInfo.UnitPrice * settleOfProduct.QuantityOfBuy;
                    num += goodsInfo.TotalPrice;
                }
                else if (product.OnlineId == 0)
                {
                    // Lines with OnlineId 0 add their printed total unchanged, outside the shared
                    // discount.
                    num += goodsInfo.TotalPrice;
                }
                else if (goodsInfo.TotalPrice > 0)
                {
                    // Only lines still carrying a positive total reach this branch, so gifts and
                    // returns are left out. Their original price goes into the discountable sum,
                    // while surcharges go into num undiscounted.
                    num2 += settleOfProduct.UnitPriceOfOriginal * settleOfProduct.QuantityOfBuy;
                    num += (settleOfProduct.UnitPriceOfTaste + settleOfProduct.UnitPriceOfAddPrice) * settleOfProduct.QuantityOfBuy;
                }
                goodsInfo.Name = stringBuilder2.ToString();
                list4.Add(goodsInfo);
                // 套餐 lines are followed by one child entry per part, marked IsChild, with the
                // part's own sales price and quantity; children get no TotalPrice here.
                if (product.ProductType == EnumProductType.套餐.GetHashCode())
                {
                    foreach (SettleOfProduct settleOfProduct2 in settleOfProduct.PackageProducts)
                    {
                        Product product2 = settleOfProduct2.Product;
                        goodsInfo = new GoodsInfo
                        {
                            UnitPrice = settleOfProduct2.UnitPriceOfSales,
                            Count = settleOfProduct2.QuantityOfBuy,
                            IsChild = true
                        };
                        // Child names begin with "*" to set them apart from the package entry
                        // above them.
                        stringBuilder2 = new StringBuilder("*" + product2.Name);
                        if (!string.IsNullOrEmpty(product2.NameOfUnit))
                            stringBuilder2.Append("(" + product2.NameOfUnit + ")");
                        foreach (Taste currentTaste3 in settleOfProduct2.Tastes)
                        {
                            StringBuilder stringBuilder4 = new StringBuilder(currentTaste3.Name);
                            // Child taste prices are written as "￥" followed by the "0.##" amount,
                            // which gives the same text as the format used for parent lines.
                            if (currentTaste3.Price != 0)
                                stringBuilder4.Append("￥" + currentTaste3.Price.ToString("0.##"));
                            stringBuilder4.Insert(0, '(');
                            stringBuilder4.Append(')');
                            stringBuilder2.Append(stringBuilder4);
                        }
                        // A part's add-price appears only when it is positive, e.g. "(加价￥2)".
                        if (settleOfProduct2.UnitPriceOfAddPrice > 0)
 stringBuilder2.Append("(加价￥" + settleOfProduct2.UnitPriceOfAddPrice.ToString("0.##") + ")");
                        goodsInfo.Name = stringBuilder2.ToString();
                        list4.Add(goodsInfo);
                    }
                }
            }
            printerTemplateData.GoodsList = list4;
            printerTemplateData.GoodsTatolCount = num3;
            // The goods total sums TotalPrice over every entry in the list, including child
            // entries.
            printerTemplateData.GoodsTatol = printerTemplateData.GoodsList.Sum((GoodsInfo q) => q.TotalPrice);
            // The dish count line shows the same count as GoodsTatolCount, e.g. "合计：5份".
            printerTemplateData.NumberOfDishes = string.Format("合计：{0}份", num3.ToString());
            if (flag2)
            {
                // Example: num2 100, a shared discount of 0.8 and num 6 give "折扣(80%)，折后：86".
                stringBuilder.Append("，折后：" + (num2 * list3[0] + num).ToString("0.##"));
                string item = stringBuilder.ToString();
                // The tip goes first in the list and is skipped when the same text is already
                // present, so building the receipt again does not add it twice.
                if (!printerTemplateData.Tips.Contains(item))
                    printerTemplateData.Tips.Insert(0, item);
            }
            return printerTemplateData;
        }
        /// <summary>
        /// Builds the receipt for an unsettled order list; a null order returns null. Unlike the
        /// settled receipt it prints the raw member name and creator, sets delivery method and
        /// order status, and takes the coupon as receivable minus paid. It fills no member balance
        /// or discount-type fields.
        /// </summary>
        public static PrinterTemplateData ToPrinterTemplateDataFromWithoutList(this SettleOfOrder order, Shop shop = null)
        {
            if (order == null) return null;
            PrinterTemplateData printerTemplateData = new PrinterTemplateData
            {
                SerialNo = order.SerialNoDaily,
                OrderNo = order.SerialNo,
                OrderTime = order.OrderTime,
                SettleTime = order.SettleTime,
                DeliveryMethod = order.DeliveryMethod,
                ShopName = order.ShopName,
                MemberName = order.MemberName,
                PhoneOfMember = order.MemberPhone,
                AddressOfMember = order.MemberAddress,
                Note = order.Remarks,
                PersonNum = order.NumberOfPeople,
                OriginalPrice = order.AmountOfReceivable,
                PaidIn = order.AmountOfPaid,
                Coupon = order.AmountOfReceivable - order.AmountOfPaid,
                TableNo = order.TableName,
                Cashier = order.Creator,
                WipeZero = order.WipeZero,
                Tips = order.Tips
            };
            // As on the settled receipt, a missing or MinValue order time falls back to the settle
            // time when that is set.
            if ((printerTemplateData.OrderTime == null || printerTemplateData.OrderTime == DateTime.MinValue) && printerTemplateData.SettleTime != DateTime.MinValue)
                printerTemplateData.OrderTime = printerTemplateData.SettleTime;
            if (shop != null)
            {
                printerTemplateData.Phone = shop.Phone;
                printerTemplateData.Address = shop.FullAddress;
            }
            // PaymentType codes 0 to 3 map to fixed labels; any other code leaves PaymentMethod
            // unassigned.
            switch (order.PaymentType)
            {
                case 0:
                    printerTemplateData.PaymentMethod = "前台支付";
                    break;
                case 1:
                    printerTemplateData.PaymentMethod = "微信支付";
                    break;
                case 2:
                    printerTemplateData.PaymentMethod = "储值卡支付";
                    break;
                case 3:
                    printerTemplateData.PaymentMethod = "其它方式支付";
                    break;
            }
            // Payment status codes 0 to 2 map to labels; any other value leaves PaymentStatus
            // unassigned.
            switch (order.StatusOfPayment)
            {
                case 0:
                    printerTemplateData.PaymentStatus = "待付款";
                    break;
                case 1:
                    printerTemplateData.PaymentStatus = "已付款";
                    break;
                case 2:
                    printerTemplateData.PaymentStatus = "已取消";
                    break;
            }
            // A printed status of 2 takes precedence. Otherwise, only orders with source 1 and
            // payment type 0 show an accept status, from codes 0 to 3.
            if (order.StatusOfPrint == 2)
            {
                printerTemplateData.OrderStatus = "已打印";
            }
            else if (order.OrderSource == 1 && order.PaymentType == 0)
            {
                switch (order.StatusOfAccept)
                {
                    case 0:
                        printerTemplateData.OrderStatus = "待接单";
                        break;
                    case 1:
                        printerTemplateData.OrderStatus = "已接单";
                        break;
                    case 2:
                        printerTemplateData.OrderStatus = "已拒单";
                        break;
                    case 3:
                        printerTemplateData.OrderStatus = "已取消";
                        break;
                }
            }
            // The shared-discount check below uses the same line filter and the same rule as the
            // settled receipt: unreturned, non-gift lines with a non-zero OnlineId.
            IEnumerable<SettleOfProduct> source = from q in order.Products
                                                  where !q.IsGift && q.Status != EnumSettleStatusOfOrderProduct.已退菜.GetHashCode() && q.StatusOfReturn != EnumSettleReturnStatusOfOrderProduct.退菜.GetHashCode() && q.Product.OnlineId != 0
                                                  select q;
            bool flag = order.MemberId != 0 || !string.IsNullOrEmpty(order.MemberCardNo);
            if (flag)
                source = from q in source
                         where !q.IsMemberPrice || q.Product.UnitPriceOfMember == null || q.Product.UnitPriceOfMember.Value == 0
                         select q;
            List<double> list = (from q in source
                                 select q.Discount).ToList();
            // For example, three remaining lines all at 0.9 set flag2 and print "折扣(90%)"; a first
            // discount of 0 or 1 never does.
            bool flag2 = list.Count > 1 && list[0] > 0 && list[0] != 1 && list.Distinct().Count() == 1;
            StringBuilder stringBuilder = new StringBuilder();
            if (flag2)
                stringBuilder.Append("折扣(" + (list[0] * 100).ToString("0.#") + "%)");
            // num and num2 play the same roles as on the settled receipt, so the discounted total
            // is num2 × discount + num.
            double num = 0;
            double num2 = 0;
            List<GoodsInfo> list2 = new List<GoodsInfo>();
            int num3 = 0;
            foreach (SettleOfProduct settleOfProduct in order.Products)
            {
                Product product = settleOfProduct.Product;
                // Example: original price 15 with a taste of 1 at quantity 2 gives a line value of
                // 32, and the coupon is 32 minus the sales total.
                double num4 = settleOfProduct.OriginalPriceOfProduct + settleOfProduct.UnitPriceOfTaste + settleOfProduct.UnitPriceOfAddPrice;
                double num5 = num4 * settleOfProduct.QuantityOfBuy;
                GoodsInfo goodsInfo = new GoodsInfo
                {
                    UnitPrice = settleOfProduct.UnitPriceOfSales,
                    Count = settleOfProduct.QuantityOfBuy,
                    TotalPrice = settleOfProduct.TotalOfSales,
                    BarCode = product.BarCode,
                    OriginalPrice = num4,
                    Coupon = num5 - settleOfProduct.TotalOfSales,
                    ShowCoupon = (num5 > settleOfProduct.TotalOfSales)
                };
                if (flag2)
                {
                    goodsInfo.UnitPrice = num4;
                    goodsInfo.TotalPrice = (settleOfProduct.IsGift ? 0 : num5);
                    goodsInfo.Coupon = 0;
                    goodsInfo.ShowCoupon = false;
                }
                // Same dish count rule: a 称重 line adds its quantity cut down to an integer, and
                // any other line adds 1.
                num3 += ((product.PricingMethod == EnumPricingMethod.称重.GetHashCode()) ? ((int)settleOfProduct.QuantityOfBuy) : 1);
                StringBuilder stringBuilder2 = new StringBuilder(product.Name);
                if (!string.IsNullOrEmpty(product.NameOfUnit))
                    stringBuilder2.Append("(" + product.NameOfUnit + ")");
                if (product.ProductType == EnumProductType.套餐.GetHashCode())
                    stringBuilder2.Insert(0, "套-");
                // A gift line prints a total of 0; a returned line also prints 0, and its 已退菜
                // status overrides 已赠菜.
                if (settleOfProduct.IsGift)
                {
                    stringBuilder2.Insert(0, "赠-");
                    goodsInfo.TotalPrice = 0;
                    goodsInfo.Status = EnumSettleStatusOfOrderProduct.已赠菜.GetHashCode();
                    goodsInfo.ShowCoupon = false;
                }
                if (settleOfProduct.Status == EnumSettleStatusOfOrderProduct.已退菜.GetHashCode() || settleOfProduct.StatusOfReturn == EnumSettleReturnStatusOfOrderProduct.退菜.GetHashCode())
                {
                    stringBuilder2.Insert(0, "退-");
                    goodsInfo.TotalPrice = 0;
                    goodsInfo.Status = EnumSettleStatusOfOrderProduct.已退菜.GetHashCode();
                    goodsInfo.ShowCoupon = false;
                }
                if (settleOfProduct.StatusOfCallUp == 1)
                    stringBuilder2.Append("(等叫)");
                // Tastes with a non-zero price show it, e.g. "(Spicy￥1.5)"; free tastes show only
                // the name.
                foreach (Taste currentTaste4 in settleOfProduct.Tastes)
                {
                    StringBuilder stringBuilder3 = new StringBuilder(currentTaste4.Name);
                    if (currentTaste4.Price != 0)
                        stringBuilder3.Append(currentTaste4.Price.ToString("￥0.##"));
                    stringBuilder3.Insert(0, '(');
                    stringBuilder3.Append(')');
                    stringBuilder2.Append(stringBuilder3);
                }
                // Member-price branch, identical to the receipt with list: it covers a flagged
                // line with a member price set, or a member order with a non-zero member price.
                if ((settleOfProduct.IsMemberPrice && product.UnitPriceOfMember != null) || ((order.MemberId != 0 || !string.IsNullOrEmpty(order.MemberCardNo)) && product.UnitPriceOfMember != null && product.UnitPriceOfMember.Value != 0))
                {
 stringBuilder2.Append("(会员价￥" + product.UnitPriceOfMember.Value.ToString("0.##") + ")");
                    // The coupon is the saving against the original price, e.g. (18 − 15) × 3 = 9;
                    // a negative result leaves ShowCoupon false.
                    goodsInfo.Coupon = (settleOfProduct.OriginalPriceOfProduct - product.UnitPriceOfMember.Value) * settleOfProduct.QuantityOfBuy;
                    goodsInfo.ShowCoupon = (goodsInfo.Coupon > 0);
                    goodsInfo.UnitPrice = product.UnitPriceOfMember.Value + settleOfProduct.UnitPriceOfTaste + settleOfProduct.UnitPriceOfAddPrice;
                    if (!settleOfProduct.IsGift)
                        goodsInfo.TotalPrice = goodsInfo.UnitPrice * settleOfProduct.QuantityOfBuy;
                    num += goodsInfo.TotalPrice;
                }
                else if (product.OnlineId == 0)
                {
                    num += goodsInfo.TotalPrice;
                }
                else if (goodsInfo.TotalPrice > 0)
                {
                    // Gifts and returns have a total of 0 by this point and so add nothing to
                    // either sum.
                    num2 += settleOfProduct.UnitPriceOfOriginal * settleOfProduct.QuantityOfBuy;
                    num += (settleOfProduct.UnitPriceOfTaste + settleOfProduct.UnitPriceOfAddPrice) * settleOfProduct.QuantityOfBuy;
                }
                goodsInfo.Name = stringBuilder2.ToString();
                list2.Add(goodsInfo);
                if (product.ProductType == EnumProductType.套餐.GetHashCode())
                {
                    // Part entries list each part at its own quantity, not multiplied by the
                    // package quantity.
                    foreach (SettleOfProduct settleOfProduct2 in settleOfProduct.PackageProducts)
                    {
                        Product product2 = settleOfProduct2.Product;
                        goodsInfo = new GoodsInfo
                        {
                            UnitPrice = settleOfProduct2.UnitPriceOfSales,
                            Count = settleOfProduct2.QuantityOfBuy,
                            IsChild = true
                        };
                        stringBuilder2 = new StringBuilder("*" + product2.Name);
                        if (!string.IsNullOrEmpty(product2.NameOfUnit))
                            stringBuilder2.Append("(" + product2.NameOfUnit + ")");
                        foreach (Taste currentTaste5 in settleOfProduct2.Tastes)
                        {
                            StringBuilder stringBuilder4 = new StringBuilder(currentTaste5.Name);
                            if (currentTaste5.Price != 0)
                                stringBuilder4.Append("￥" + currentTaste5.Price.ToString("0.##"));
                            stringBuilder4.Insert(0, '(');
                            stringBuilder4.Append(')');
                            stringBuilder2.Append(stringBuilder4);
                        }
                        if (settleOfProduct2.UnitPriceOfAddPrice > 0)
 stringBuilder2.Append("(加价￥" + settleOfProduct2.UnitPriceOfAddPrice.ToString("0.##") + ")");
                        goodsInfo.Name = stringBuilder2.ToString();
                        list2.Add(goodsInfo);
                    }
                }
            }
            printerTemplateData.GoodsList = list2;
            printerTemplateData.GoodsTatolCount = num3;
            // The goods total is the sum of TotalPrice over all entries, gifts and returns
            // counting 0.
            printerTemplateData.GoodsTatol = printerTemplateData.GoodsList.Sum((GoodsInfo q) => q.TotalPrice);
            printerTemplateData.NumberOfDishes = string.Format("合计：{0}份", num3.ToString());
            if (flag2)
            {
                // The tip is the discount note plus the discounted total and is inserted first in
                // Tips only when that exact text is not already there.
                stringBuilder.Append("，折后：" + (num2 * list[0] + num).ToString("0.##"));
                string item = stringBuilder.ToString();
                if (!printerTemplateData.Tips.Contains(item))
                    printerTemplateData.Tips.Insert(0, item);
            }
            return printerTemplateData;
        }
        /// <summary>
        /// Builds one combined kitchen ticket for the whole order, with no printer routing. When
        /// isNew is true only lines flagged IsNew are listed; when false every line is. Lines with
        /// OnlineId 0 are always left out.
        /// </summary>
        public static PrinterTemplateData ToPrinterTemplateDataOfKitchen(this SettleOfOrder order, bool isNew = false)
        {
            if (order == null) return null;
            PrinterTemplateData printerTemplateData = new PrinterTemplateData
            {
                SerialNo = order.SerialNoDaily,
                OrderNo = order.SerialNo,
                OrderTime = order.OrderTime,
                Note = order.Remarks,
                TableNo = order.TableName
            };
            List<GoodsInfo> list = new List<GoodsInfo>();
            int num = 0;
            foreach (SettleOfProduct settleOfProduct in order.Products)
            {
                Product product = settleOfProduct.Product;
                // The condition rejects a line only when isNew is requested and the line is not
                // new, besides the OnlineId 0 check.
                if (product.OnlineId != 0
 && !(isNew && !settleOfProduct.IsNew))
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    // A 套餐 line prints a header entry at the package quantity, then one "*" entry
                    // per part at the part's own quantity. Package lines add nothing to the dish
                    // count.
                    if (product.ProductType == EnumProductType.套餐.GetHashCode())
                    {
                        GoodsInfo goodsInfo = new GoodsInfo
                        {
                            Count = settleOfProduct.QuantityOfBuy
                        };
                        stringBuilder.Append(product.Name);
                        if (!string.IsNullOrEmpty(product.NameOfUnit))
                            stringBuilder.Append("(" + product.NameOfUnit + ")");
                        // Inside this branch the product is always a 套餐, so the header always gets
                        // the "套-" prefix before any gift or return prefix.
                        if (product.ProductType == EnumProductType.套餐.GetHashCode())
                            stringBuilder.Insert(0, "套-");
                        if (settleOfProduct.IsGift)
                            stringBuilder.Insert(0, "赠-");
                        if (settleOfProduct.Status == EnumSettleStatusOfOrderProduct.已退菜.GetHashCode() || settleOfProduct.StatusOfReturn == EnumSettleReturnStatusOfOrderProduct.退菜.GetHashCode())
                            stringBuilder.Insert(0, "退-");
                        if (settleOfProduct.StatusOfCallUp == EnumCallUpStatusOfOrderProduct.等叫.GetHashCode())
                            stringBuilder.Append("(等叫)");
                        // The "(打包)" marker is added only to package headers; ordinary lines on
                        // this ticket never get it.
                        if (settleOfProduct.IsUnpack)
                            stringBuilder.Append("(打包)");
            
                        goodsInfo.Name = stringBuilder.ToString();
                        list.Add(goodsInfo);
                        foreach (SettleOfProduct subProduct in settleOfProduct.PackageProducts)
                        {
                            Product p2 = subProduct.Product;
                            goodsInfo = new GoodsInfo
                            {
                                Count = subProduct.QuantityOfBuy
                            };
                            // The builder is cleared and reused for each part; the header text has
                            // already been copied into goodsInfo by ToString.
                            stringBuilder.Clear();
                            stringBuilder.Append("*" + p2.Name);
                            if (!string.IsNullOrEmpty(p2.NameOfUnit))
                                stringBuilder.Append("(" + p2.NameOfUnit + ")");
                            foreach (Taste t in subProduct.Tastes)
                            {
                                stringBuilder.Append("(" + t.Name + ")");
                            }
                            goodsInfo.Name = stringBuilder.ToString();
                            list.Add(goodsInfo);
                        }
                    }
                    else
                    {
                        GoodsInfo goodsInfo = new GoodsInfo
                        {
                            Count = settleOfProduct.QuantityOfBuy
                        };
                        // A 计件 line adds 1 to the dish count, any other adds its quantity cut down
                        // to an integer: 3 pieces add 1, 2.5 weighed adds 2. The receipts test 称重
                        // instead.
                        if (product.PricingMethod == EnumPricingMethod.计件.GetHashCode())
                            num++;
                        else
                            num += (int)settleOfProduct.QuantityOfBuy;
                        stringBuilder.Append(product.Name);
                        if (!string.IsNullOrEmpty(product.NameOfUnit))
                            stringBuilder.Append("(" + product.NameOfUnit + ")");
                        if (product.ProductType == EnumProductType.套餐.GetHashCode())
                            stringBuilder.Insert(0, "套-");
                        if (settleOfProduct.IsGift)
                            stringBuilder.Insert(0, "赠-");
                        if (settleOfProduct.Status == EnumSettleStatusOfOrderProduct.已退菜.GetHashCode() || settleOfProduct.StatusOfReturn == EnumSettleReturnStatusOfOrderProduct.退菜.GetHashCode())
                            stringBuilder.Insert(0, "退-");
                        if (settleOfProduct.StatusOfCallUp == EnumCallUpStatusOfOrderProduct.等叫.GetHashCode())
                            stringBuilder.Append("(等叫)");
                        // Tastes are printed by name only, without prices.
                        foreach (Taste t2 in settleOfProduct.Tastes)
                        {
                            stringBuilder.Append("(" + t2.Name + ")");
                        }
                        goodsInfo.Name = stringBuilder.ToString();
                        list.Add(goodsInfo);
                    }
                }
            }
            printerTemplateData.GoodsList = list;
            printerTemplateData.GoodsTatolCount = num;
            // The total line shows the dish count, e.g. "合计：4份"; packages and their parts are not
            // included.
            printerTemplateData.NumberOfDishes = string.Format("合计：{0}份", num.ToString());
            return printerTemplateData;
        }
        /// <summary>
        /// Builds one kitchen ticket per item, each with that item's printer, so they can be sent
        /// to different printers. A package makes one ticket per part. spid counts the items
        /// processed, a package counting once. A null order or one with no lines returns an empty
        /// list.
        /// </summary>
        public static List<PrinterTemplateData> ToPrinterTemplateDataGroupByPrintId(this SettleOfOrder order, bool isNew = false)
        {
            List<PrinterTemplateData> list = new List<PrinterTemplateData>();
            if (order == null || order.Products.Count == 0) return list;
            int spid = 0;
            foreach (SettleOfProduct settleOfProduct in order.Products)
            {
                Product product = settleOfProduct.Product;
                if (product.OnlineId != 0
 && !(isNew && !settleOfProduct.IsNew))
                {
                    if (product.ProductType == EnumProductType.套餐.GetHashCode())
                    {
                        // A package with no parts yields no ticket and does not advance spid.
                        if (settleOfProduct.PackageProducts.Count == 0)
                            continue;
                        for (int i = 0; i < settleOfProduct.PackageProducts.Count; i++)
                        {
                            SettleOfProduct subProduct = settleOfProduct.PackageProducts[i];
                            Product p2 = subProduct.Product;
                            // The "a" stands for the total item count, filled in after the loop.
                            // For example, the second of four parts in the third item reads
                            // "合计：3/a-(套)2/4", and becomes "合计：3/5-(套)2/4" when there are five
                            // items.
                            PrinterTemplateData printerTemplateData = new PrinterTemplateData
                            {
                                OrderNo = order.SerialNo,
                                SerialNo = order.SerialNoDaily,
                                OrderTime = order.OrderTime,
                                Note = settleOfProduct.Remarks,
                                TableNo = order.TableName,
                                NumberOfDishes = string.Format("合计：{0}/a-(套){1}/{2}", (spid + 1).ToString(), (i + 1).ToString(), settleOfProduct.PackageProducts.Count.ToString()),
                                PrinterId = p2.PrinterId,
                                PrinterIp = p2.PrinterIp,
                                PrinterPort = p2.PrinterPort
                            };
                            // The part count is scaled by the package quantity, e.g. 2 parts × 2
                            // packages = 4.
                            GoodsInfo goodsInfo2 = new GoodsInfo
                            {
                                Count = subProduct.QuantityOfBuy * settleOfProduct.QuantityOfBuy
                            };
                            StringBuilder stringBuilder2 = new StringBuilder("套-" + p2.Name);
                            if (!string.IsNullOrEmpty(p2.NameOfUnit))
                                stringBuilder2.Append("(" + p2.NameOfUnit + ")");
                            // Gift, return, call-up and unpack markers come from the package line;
                            // tastes come from the part.
                            if (settleOfProduct.IsGift)
                                stringBuilder2.Insert(0, "赠-");
                            if (settleOfProduct.Status == EnumSettleStatusOfOrderProduct.已退菜.GetHashCode() || settleOfProduct.StatusOfReturn == EnumSettleReturnStatusOfOrderProduct.退菜.GetHashCode())
                                stringBuilder2.Insert(0, "退-");
                            if (settleOfProduct.StatusOfCallUp == EnumCallUpStatusOfOrderProduct.等叫.GetHashCode())
                                stringBuilder2.Append("(等叫)");
                            if (settleOfProduct.IsUnpack)
                                stringBuilder2.Append("(打包)");
                            foreach (Taste t in subProduct.Tastes)
                            {
                                stringBuilder2.Append("(" + t.Name + ")");
                            }
                            goodsInfo2.Name = stringBuilder2.ToString();
                            printerTemplateData.GoodsList = new List<GoodsInfo> { goodsInfo2 };
                            list.Add(printerTemplateData);
                        }
                        // spid advances once per package after all its part tickets, so every part
                        // shares the same item number.
                        spid++;
                    }
                    else
                    {
                        PrinterTemplateData printerTemplateData2 = new PrinterTemplateData
                        {
                            OrderNo = order.SerialNo,
                            SerialNo = order.SerialNoDaily,
                            OrderTime = order.OrderTime,
                            Note = settleOfProduct.Remarks,
                            TableNo = order.TableName,
                            NumberOfDishes = string.Format("合计：{0}/a", (spid + 1).ToString()),
                            PrinterId = product.PrinterId,
                            PrinterIp = product.PrinterIp,
                            PrinterPort = product.PrinterPort
                        };
                        GoodsInfo goodsInfo = new GoodsInfo
                        {
                            Count = settleOfProduct.QuantityOfBuy
                        };
                        StringBuilder stringBuilder = new StringBuilder(product.Name);
                        if (!string.IsNullOrEmpty(product.NameOfUnit))
                            stringBuilder.Append("(" + product.NameOfUnit + ")");
                        if (settleOfProduct.IsGift)
                            stringBuilder.Insert(0, "赠-");
                        if (settleOfProduct.Status == EnumSettleStatusOfOrderProduct.已退菜.GetHashCode() || settleOfProduct.StatusOfReturn == EnumSettleReturnStatusOfOrderProduct.退菜.GetHashCode())
                            stringBuilder.Insert(0, "退-");
                        if (settleOfProduct.StatusOfCallUp == EnumCallUpStatusOfOrderProduct.等叫.GetHashCode())
                            stringBuilder.Append("(等叫)");
                        if (settleOfProduct.IsUnpack)
                            stringBuilder.Append("(打包)");
                        foreach (Taste t2 in settleOfProduct.Tastes)
                        {
                            stringBuilder.Append("(" + t2.Name + ")");
                        }
                        goodsInfo.Name = stringBuilder.ToString();
                        printerTemplateData2.GoodsList = new List<GoodsInfo> { goodsInfo };
                        list.Add(printerTemplateData2);
                        spid++;
                    }
                }
            }
            foreach (PrinterTemplateData printerTemplateData3 in list)
            {
                // Replace changes every "a" in the text; the only letter in these formats is the
                // placeholder, so only the total is filled in.
                printerTemplateData3.NumberOfDishes = printerTemplateData3.NumberOfDishes.Replace("a", spid.ToString());
            }
            return list;
        }
        /// <summary>
        /// Merges templates that share a printer IP into one per printer, in order of first
        /// appearance. Each group's first template is reused and changed in place: it takes every
        /// goods entry of the group, their notes joined by newlines, and a position such as
        /// "合计：2/3" among the merged tickets. Its other fields stay as they were.
        /// </summary>
        public static List<PrinterTemplateData> ToPrinterTemplateDataGroupByPrintId(this List<PrinterTemplateData> list)
        {
            List<PrinterTemplateData> list2 = new List<PrinterTemplateData>();
            List<IGrouping<string, PrinterTemplateData>> list3 = (from q in list
                                                                  group q by q.PrinterIp).ToList();
            for (int i = 0; i < list3.Count; i++)
            {
                List<GoodsInfo> list4 = new List<GoodsInfo>();
                List<string> list5 = new List<string>();
                foreach (PrinterTemplateData printerTemplateData in list3[i])
                {
                    list4.AddRange(printerTemplateData.GoodsList);
                    list5.Add(printerTemplateData.Note);
                }
                PrinterTemplateData printerTemplateData2 = list3[i].First<PrinterTemplateData>();
                printerTemplateData2.GoodsList = list4;
                // A null note joins as an empty line, so the note count always equals the number
                // of merged templates.
                printerTemplateData2.Note = string.Join(Environment.NewLine, list5);
                printerTemplateData2.NumberOfDishes = string.Format("合计：{0}/{1}", (i + 1).ToString(), list3.Count.ToString());
                list2.Add(printerTemplateData2);
            }
            return list2;
        }
        /// <summary>
        /// Builds print labels, each paired with the number of copies to print. It skips lines
        /// excluded by isNew, lines with OnlineId 0, and lines whose status is 已退菜. The
        /// return-status flag is not checked here. shop is read for every label, so it must not be
        /// null.
        /// </summary>
        public static List<KeyValuePair<LabelTemplateData, int>> ToLabelTemplateData(this SettleOfOrder order, Shop shop, bool isNew = false)
        {
            List<KeyValuePair<LabelTemplateData, int>> result = new List<KeyValuePair<LabelTemplateData, int>>();
            int num = 0;
            foreach (SettleOfProduct product in order.Products)
            {
                Product pro = product.Product;
                if (isNew && !product.IsNew) continue;
                if (pro.OnlineId == 0 || product.Status == EnumSettleStatusOfOrderProduct.已退菜.GetHashCode())
                    continue;
                if (pro.ProductType == EnumProductType.套餐.GetHashCode())
                {
                    // A package with no parts yields no labels and does not advance the item
                    // number.
                    if (product.PackageProducts.Count == 0)
           continue;
                    for (int i = 0; i < product.PackageProducts.Count; i++)
                    {
                        SettleOfProduct subProduct = product.PackageProducts[i];
                        Product p2 = subProduct.Product;
                        // Part labels carry no prices or barcode. The order time falls back to the
                        // settle time when it is null, and the numbering follows the "n/a-(套)i/m"
                        // pattern.
                        LabelTemplateData labelTemplateData = new LabelTemplateData
                        {
                            ShopName = order.ShopName,
                            SerialNo = order.SerialNoDaily,
                            OrderNo = order.SerialNo,
                            OrderTime = order.OrderTime ?? order.SettleTime,
                            Phone = shop.Phone,
                            Address = shop.FullAddress,
                            TableNo = order.TableName,
                            NumberOfDishes = string.Format("{0}/a-(套){1}/{2}", (num + 1).ToString(), (i + 1).ToString(), product.PackageProducts.Count.ToString()),
                            PrinterId = p2.PrinterId,
                            PrinterIp = p2.PrinterIp,
                            PrinterPort = p2.PrinterPort
                        };
                        StringBuilder stringBuilder2 = new StringBuilder(p2.Name);
                        if (!string.IsNullOrEmpty(p2.NameOfUnit))
                            stringBuilder2.Append("(" + p2.NameOfUnit + ")");
                        // Only the gift prefix is used on labels; return and call-up markers are
                        // not shown.
                        if (product.IsGift)
                            stringBuilder2.Insert(0, "赠-");
                        labelTemplateData.Title = stringBuilder2.ToString();
                        foreach (Taste current in subProduct.Tastes)
                        {
                            // Tastes with an empty name are skipped; priced tastes are shown as
                            // "name￥price", with no parentheses.
                            if (string.IsNullOrEmpty(current.Name))
                                continue;
                            labelTemplateData.Taste.Add((current.Price == 0) ? current.Name : (current.Name + current.Price.ToString("￥0.##")));
                        }
                        // The copy count is package quantity × part quantity, cut down to an
                        // integer: 2 × 1.5 gives 3, 1 × 0.5 gives 0.
                        result.Add(new KeyValuePair<LabelTemplateData, int>(labelTemplateData, (int)(product.QuantityOfBuy * subProduct.QuantityOfBuy)));
                    }
                    num++;
                }
                else
                {
                    // Ordinary item labels also carry sales unit price, member price, sales total
                    // and barcode.
                    LabelTemplateData labelTemplateData = new LabelTemplateData
                    {
                        ShopName = order.ShopName,
                        SerialNo = order.SerialNoDaily,
                        OrderNo = order.SerialNo,
                        OrderTime = order.OrderTime ?? order.SettleTime,
                        UnitPrice = product.UnitPriceOfSales,
                        UnitPriceOfMember = pro.UnitPriceOfMember,
                        TotalPrice = product.TotalOfSales,
                        Phone = shop.Phone,
                        Address = shop.FullAddress,
                        TableNo = order.TableName,
                        Barcode = pro.BarCode,
                        NumberOfDishes = string.Format("{0}/a", (num + 1).ToString()),
                        PrinterId = pro.PrinterId,
                        PrinterIp = pro.PrinterIp,
                        PrinterPort = pro.PrinterPort
                    };
                    StringBuilder stringBuilder = new StringBuilder(pro.Name);
                    if (!string.IsNullOrEmpty(pro.NameOfUnit))
                        stringBuilder.Append("(" + pro.NameOfUnit + ")");
                    if (product.IsGift)
                        stringBuilder.Insert(0, "赠-");
                    labelTemplateData.Title = stringBuilder.ToString();
                    foreach (Taste current2 in product.Tastes)
                    {
                        if (string.IsNullOrEmpty(current2.Name))
                            continue;
                        labelTemplateData.Taste.Add((current2.Price == 0) ? current2.Name : (current2.Name + current2.Price.ToString("￥0.##")));
                    }
                    // A 称重 line prints a single label. Every other line prints one label per unit,
                    // the quantity cut down to an integer. Example: ×2 gives 2.
                    result.Add(new KeyValuePair<LabelTemplateData, int>(labelTemplateData, (pro.PricingMethod != (int)EnumPricingMethod.称重) ? (int)product.QuantityOfBuy : 1));
                    // num advances once per labelled item, a package counting once, and ends as
                    // the total that replaces "a".
                    num++;
                }
            }
            foreach (KeyValuePair<LabelTemplateData, int> keyValuePair in result)
            {
                // Every label gets the final item count in place of its "a", e.g. "2/a" becomes
                // "2/4".
                keyValuePair.Key.NumberOfDishes = keyValuePair.Key.NumberOfDishes.Replace("a", num.ToString());
            }
            return result;
        }
        /// <summary>
        /// Maps the order to the without_list model used to place or update an unsettled order.
        /// Each line is converted with ToOrderProduct(order, true, 1). Amounts are rounded to 4
        /// decimals, and a missing order time becomes the current time.
        /// </summary>
        public static without_list ToDataOfPlaceOrder(this SettleOfOrder order)
        {
            // The payment type, accept status and payment status are converted to their enums by
            // parsing the integer text; Enum.Parse accepts numeric text even when the number is
            // not a defined member.
            without_list order2 = new Selvania.Model.without_list
            {
                prlist = order.Products.Select((SettleOfProduct q) => q.ToOrderProduct(order, true, 1)).ToList<order_product>(),
                wt_nober = order.SerialNo,
                sv_without_list_id = order.WithoutListId,
                sv_order_list_id = order.OrderId.ToString(),
                sv_sys_ordernumber = order.SystemNo,
                user_id = order.UserId,
                wt_operator = order.Creator,
                wt_datetime = order.OrderTime ?? DateTime.Now,
                wt_state = order.StatusOfWithoutList,
                member_id = order.MemberId.ToString(),
                sv_remark = order.Remarks,
                sv_table_id = order.TableId,
                sv_catering_grade = order.TableName,
                sv_person_num = order.NumberOfPeople,
                sv_order_source = order.OrderSource,
                ContinueToAddFood = order.IsAddNew,
                sv_payment_type = (EnumWithOrderPaymentType)Enum.Parse(typeof(EnumWithOrderPaymentType), order.PaymentType.ToString()),
                sv_mobile_order_is_accept = (EnumMobileOrderIsAccept)Enum.Parse(typeof(EnumMobileOrderIsAccept), order.StatusOfAccept.ToString()),
                sv_shop_payment_status = (EnumShopPaymentStatus)Enum.Parse(typeof(EnumShopPaymentStatus), order.StatusOfPayment.ToString()),
                sv_delivery_status = order.StatusOfDelivery,
                sv_order_print_status = order.StatusOfPrint,
                sv_order_receivable = Math.Round(order.AmountOfReceivable, 4),
                sv_order_actual_money = Math.Round(order.AmountOfPaid, 4),
                ThisShopName = order.ShopName,
                sv_receipt_name = order.MemberName,
                sv_receipt_phone = order.MemberPhone,
                sv_receipt_address = order.MemberAddress,
                sv_table_opendate = order.TableOpenTime,
                sv_member_discount = order.DiscountOfMember,
                sv_order_discount = order.Discount,
                sv_is_active = order.IsDeleted
            };
            return order2;
        }
        /// <summary>
        /// Maps the order to the order_list model used for settlement. When isEqual is true, every
        /// line total is scaled by one factor, (paid + wiped zero) ÷ the sum of sales totals of
        /// non-gift, unreturned lines. For example, lines of 60 and 40, paid 90 and nothing wiped,
        /// give 0.9.
        /// </summary>
        public static order_list ToDataOfSettle(this SettleOfOrder order, bool isEqual = false)
        {
            double factor = 1;
            if (isEqual)
            {
                double sumOrderProduct = order.Products.Where((SettleOfProduct q) => !q.IsGift && q.StatusOfReturn != EnumSettleReturnStatusOfOrderProduct.退菜.GetHashCode()).Sum((SettleOfProduct q) => q.TotalOfSales);
                // A zero line sum leaves the factor at 1, so no division by zero occurs.
                if (sumOrderProduct != 0)
                    factor = (order.AmountOfPaid + order.WipeZero) / sumOrderProduct;
            }


            // Each line is converted with ToOrderProduct(order, false, factor). order_discount is
            // always 1 and the actual discount goes into order_discount_new. The catering flag is
            // read from the global settings.
            order_list order2 = new Selvania.Model.order_list(){
                 prlist =  order.Products.Select((SettleOfProduct q) => q.ToOrderProduct(order, false, factor)).ToList<order_product>(),
                 NotClearTable = order.NotClearTable,
                 integral = order.IntegralOfDeduction,
                 sv_creation_date = (order.OrderTime ?? DateTime.Now),
                 order_running_id = order.SerialNo,
                 sv_without_list_id = order.WithoutListId,
                 IsAntiSettlement = order.IsAntiSettlement,
                 everyday_serialnumber = order.SerialNoDaily,
                 MembershipGradeGroupingIsON = order.SwitchOfMemberGroup,
                 rankDemotion = order.SwitchOfRankDemotion,
                 availableIntegralSwitch = order.SwitchOfAvailableIntegral,
                 rankPromotionIsON = order.SwitchOfRankPromotion,
                 order_datetime = order.SettleTime,
                 order_receivabley = Math.Round(order.AmountOfReceivable, 4),
                 order_receivable = Math.Round(order.AmountOfPaid, 4),
                 order_payment = order.PaymentTypeA,
                 order_money = Math.Round(order.PaymentMoneyA, 4),
                 order_payment2 = order.PaymentTypeB,
                 order_money2 = Math.Round(order.PaymentMoneyB, 4),
                 order_change = Math.Round(order.Change, 4),
                 order_integral = order.Integral,
                 user_cardno = order.MemberId.ToString(),
                 order_operator = order.Creator,
                 order_discount = 1,
                 order_discount_new = Math.Round(order.Discount, 4),
                 authcode = order.Authcode,
                 sv_remarks = order.Remarks,
                 sv_mr_name = order.MemberName,
                 givingtype = order.GivingType,
                 deserved = order.Deserved,
                 free_change = order.WipeZero,
                 sv_member_discount = order.DiscountOfMember,
                 sv_order_total_money = Math.Round(order.AmountOfReceivable, 4),
                 sv_give_change = Math.Round(order.Change, 4),
                 sv_table_id = order.TableId,
                 sv_catering_grade = order.TableName,
                 sv_coupon_amount = order.AmountOfCoupon,
                 sv_coupon_discount = order.DiscountOfCoupon,
                 sv_person_num = order.NumberOfPeople,
                 sv_record_id = order.CouponId,
                 sv_order_source = order.OrderSource,
                 recipient_address = order.MemberAddress,
                 recipient_name = order.MemberName,
                 recipient_phone = order.MemberPhone,
                 WhetherAsCatering = Global.Setting.IsCatering,
                 consumeusername = order.ShopName,
                 user_id = order.UserId
            };

            // Reconciling only happens in equal-share mode and when there are converted lines.
            if (isEqual && order2.prlist.Count > 0)
            {
                // Only lines that are not given away and not returned take part, matching the
                // lines used to compute the factor.
                List<order_product> orderProducts = order2.prlist.Where((order_product q) => !q.sv_product_is_give && q.sv_return_status != EnumSettleReturnStatusOfOrderProduct.退菜.GetHashCode()).ToList<order_product>();
                if (orderProducts.Count == 0)
                    return order2;

                // Scaled line totals are compared at two decimals against the paid amount plus the
                // wiped zero. Any
                // rounding remainder is added to the first line whose rounded total is positive,
                // or to the first line if none is. Example: 33.33 + 33.33 + 33.33 = 99.99 against
                // a paid 100.00 adds 0.01 to the first line.
                double sumOrderProduct = orderProducts.Sum((order_product q) => Math.Round(q.product_total, 2));
                // order_receivable already holds the paid amount rounded to 4 decimals; adding the
                // wiped zero and rounding to 2 gives the target.
                double paidIn = Math.Round(order2.order_receivable + order.WipeZero, 2);
                if (sumOrderProduct != paidIn)
                {
                    // The remainder is applied to one line only, so the rounded totals then add up
                    // to the target.
                    order_product p = orderProducts.FirstOrDefault((order_product q) => Math.Round(q.product_total, 2) > 0) ?? orderProducts[0];
                    p.product_total += paidIn - sumOrderProduct;
                }
            }
            return order2;
        }
        /// <summary>
        /// Copies the order with Copy and then adds a CopyProduct copy of each line, in order, to
        /// the copy's Products list.
        /// </summary>
        public static SettleOfOrder CopyOrder(this SettleOfOrder order)
        {
            SettleOfOrder order2 = order.Copy<SettleOfOrder>();
            foreach (SettleOfProduct product in order.Products)
            {
                order2.Products.Add(product.CopyProduct());
            }
            return order2;
        }
        /// <summary>
        /// Wraps the order as a CateringTable entry with region -2 and status 已下单. The Order
        /// property refers to the order passed in, and the table's begin time is the order time.
        /// </summary>
        public static CateringTable ToCateringTable(this SettleOfOrder order)
        {
            return new CateringTable
            {
                RegionId = -2,
                NumberOfPeople = order.NumberOfPeople,
                OpenTime = order.TableOpenTime,
                BeginTime = order.OrderTime,
                Name = order.TableName,
                WithoutListId = order.WithoutListId,
                Status = EnumCateringTableStatus.已下单.GetHashCode(),
                Order = order
            };
        }


        /// <summary>
        /// Builds a pickup notice as JSON: type 1 and a Messages array of five strings. They are
        /// the pickup message, a product summary, the payment status, and the shop address and
        /// thank-you line from the global shop settings, not from the order.
        /// </summary>
        public static string ToNotifyData(this SettleOfOrder order)
        {
            JObject jObject = new JObject();
            jObject.Add("type", 1);
            JArray jArray = new JArray();
            StringBuilder stringBuilder = new StringBuilder("您的订单" + order.SerialNo);
            // Without a table name the message ends in "已完成". Otherwise the table is given after
            // "桌号" or "牌号", depending on the dinner setting.
            if (string.IsNullOrEmpty(order.TableName))
                stringBuilder.Append("已完成");
            else
                stringBuilder.Append((Global.Setting.IsDinner ? "桌号" : "牌号") + order.TableName);
            stringBuilder.Append("，请取餐！");
            jArray.Add(stringBuilder.ToString());
            // Each product is shown as "name*count", the count being the quantity for 称重 items and
            // 1 otherwise, e.g. "A*1,B*0.5".
            jArray.Add(string.Join(",", from q in order.Products
                                        select string.Format("{0}*{1}", q.Product.Name, (q.Product.PricingMethod == EnumPricingMethod.称重.GetHashCode()) ? q.QuantityOfBuy : 1)));
            // Any payment status other than 待付款 is shown as paid.
            jArray.Add((order.StatusOfPayment == EnumSettleStatusOfOrderPayment.待付款.GetHashCode()) ? "待付款" : "已付款");
            jArray.Add(Global.Setting.User.Shop.FullAddress);
            jArray.Add(string.Format("感谢您惠顾{0}，如有问题，请联系我们！", Global.Setting.User.Shop.Name));
            jObject.Add("Messages", jArray);
            // The JObject is serialized by Json.NET into a single JSON string with "type" first
            // and "Messages" second.
            return JsonConvert.SerializeObject(jObject);
        }
    }
}
