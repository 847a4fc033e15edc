/*
 * Extension methods that turn a settled or pending order into the objects the rest of the program
 * consumes: receipt data, kitchen tickets, product labels, and the place-order and settle request
 * models. Each method reads the order and its product lines without changing them and builds new
 * objects, except that the printer-grouping path overwrites fields on tickets it created itself.
 * The receipt builders share one line-building scheme: status prefixes go at the front, unit and
 * taste suffixes at the end, and package sub-products are appended as child lines after their
 * parent. Kitchen tickets and labels carry printer id, IP and port so each line can be routed to
 * its own printer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Selvania.Model;

namespace Selvania.Common
{
    /// <summary>
    /// All members are stateless static extensions, so they can be called in any order and from any
    /// thread that owns the order passed in.
    /// </summary>
    public static class SettleOfOrderEx
    {
        /// <summary>
        /// 生成厨房打印模版数据
        /// </summary>
        /// <returns></returns>
        public static List<PrinterTemplateData> ToPrinterTemplateDataOfKitchen(this SettleOfOrder order, SettleOfProduct product)
        {
            // The result is an empty list rather than null, so callers can iterate it without
            // checking; products with no online id produce no tickets at all.
            var printTemplateData = new List<PrinterTemplateData>();
            if (order == null || product == null || product.Product == null || product.Product.OnlineId == 0)
                return printTemplateData;

            var p = product.Product;

            // A package produces one ticket per sub-product, each routed to that sub-product's own
            // printer, and then still gets the ticket for the package itself below, so a package
            // with N sub-products yields N+1 tickets.
            if (p.ProductType == (int)EnumProductType.Package)
            {
                for (int i = 0; i < product.PackageProducts.Count; i++)
                {
                    var package = product.PackageProducts[i];
                    var subP = package.Product;
                    // Each sub-ticket is labelled with its position inside the package, e.g. the
                    // second of three sub-products reads "合计：1/1-(套)2/3".
                    var kp = new PrinterTemplateData
                    {
                        OrderNo = order.SerialNo,
                        SerialNo = order.SerialNoDaily,
                        OrderTime = order.OrderTime,
                        Note = product.Remarks,
                        TableNo = order.TableName,
                        NumberOfDishes = string.Format("合计：1/1-(套){0}/{1}", (i + 1).ToString(), product.PackageProducts.Count.ToString()),
                        PrinterId = subP.PrinterId,
                        PrinterIp = subP.PrinterIp,
                        PrinterPort = subP.PrinterPort,
                    };
                    // Sub-product quantity is scaled by how many packages were bought: 2 packages
                    // each containing 1 of a dish give a count of 2.
                    var gi = new GoodsInfo { Count = package.QuantityOfBuy * product.QuantityOfBuy };
                    // Sub-ticket names carry the unit and tastes but no gift prefix; only the
                    // package's own ticket below is marked with "赠-".
                    var sb = new StringBuilder(subP.Name);
                    if (!string.IsNullOrEmpty(subP.NameOfUnit))
                        sb.Append("(" + subP.NameOfUnit + ")");
                    foreach (var taste in package.Tastes)
                        sb.Append("(" + taste.Name + ")");

                    gi.Name = sb.ToString();
                    kp.GoodsList = new List<GoodsInfo>() { gi };
                    printTemplateData.Add(kp);
                }
            }
            // This ticket for the product itself is built for every product, package or not, and
            // uses the product's own printer settings.
            var printer = new PrinterTemplateData
            {
                OrderNo = order.SerialNo,
                SerialNo = order.SerialNoDaily,
                OrderTime = order.OrderTime,
                Note = product.Remarks,
                TableNo = order.TableName,
                NumberOfDishes = "合计：1/1",
                PrinterId = p.PrinterId,
                PrinterIp = p.PrinterIp,
                PrinterPort = p.PrinterPort,
            };
            var good = new GoodsInfo { Count = product.QuantityOfBuy };
            var sbProduct = new StringBuilder(p.Name);
            if (!string.IsNullOrEmpty(p.NameOfUnit))
                sbProduct.Append("(" + p.NameOfUnit + ")");
            // The gift prefix is inserted at position 0 after the unit suffix was appended, so it
            // ends up in front of the name, as in "赠-Name(unit)(taste)".
            if (product.IsGift)
                sbProduct.Insert(0, "赠-");
            foreach (var taste in product.Tastes)
            {
                sbProduct.Append("(" + taste.Name + ")");
            }

            good.Name = sbProduct.ToString();
            printer.GoodsList = new List<GoodsInfo>() { good };
            printTemplateData.Add(printer);
            return printTemplateData;
        }

        /// <summary>
        /// 生成订单列表打印模版数据
        /// </summary>
        /// <returns></returns>
        public static PrinterTemplateData ToPrinterTemplateDataFromOrderList(this SettleOfOrder order, sv_userinfo user = null, Member member = null)
        {
            // A blank member name prints as "散客", and when the creator equals the account's user
            // id the cashier prints as "管理员" instead of the raw creator value.
            var printTemplateData = new PrinterTemplateData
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
                Cashier = (order.Creator == order.UserId) ? "管理员" : order.Creator,
                WipeZero = order.WipeZero,
            };
            // Shop phone and address come only from the optional user; without one these fields
            // are left as the template's defaults.
            if (user != null)
            {
                printTemplateData.Phone = user.sv_us_phone;
                printTemplateData.Address = user.address;
            }

            //会员信息
            if (order.MemberId != 0)
            {
                // Points for this order are shown for any member order, but card number, running
                // points and balance need the member object as well.
                printTemplateData.Integral = order.Integral;
                if (member != null)
                {
                    printTemplateData.MemberCardNo = member.CardNo;
                    printTemplateData.IntegralSum = member.IntegralSum + order.Integral;
                    // Only one payment slot is taken as stored-value card spending: slot A wins
                    // when it is a positive "储值卡" payment, otherwise slot B is checked.
                    if (order.PaymentMoneyA > 0 && order.PaymentTypeA == "储值卡")
                        printTemplateData.MemberConsumption = order.PaymentMoneyA;
                    else if (order.PaymentMoneyB > 0 && order.PaymentTypeB == "储值卡")
                        printTemplateData.MemberConsumption = order.PaymentMoneyB;

                    // The remaining balance is the member's balance minus this order's card
                    // spending, e.g. balance 200 and card payment 50 print 150.
                    printTemplateData.AvailableAmount = member.Balance - printTemplateData.MemberConsumption;
                }
            }

            //订单优惠
            var lsDiscount = new List<string>();
            // Discounts are stored as fractions and shown in tenths, and only values strictly
            // between 0 and 1 are printed: 0.85 becomes "8.5折", while 1 (no discount) and 0 are
            // skipped.
            if (order.DiscountOfMember > 0 && order.DiscountOfMember < 1)
                lsDiscount.Add((order.DiscountOfMember * 10).ToString("0.##") + "会员折");

            if (order.Discount > 0 && order.Discount < 1)
                lsDiscount.Add((order.Discount * 10).ToString("0.##") + "折");

            // Member and order discounts are joined with "+", e.g. "9.5会员折+8.5折"; with neither
            // present DiscountType is left unset.
            if (lsDiscount.Count > 0)
                printTemplateData.DiscountType = string.Join("+", lsDiscount) ;

            //支付方式 PaymentMethod
            var lsPayment = new List<string>();
            // An amount is appended to a payment type only when both slots are positive, so a
            // split payment prints like "A(30)+B(20)" while a single payment prints just its type
            // name.
            if (order.PaymentMoneyA > 0)
            {
                var payment = order.PaymentTypeA;
                if (order.PaymentMoneyB > 0)
                    payment += string.Format("({0})", order.PaymentMoneyA.ToString("0.##"));

                lsPayment.Add(payment);
            }
            if (order.PaymentMoneyB > 0)
            {
                var payment = order.PaymentTypeB;
                if (order.PaymentMoneyA > 0)
                    payment += string.Format("({0})", order.PaymentMoneyB.ToString("0.##"));

                lsPayment.Add(payment);
            }

            // With no positive payment in either slot this yields an empty string.
            printTemplateData.PaymentMethod = string.Join("+", lsPayment);

            var goodsList = new List<GoodsInfo>();
            int dishCount = 0;
            // Each product line becomes one goods row, and package lines are followed by one child
            // row per sub-product.
            foreach (var so in order.Products)
            {
                var p = so.Product;
                // Coupon is the per-unit gap between the original price and the line's product
                // price times the quantity, e.g. original 10, product price 8 and quantity 3 give
                // 6.
                var goodsInfo = new GoodsInfo
                {
                    UnitPrice = so.UnitPriceOfSales, //售价
                    Count = so.QuantityOfBuy, //个数
                    TotalPrice = so.TotalOfSales, //小计
                    BarCode = p.BarCode,
                    OriginalPrice = p.UnitPriceOfOriginal + so.UnitPriceOfTaste + so.UnitPriceOfAddPrice,//原价
                    Coupon = (p.UnitPriceOfOriginal - so.UnitPriceOfProduct) * so.QuantityOfBuy,//优惠
                };
                // The saving is flagged for display only when positive; the gift, return and
                // discount cases below may turn it off again.
                goodsInfo.ShowCoupon = goodsInfo.Coupon > 0;
                // Weight-priced products count as one dish whatever their weight; others add their
                // quantity truncated to an integer, so 2.5 counts as 2.
                dishCount += p.PricingMethod != (int)EnumPricingMethod.Weight ? (int)so.QuantityOfBuy : 1;

                var sb = new StringBuilder(p.Name);
                if (!string.IsNullOrEmpty(p.NameOfUnit))
                    sb.Append("(" + p.NameOfUnit + ")");
                // Prefixes are inserted at the front in this order, so a line that is everything
                // at once reads "等叫-退-赠-套-Name(unit)".
                if (p.ProductType == (int)EnumProductType.Package)
                    sb.Insert(0, "套-");
                // A gift line prints a zero subtotal and its whole original value as the saving,
                // with status 1.
                if (so.IsGift)
                {
                    sb.Insert(0, "赠-");
                    goodsInfo.TotalPrice = 0;
                    goodsInfo.Coupon = p.UnitPriceOfOriginal * so.QuantityOfBuy;
                    goodsInfo.Status = 1;
                    goodsInfo.ShowCoupon = false;
                }
                //退菜
                if (so.Status == (int)EnumCartInfoStatus.HasReturn || so.StatusOfReturn == (int)EnumReturnStatus.HasReturn)
                {
                    // A returned line prints a zero subtotal and status 2; for a returned gift
                    // this status replaces the gift's 1.
                    sb.Insert(0, "退-");
                    goodsInfo.TotalPrice = 0;
                    goodsInfo.Status = 2;
                    goodsInfo.ShowCoupon = false;
                }

                if (so.StatusOfCallUp == (int)EnumStatusOfCallUp.Need)
                    sb.Insert(0, "等叫-");

                // Tastes are appended as "(name)" or, when priced, "(name￥price)", e.g. a taste of
                // 2 gives "(辣￥2)".
                foreach (var taste in so.Tastes)
                {
                    var sbTaste = new StringBuilder(taste.Name);
                    if (taste.Price != 0)
                        sbTaste.Append(taste.Price.ToString("￥0.##"));

                    sbTaste.Insert(0, '(');
                    sbTaste.Append(')');
                    sb.Append(sbTaste);
                }
                // && binds tighter than ||, so IsMemberPrice with a set member price is enough to
                // enter this branch.
                // Otherwise the branch needs both a member (by id or card number) and a nonzero
                // member price. When taken, the member price replaces the unit price and the
                // subtotal.
                if (so.IsMemberPrice == true && p.UnitPriceOfMember.HasValue || (order.MemberId != 0 || string.IsNullOrEmpty(order.MemberCardNo) == false) && p.UnitPriceOfMember.HasValue && p.UnitPriceOfMember.Value != 0)
                {
                    sb.Append("(会员价￥" + p.UnitPriceOfMember.Value.ToString("0.##") + ")");
                    // With original 12, member price 10 and quantity 2 the saving is 4; the unit
                    // price adds taste and add-on prices to the member price.
                    goodsInfo.Coupon = (p.UnitPriceOfOriginal - p.UnitPriceOfMember.Value) * so.QuantityOfBuy;
                    goodsInfo.ShowCoupon = goodsInfo.Coupon > 0;
                    goodsInfo.UnitPrice = p.UnitPriceOfMember.Value + so.UnitPriceOfTaste + so.UnitPriceOfAddPrice;
                    // Gift lines keep the zero subtotal set above; other lines get member price
                    // times quantity plus the taste and add-on totals.
                    if (!so.IsGift)
                        goodsInfo.TotalPrice = p.UnitPriceOfMember.Value * so.QuantityOfBuy + so.TotalOfTaste + so.TotalOfAddPrice;
                }
                else
                {
                    // When the line's discount equals the order-wide discount and the order has
                    // more than one product, the row shows the undiscounted price and hides the
                    // saving, since the order discount is already listed in DiscountType.
                    if (so.DiscountOfProduct != 1)
                    {
                        if (so.DiscountOfProduct == order.Discount && order.Products.Count > 1)
                        {
                            goodsInfo.ShowCoupon = false;
                            // Dividing the discounted product price by the discount restores the
                            // list price: 8 at 0.8 gives 10, plus a taste of 1 makes a unit price
                            // of 11, and quantity 2 gives a subtotal of 22.
                            goodsInfo.UnitPrice = so.UnitPriceOfProduct / so.DiscountOfProduct + so.UnitPriceOfTaste + so.UnitPriceOfAddPrice;
                            goodsInfo.TotalPrice = goodsInfo.UnitPrice * so.QuantityOfBuy;//小计
                        }
                    }
                }

                goodsInfo.Name = sb.ToString();

                goodsList.Add(goodsInfo);

                // Child rows for sub-products are added straight after their parent so the printed
                // list keeps them together.
                if (p.ProductType == (int)EnumProductType.Package)
                {
                    foreach (var package in so.PackageProducts)
                    {
                        var packagePor = package.Product;

                        // Child rows get only price, count and the IsChild flag; no subtotal is
                        // assigned, and their count is the sub-product quantity not multiplied by
                        // the package quantity.
                        goodsInfo = new GoodsInfo
                        {
                            UnitPrice = package.UnitPriceOfSales, //售价
                            Count = package.QuantityOfBuy, //个数
                            IsChild = true
                        };

                        // The leading "*" marks the row as part of the package above it.
                        sb = new StringBuilder("*" + packagePor.Name);
                        if (!string.IsNullOrEmpty(packagePor.NameOfUnit))
                            sb.Append("(" + packagePor.NameOfUnit + ")");

                        foreach (var taste in package.Tastes)
                        {
                            var sbTaste = new StringBuilder(taste.Name);
                            if (taste.Price != 0)
                                sbTaste.Append("￥" + taste.Price.ToString("0.##"));

                            sbTaste.Insert(0, '(');
                            sbTaste.Append(')');
                            sb.Append(sbTaste);
                        }
                        // A positive add-on price for the sub-product is shown after its tastes as
                        // "(加价￥x)".
                        if (package.UnitPriceOfAddPrice > 0)
                        {
                            sb.Append("(加价￥" + package.UnitPriceOfAddPrice.ToString("0.##") + ")");
                        }

                        goodsInfo.Name = sb.ToString();

                        goodsList.Add(goodsInfo);
                    }
                }
            }

            // The dish count covers only parent rows; package children never add to it.
            printTemplateData.GoodsList = goodsList;
            printTemplateData.GoodsTatolCount = dishCount;
            // The goods total is the sum of the row subtotals as adjusted above, so gift and
            // returned rows contribute zero.
            printTemplateData.GoodsTatol = printTemplateData.GoodsList.Sum(q => q.TotalPrice);
            printTemplateData.NumberOfDishes = string.Format("合计：{0}份", dishCount.ToString());
            return printTemplateData;
        }

        /// <summary>
        /// 无清单 生成打印模版数据
        /// </summary>
        /// <returns></returns>
        public static PrinterTemplateData ToPrinterTemplateDataFromWithoutList(this SettleOfOrder order, sv_userinfo user = null)
        {
            // Unlike the order-list variant, a null order returns null here, and the member name
            // and cashier are printed as stored, without the walk-in or admin substitution.
            if (order == null)
                return null;

            // The saving here is simply the receivable minus the amount paid, e.g. 120 receivable
            // and 100 paid show 20.
            PrinterTemplateData printTemplateData = new PrinterTemplateData
            {
                SerialNo = order.SerialNoDaily,
                OrderNo = order.SerialNo,
                OrderTime = order.OrderTime,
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
            };
            // A settle time equal to DateTime.MinValue means the order has not been settled, so
            // the field is left unset.
            if (order.SettleTime != DateTime.MinValue)
                printTemplateData.SettleTime = order.SettleTime;

            if (user != null)
            {
                printTemplateData.Phone = user.sv_us_phone;
                printTemplateData.Address = user.address;
            }

            // Payment types outside these four cases leave PaymentMethod unset.
            switch (order.PaymentType)
            {
                case (int)EnumWithOrderPaymentType.CashPayment:
                    printTemplateData.PaymentMethod = "前台支付";
                    break;
                case (int)EnumWithOrderPaymentType.PayAfterService:
                    printTemplateData.PaymentMethod = "微信支付";
                    break;
                case (int)EnumWithOrderPaymentType.CardPayment:
                    printTemplateData.PaymentMethod = "储值卡支付";
                    break;
                case (int)EnumWithOrderPaymentType.OtherPayment:
                    printTemplateData.PaymentMethod = "其它方式支付";
                    break;
            }
            // Payment statuses outside these three cases leave PaymentStatus unset.
            switch (order.StatusOfPayment)
            {
                case (int)EnumShopPaymentStatus.WaitingForPayment:
                    printTemplateData.PaymentStatus = "待付款";
                    break;
                case (int)EnumShopPaymentStatus.Paid:
                    printTemplateData.PaymentStatus = "已付款";
                    break;
                case (int)EnumShopPaymentStatus.Cancelled:
                    printTemplateData.PaymentStatus = "已取消";
                    break;
            }
            // A printed order always shows "已打印"; only unprinted in-shop orders with cash payment
            // show their acceptance state, and all other orders get no status text.
            if (order.StatusOfPrint == (int)EnumMobileOrderPrintStatus.PrintOver)
                printTemplateData.OrderStatus = "已打印";
            else if (order.OrderSource == (int)EnumWithOrderSource.WeixinInShop && order.PaymentType == (int)EnumWithOrderPaymentType.CashPayment)
            {
                switch (order.StatusOfAccept)
                {
                    case (int)EnumMobileOrderIsAccept.NotProcessed:
                        printTemplateData.OrderStatus = "待接单";
                        break;
                    case (int)EnumMobileOrderIsAccept.HavingAcceptled:
                        printTemplateData.OrderStatus = "已接单";
                        break;
                    case (int)EnumMobileOrderIsAccept.AlreadyRejected:
                        printTemplateData.OrderStatus = "已拒单";
                        break;
                    case (int)EnumMobileOrderIsAccept.AlreadyCancelled:
                        printTemplateData.OrderStatus = "已取消";
                        break;
                }
            }

            // Goods rows are built exactly as in the order-list receipt: same prefixes, taste
            // suffixes, member-price and discount rules, dish count and child rows.
            var goodsList = new List<GoodsInfo>();
            int dishCount = 0;
            foreach (var so in order.Products)
            {
                var p = so.Product;
                var goodsInfo = new GoodsInfo
                {
                    UnitPrice = so.UnitPriceOfSales, //售价
                    Count = so.QuantityOfBuy, //个数
                    TotalPrice = so.TotalOfSales, //小计
                    BarCode = p.BarCode,
                    OriginalPrice = p.UnitPriceOfOriginal + so.UnitPriceOfTaste + so.UnitPriceOfAddPrice,//原价
                    Coupon = (p.UnitPriceOfOriginal - so.UnitPriceOfProduct) * so.QuantityOfBuy,//优惠
                };
                goodsInfo.ShowCoupon = goodsInfo.Coupon > 0;
                dishCount += p.PricingMethod != (int)EnumPricingMethod.Weight ? (int)so.QuantityOfBuy : 1;
                var sb = new StringBuilder(p.Name);
                if (!string.IsNullOrEmpty(p.NameOfUnit))
                    sb.Append("(" + p.NameOfUnit + ")");
                if (p.ProductType == (int)EnumProductType.Package)
                    sb.Insert(0, "套-");

                if (so.IsGift)
                {
                    sb.Insert(0, "赠-");
                    goodsInfo.TotalPrice = 0;
                    goodsInfo.Coupon = p.UnitPriceOfOriginal * so.QuantityOfBuy;
                    goodsInfo.Status = 1;
                    goodsInfo.ShowCoupon = false;
                }
                //退菜
                if (so.Status == (int)EnumCartInfoStatus.HasReturn || so.StatusOfReturn == (int)EnumReturnStatus.HasReturn)
                {
                    sb.Insert(0, "退-");
                    goodsInfo.TotalPrice = 0;
                    goodsInfo.Status = 2;
                    goodsInfo.ShowCoupon = false;
                }

                if (so.StatusOfCallUp == (int)EnumStatusOfCallUp.Need)
                    sb.Insert(0, "等叫-");

                foreach (var taste in so.Tastes)
                {
                    var sbTaste = new StringBuilder(taste.Name);
                    if (taste.Price != 0)
                        sbTaste.Append(taste.Price.ToString("￥0.##"));

                    sbTaste.Insert(0, '(');
                    sbTaste.Append(')');
                    sb.Append(sbTaste);
                }

                // Same member-price rule as the order-list receipt: either the line is marked for
                // member price and one exists, or the order has a member id or card number and the
                // member price is nonzero.
                if (so.IsMemberPrice == true && p.UnitPriceOfMember.HasValue || (order.MemberId != 0 || string.IsNullOrEmpty(order.MemberCardNo) == false) && p.UnitPriceOfMember.HasValue && p.UnitPriceOfMember.Value != 0)
                {
                    sb.Append("(会员价￥" + p.UnitPriceOfMember.Value.ToString("0.##") + ")");
                    goodsInfo.Coupon = (p.UnitPriceOfOriginal - p.UnitPriceOfMember.Value) * so.QuantityOfBuy;
                    goodsInfo.ShowCoupon = goodsInfo.Coupon > 0;
                    goodsInfo.UnitPrice = p.UnitPriceOfMember.Value + so.UnitPriceOfTaste + so.UnitPriceOfAddPrice;
                    if (!so.IsGift)
                        goodsInfo.TotalPrice = p.UnitPriceOfMember.Value * so.QuantityOfBuy + so.TotalOfTaste + so.TotalOfAddPrice;
                }
                else
                {
                    // Only a product discount that matches the order discount in a multi-product
                    // order is rewritten to the undiscounted unit price.
                    if (so.DiscountOfProduct != 1)
                    {
                        if (so.DiscountOfProduct == order.Discount && order.Products.Count > 1)
                        {
                            goodsInfo.ShowCoupon = false;
                            goodsInfo.UnitPrice = so.UnitPriceOfProduct / so.DiscountOfProduct + so.UnitPriceOfTaste + so.UnitPriceOfAddPrice;
                            goodsInfo.TotalPrice = goodsInfo.UnitPrice * so.QuantityOfBuy;//小计
                        }
                    }
                }

                goodsInfo.Name = sb.ToString();
                goodsList.Add(goodsInfo);

                // Package sub-products again follow as "*"-prefixed child rows without subtotals.
                if (p.ProductType == (int)EnumProductType.Package)
                {
                    foreach (var package in so.PackageProducts)
                    {
                        var packagePor = package.Product;

                        goodsInfo = new GoodsInfo
                        {
                            UnitPrice = package.UnitPriceOfSales, //售价
                            Count = package.QuantityOfBuy, //个数
                            IsChild = true
                        };
                        sb = new StringBuilder("*" + packagePor.Name);
                        if (!string.IsNullOrEmpty(packagePor.NameOfUnit))
                            sb.Append("(" + packagePor.NameOfUnit + ")");
                        foreach (var taste in package.Tastes)
                        {
                            var sbTaste = new StringBuilder(taste.Name);
                            if (taste.Price != 0)
                                sbTaste.Append("￥" + taste.Price.ToString("0.##"));

                            sbTaste.Insert(0, '(');
                            sbTaste.Append(')');
                            sb.Append(sbTaste);
                        }
                        if (package.UnitPriceOfAddPrice > 0)
                        {
                            sb.Append("(加价￥" + package.UnitPriceOfAddPrice.ToString("0.##") + ")");
                        }

                        goodsInfo.Name = sb.ToString();
                        goodsList.Add(goodsInfo);
                    }
                }
            }

            // Totals and the "合计：N份" text are derived the same way as for the order-list receipt.
            printTemplateData.GoodsList = goodsList;
            printTemplateData.GoodsTatolCount = dishCount;
            printTemplateData.GoodsTatol = printTemplateData.GoodsList.Sum(q => q.TotalPrice);
            printTemplateData.NumberOfDishes = string.Format("合计：{0}份", dishCount.ToString());
            return printTemplateData;
        }

        /// <summary>
        /// 厨房需求生成打印模版数据
        /// </summary>
        /// <returns></returns>
        public static PrinterTemplateData ToPrinterTemplateDataOfKitchen(this SettleOfOrder order, bool isNew = false)
        {
            // Builds a single kitchen ticket for the whole order; printer routing is left to the
            // caller, unlike the per-product and grouped variants.
            if (order == null)
                return null;

            var printTemplateData = new PrinterTemplateData
            {
                SerialNo = order.SerialNoDaily,
                OrderNo = order.SerialNo,
                OrderTime = order.OrderTime,
                Note = order.Remarks,
                TableNo = order.TableName,
            };

            // Only rows for products with an online id are printed, and with isNew set only lines
            // flagged as new, so an add-on order prints just the added dishes.
            var goodsList = new List<GoodsInfo>();
            int dishCount = 0;
            foreach (var so in order.Products)
            {
                var p = so.Product;
                if (p.OnlineId == 0)
                    continue;

                if (isNew && !so.IsNew)
                    continue;

                var sb = new StringBuilder();
                // A package prints as one parent row followed by its sub-products; the parent does
                // not add to the dish count.
                if (p.ProductType == (int)EnumProductType.Package)
                {
                    var goodsInfoOfPackage = new GoodsInfo { Count = so.QuantityOfBuy };
                    sb.Append(p.Name);
                    if (!string.IsNullOrEmpty(p.NameOfUnit))
                        sb.Append("(" + p.NameOfUnit + ")");
                    if (p.ProductType == (int)EnumProductType.Package)
                        sb.Insert(0, "套-");

                    if (so.IsGift)
                        sb.Insert(0, "赠-");

                    if (so.Status == (int)EnumCartInfoStatus.HasReturn || so.StatusOfReturn == (int)EnumReturnStatus.HasReturn)
                        sb.Insert(0, "退-");

                    if (so.StatusOfCallUp == (int)EnumStatusOfCallUp.Need)
                        sb.Insert(0, "等叫-");

                    // Packages marked for unpacking get "(打包)" after the unit; non-package rows
                    // never get this suffix.
                    if (so.IsUnpack == true)
                        sb.Append("(打包)");
                    
                    goodsInfoOfPackage.Name = sb.ToString();
                    goodsList.Add(goodsInfoOfPackage);
                    // The same StringBuilder is cleared and reused for each sub-product, which is
                    // safe because the parent's name was already copied out with ToString.
                    foreach (var package in so.PackageProducts)
                    {
                        var packagePor = package.Product;

                        // Sub-product counts here are per package, not multiplied by how many
                        // packages were bought, and their names carry tastes but no status
                        // prefixes.
                        var goodsInfo = new GoodsInfo { Count = package.QuantityOfBuy };
                        sb.Clear();
                        sb.Append("*" + packagePor.Name);
                        if (!string.IsNullOrEmpty(packagePor.NameOfUnit))
                            sb.Append("(" + packagePor.NameOfUnit + ")");

                        foreach (var taste in package.Tastes)
                        {
                            sb.Append("(" + taste.Name + ")");
                        }
                        goodsInfo.Name = sb.ToString();
                        goodsList.Add(goodsInfo);
                    }
                }
                else
                {
                    // Non-package rows print their tastes without prices, since the kitchen ticket
                    // carries no money fields.
                    var goodsInfo = new GoodsInfo { Count = so.QuantityOfBuy };

                    // Weight-priced dishes count once; others add their truncated quantity, e.g.
                    // quantity 3 adds 3.
                    if (p.PricingMethod == (int)EnumPricingMethod.Weight)
                        dishCount++;
                    else
                        dishCount += (int)so.QuantityOfBuy;

                    sb.Append(p.Name);
                    if (!string.IsNullOrEmpty(p.NameOfUnit))
                        sb.Append("(" + p.NameOfUnit + ")");
                    if (p.ProductType == (int)EnumProductType.Package)
                        sb.Insert(0, "套-");

                    if (so.IsGift)
                        sb.Insert(0, "赠-");

                    if (so.Status == (int)EnumCartInfoStatus.HasReturn || so.StatusOfReturn == (int)EnumReturnStatus.HasReturn)
                        sb.Insert(0, "退-");

                    if (so.StatusOfCallUp == (int)EnumStatusOfCallUp.Need)
                        sb.Insert(0, "等叫-");

                    foreach (var taste in so.Tastes)
                    {
                        sb.Append("(" + taste.Name + ")");
                    }

                    goodsInfo.Name = sb.ToString();
                    goodsList.Add(goodsInfo);
                }
            }

            // The dish count printed reflects non-package rows only.
            printTemplateData.GoodsList = goodsList;
            printTemplateData.GoodsTatolCount = dishCount;
            printTemplateData.NumberOfDishes = string.Format("合计：{0}份", dishCount.ToString());
            return printTemplateData;
        }
        /// <summary>
        /// 厨房需求生成打印模版数据 按照打印机分组
        /// </summary>
        /// <returns></returns>
        public static List<PrinterTemplateData> ToPrinterTemplateDataGroupByPrintId(this SettleOfOrder order, bool isNew = false)
        {
            // Returns an empty list for a null order or one with no products.
            var printTemplateData = new List<PrinterTemplateData>();
            if (order == null || order.Products.Count == 0)
                return printTemplateData;

            // dishCount counts processed product lines, one per line regardless of quantity, and
            // is used to number tickets as "current/total".
            int dishCount = 0;
            foreach (var so in order.Products)
            {
                var p = so.Product;
                if (p.OnlineId == 0)
                    continue;

                if (isNew && !so.IsNew)
                    continue;

                if (p.ProductType == (int)EnumProductType.Package)
                {
                    // A package with no sub-products gets no ticket and does not advance the dish
                    // number.
                    if (so.PackageProducts.Count == 0)
                        continue;

                    // Each sub-product becomes its own ticket on its own printer; all sub-tickets
                    // of one package share the package's dish number.
                    for (int i = 0; i < so.PackageProducts.Count; i++)
                    {
                        var package = so.PackageProducts[i];
                        var subP = package.Product;
                        // The "a" in the label is a placeholder for the total dish count, filled
                        // in only when tickets are printed one per dish; e.g. the first
                        // sub-product of a 3-part package that is the second dish reads
                        // "合计：2/a-(套)1/3".
                        var kp = new PrinterTemplateData
                        {
                            OrderNo = order.SerialNo,
                            SerialNo = order.SerialNoDaily,
                            OrderTime = order.OrderTime,
                            Note = so.Remarks,
                            TableNo = order.TableName,
                            NumberOfDishes = string.Format("合计：{0}/a-(套){1}/{2}", (dishCount + 1).ToString(), (i + 1).ToString(), so.PackageProducts.Count.ToString()),
                            PrinterId = subP.PrinterId,
                            PrinterIp = subP.PrinterIp,
                            PrinterPort = subP.PrinterPort,
                        };
                        // Sub-product count is scaled by the number of packages bought, e.g. 2
                        // packages of 1 item each give 2.
                        var gi = new GoodsInfo { Count = package.QuantityOfBuy * so.QuantityOfBuy };
                        var sb = new StringBuilder(subP.Name);
                        if (!string.IsNullOrEmpty(subP.NameOfUnit))
                            sb.Append("(" + subP.NameOfUnit + ")");
                        foreach (var taste in package.Tastes)
                            sb.Append("(" + taste.Name + ")");

                        gi.Name = sb.ToString();
                        kp.GoodsList = new List<GoodsInfo>() { gi };
                        printTemplateData.Add(kp);
                    }
                    // The package advances the dish number once, however many sub-tickets it
                    // produced.
                    dishCount++;
                }
                else
                {
                    // A non-package line becomes one ticket on the product's printer, carrying its
                    // own remarks as the note.
                    var printer = new PrinterTemplateData
                    {
                        OrderNo = order.SerialNo,
                        SerialNo = order.SerialNoDaily,
                        OrderTime = order.OrderTime,
                        Note = so.Remarks,
                        TableNo = order.TableName,
                        NumberOfDishes = string.Format("合计：{0}/a", (dishCount + 1).ToString()),
                        PrinterId = p.PrinterId,
                        PrinterIp = p.PrinterIp,
                        PrinterPort = p.PrinterPort,
                    };
                    var good = new GoodsInfo { Count = so.QuantityOfBuy };
                    var sbProduct = new StringBuilder(p.Name);
                    if (!string.IsNullOrEmpty(p.NameOfUnit))
                        sbProduct.Append("(" + p.NameOfUnit + ")");
                    if (so.IsGift)
                        sbProduct.Insert(0, "赠-");
                    foreach (var taste in so.Tastes)
                    {
                        sbProduct.Append("(" + taste.Name + ")");
                    }

                    good.Name = sbProduct.ToString();
                    printer.GoodsList = new List<GoodsInfo>() { good };
                    printTemplateData.Add(printer);

                    // Numbering counts lines, so a line with quantity 3 is still one dish here.
                    dishCount++;
                }

            }

            // With the DishIsPrintedOnce setting on, every dish keeps its own ticket and the
            // placeholder becomes the final count: with 3 dishes the second reads "合计：2/3".
            if (DataHelper.GetUserConfigIsEnable("DishIsPrintedOnce", "DishIsPrintedOnce", false))
            {
                foreach (var print in printTemplateData)
                {
                    // Replace swaps every "a" character in the text; the labels built above
                    // contain no other "a".
                    print.NumberOfDishes = print.NumberOfDishes.Replace("a", dishCount.ToString());                    
                }
                return printTemplateData;
            }
            // Otherwise tickets are merged per printer IP, so dishes bound for the same IP print
            // together on one ticket.
            var newPrintData = new List<PrinterTemplateData>();
            // Grouping is by IP only, so tickets with the same IP but different printer id or port
            // are merged, and the merged ticket keeps the first one's id and port; groups come out
            // in the order their IP first appeared.
            var grouping = printTemplateData.GroupBy(q => q.PrinterIp).ToList();
            for (int i = 0; i < grouping.Count; i++)
            {
                var list = new List<GoodsInfo>();
                var notes = new List<string>();
                // Goods lists are concatenated and each ticket's note is collected, even empty
                // ones, so the merged note keeps one line per source ticket.
                foreach (var item in grouping[i])
                {
                    list.AddRange(item.GoodsList);
                    notes.Add(item.Note);
                }

                // The first ticket of each group is reused and overwritten rather than copied, so
                // the tickets built above are changed in place.
                var obj = grouping[i].First();
                obj.GoodsList = list;
                obj.Note = string.Join(Environment.NewLine, notes);
                // The merged ticket is numbered by printer group instead of by dish: with tickets
                // for two IPs the second group prints "合计：2/2".
                obj.NumberOfDishes = string.Format("合计：{0}/{1}", (i + 1).ToString(), grouping.Count.ToString());
                newPrintData.Add(obj);
            }
            return newPrintData;
        }

        public static List<KeyValuePair<LabelTemplateData, int>> ToLabelTemplateData(this SettleOfOrder order, sv_userinfo user, bool isNew = false)
        {
            // Each pair holds one label and how many copies of it to print; user must be non-null
            // because its phone and address are read directly.
            var printTemplateData = new List<KeyValuePair<LabelTemplateData, int>>();

            int dishCount = 0;
            // Only new lines with an online id that are not returned get labels; dishCount then
            // counts the labelled lines for the "n/total" numbering.
            foreach (var so in order.Products.Where(q => q.IsNew == true && q.Product.OnlineId > 0 && q.StatusOfReturn != (int)EnumReturnStatus.HasReturn))
            {
                var p = so.Product;

                if (isNew && !so.IsNew)
                    continue;                

                if (p.ProductType == (int)EnumProductType.Package)
                {
                    if (so.PackageProducts.Count == 0)
                        continue;

                    // Every sub-product gets its own label on its own printer, all sharing the
                    // package's dish number.
                    for (int i = 0; i < so.PackageProducts.Count; i++)
                    {
                        var package = so.PackageProducts[i];
                        var subP = package.Product;
                        // The label time falls back to the settle time when the order time is
                        // missing.
                        var labelTemplateData = new LabelTemplateData
                        {
                            ShopName = order.ShopName,
                            SerialNo = order.SerialNoDaily,
                            OrderNo = order.SerialNo,
                            OrderTime = order.OrderTime ?? order.SettleTime,
                            Phone = user.sv_us_phone,
                            Address = user.address,
                            TableNo = order.TableName,
                            NumberOfDishes = string.Format("{0}/a-(套){1}/{2}", (dishCount + 1).ToString(), (i + 1).ToString(), so.PackageProducts.Count.ToString()),
                            PrinterId =subP.PrinterId,
                            PrinterIp = subP.PrinterIp,
                            PrinterPort = subP.PrinterPort,
                        };
                        var sb = new StringBuilder(subP.Name);
                        if (!string.IsNullOrEmpty(subP.NameOfUnit))
                            sb.Append("(" + subP.NameOfUnit + ")");
                        if (so.IsGift)
                            sb.Insert(0, "赠-");
                        labelTemplateData.Title = sb.ToString();

                        foreach (var taste in package.Tastes)
                        {
                            if (string.IsNullOrEmpty(taste.Name))
                                continue;
                            // Empty taste names are skipped; priced tastes read as name plus
                            // "￥price", e.g. a taste of 2 prints as its name followed by "￥2".
                            labelTemplateData.Taste.Add(taste.Price == 0 ? taste.Name : taste.Name + taste.Price.ToString("￥0.##"));
                        }

                        // Sub-product labels are printed once per package bought, using the
                        // package quantity truncated to an integer rather than the sub-product
                        // quantity.
                        printTemplateData.Add(new KeyValuePair<LabelTemplateData, int>(labelTemplateData, (int)so.QuantityOfBuy));
                    }
                    dishCount++;
                }
                else
                {
                    // Unlike package labels, a single product's label carries sale price, member
                    // price, line total and barcode.
                    var labelTemplateData = new LabelTemplateData
                    {
                        ShopName = order.ShopName,
                        SerialNo = order.SerialNoDaily,
                        OrderNo = order.SerialNo,
                        OrderTime = order.OrderTime ?? order.SettleTime,
                        UnitPrice = so.UnitPriceOfSales,
                        UnitPriceOfMember = p.UnitPriceOfMember,
                        TotalPrice = so.TotalOfSales,
                        Phone = user.sv_us_phone,
                        Address = user.address,
                        TableNo = order.TableName,
                        Barcode = p.BarCode,
                        NumberOfDishes = string.Format("{0}/a", (dishCount + 1).ToString()),
                        PrinterId = p.PrinterId,
                        PrinterIp = p.PrinterIp,
                        PrinterPort = p.PrinterPort,
                    };
                    var sb = new StringBuilder(p.Name);
                    if (!string.IsNullOrEmpty(p.NameOfUnit))
                        sb.Append("(" + p.NameOfUnit + ")");
                    if (so.IsGift)
                        sb.Insert(0, "赠-");
                    labelTemplateData.Title = sb.ToString();

                    foreach (var taste in so.Tastes)
                    {
                        if (string.IsNullOrEmpty(taste.Name))
                            continue;
                        labelTemplateData.Taste.Add(taste.Price == 0 ? taste.Name : taste.Name + taste.Price.ToString("￥0.##"));
                    }

                    // Weight-priced products get a single label; others get one label per unit,
                    // the quantity truncated, so 2.5 gives 2 copies.
                    printTemplateData.Add(new KeyValuePair<LabelTemplateData, int>(labelTemplateData, p.PricingMethod != (int)EnumPricingMethod.Weight ? (int)so.QuantityOfBuy : 1));
                    dishCount++;
                }
            }

            // The "a" placeholder is replaced by the final count once all labels exist, e.g. the
            // first of 4 labelled lines reads "1/4".
            foreach (var print in printTemplateData)
            {
                print.Key.NumberOfDishes = print.Key.NumberOfDishes.Replace("a", dishCount.ToString());
            }
            return printTemplateData;
        }
        /// <summary>
        /// 生成下单数据
        /// </summary>
        public static without_list ToDataOfPlaceOrder(this SettleOfOrder order)
        {
            // Product lines are converted one by one through ToOrderProduct; a missing order time
            // falls back to the current time, amounts are rounded to 4 decimal places, and the
            // integer statuses go through Enum.Parse on their decimal text, which accepts any
            // integer value whether or not the enum defines it.
            var data = new without_list
            {
                prlist = order.Products.Select(q => q.ToOrderProduct(order)).ToList(),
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
            };

            // Member and order discounts are passed through as stored fractions, not converted to
            // tenths as on receipts.
            data.sv_member_discount = order.DiscountOfMember;
            data.sv_order_discount = order.Discount;
            return data;
        }

        /// <summary>
        /// 生成结算数据
        /// </summary>
        public static order_list ToDataOfSettle(this SettleOfOrder order, bool isEqual = false)
        {
            // A factor of 1 leaves product prices unchanged; with isEqual it becomes paid divided
            // by the sales total, e.g. 90 paid against 100 of sales gives 0.9, and it is passed
            // into each product's conversion.
            decimal factor = 1;
            if (isEqual)
            {
                // Gift and returned lines are left out of the base total because they carry no
                // charge.
                var total = order.Products.Where(q => !q.IsGift && q.StatusOfReturn != (int)EnumReturnStatus.HasReturn).Sum(q => q.TotalOfSales);
                // If nothing chargeable remains the factor stays 1, which avoids dividing by zero.
                if (total != 0)
                    factor = order.AmountOfPaid / total;
            }

            // order_receivable holds the amount paid while order_receivabley and
            // sv_order_total_money hold the receivable; order_discount is always 1 and the order
            // discount travels in order_discount_new.
            var data = new order_list
            {
                prlist = order.Products.Select(q => q.ToOrderProduct(order, false, factor)).ToList(),
                NotClearTable = order.NotClearTable,
                integral = order.IntegralOfDeduction,
                order_running_id = order.SerialNo,
                sv_without_list_id = order.WithoutListId,
                IsAntiSettlement = order.IsAntiSettlement,
                everyday_serialnumber = order.SerialNoDaily,
                MembershipGradeGroupingIsON = order.SwitchOfMemberGroup,
                rankDemotion = order.SwitchOfRankDemotion,
                availableIntegralSwitch = order.SwitchOfAvailableIntegral,
                rankPromotionIsON = order.SwitchOfRankPromotion,
                order_datetime = order.SettleTime,//订单时间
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
                sv_mr_name = order.MemberName, // 会员名字
                givingtype = order.GivingType,
                deserved = order.Deserved,
                sv_creation_date = order.OrderTime ?? DateTime.Now,
                free_change = order.WipeZero,
                sv_member_discount = order.DiscountOfMember,
                sv_order_total_money = Math.Round(order.AmountOfReceivable, 4), //全部应付
                sv_give_change = Math.Round(order.Change, 4), //零钱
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
                user_id = order.UserId//平台账户ID
            };

            if (isEqual)
            {
                //更新第一个产品的小计 进行结算金额平衡
                var prlist = data.prlist.Where(q => !q.sv_product_is_give && q.sv_return_status != (int)EnumReturnStatus.HasReturn).ToList();
                // Without chargeable lines there is nothing to balance and the data is returned as
                // is.
                if (prlist.Count == 0)
                    return data;

                // Line totals and the paid amount are compared at 2 decimals, since scaling each
                // line by the factor can leave a rounding gap.
                var totalOfSales = prlist.Sum(q => Math.Round(q.product_total, 2));
                var amountOfPaid = Math.Round(data.order_receivable, 2);
                // Any gap is pushed onto a single line so the chargeable lines sum exactly to the
                // amount paid: 100 paid across three lines of 33.33 adds 0.01 to the first.
                if (totalOfSales != amountOfPaid)
                {
                    // The first line with a positive rounded total takes the adjustment, falling
                    // back to the first chargeable line when all are zero.
                    var first = prlist.FirstOrDefault(q => Math.Round(q.product_total, 2) > 0) ?? prlist[0];
                    first.product_total += (amountOfPaid - totalOfSales);
                }
            }
            return data;
        }
    }
}
