/*
 * Drives the counter checkout page: it holds the current settlement order, the selected cart line
 * and the piece count, and exposes commands for searching, stepping through lines, changing
 * quantities, deleting, binding a member, paying and hanging up or recalling orders. Search
 * results go through AddProduct, which sets weight-priced quantities from a barcode, a scale or a
 * weighing dialog. AddProduct then passes the line to PrevAddProduct, which merges or inserts it
 * and keeps Count and ProductIndex in step. Payment and settlement are handed to the resolved
 * settle view model, and Settled copies the result into SettleInfo, whose non-empty OrderNo
 * disables editing until another order is loaded. Order is null until LoadOrder runs, so the
 * commands that read Order.Products depend on it having been called first.
 */
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Threading;

namespace Selvania.Retail.Easy.ViewModels.Counter
{
    /// <summary>
    /// 收银主页控制器
    /// </summary>
    internal sealed class CounterPageController : ViewModelBase<ICounter>
    {
        /// <summary>
        /// 结算单
        /// </summary>
        private SettleOfOrder order;
        /// <summary>
        /// 搜索内容
        /// </summary>
        private string search;
        /// <summary>
        /// 商品件数
        /// </summary>
        private int count;
        /// <summary>
        /// 结算信息
        /// </summary>
        private SettleInfo settleInfo;
        /// <summary>
        /// 结算控制器
        /// </summary>
        private readonly ISettle settle;
        /// <summary>
        /// 当前商品索引
        /// </summary>
        private int productIndex = -1;
        /// <summary>
        /// 电子秤读取器
        /// </summary>
        private readonly IScalesReader scalesReader;
        /// <summary>
        /// 订单读取器
        /// </summary>
        private readonly IOrderReader orderReader;
        /// <summary>
        /// 构造CounterPageController实例。
        /// </summary>
        public CounterPageController()
        {
            // The settle controller is resolved once and receives every order in LoadOrder; its
            // Member supplies the discount in AddProduct.
            settle = Global.Ioc<ISettle>();
            // The exposed settle view model handles payment method, paid amount, settlement and
            // member binding for this page.
            SettleController = Global.Ioc<ISettleViewModel>();
            // 结算控制器随购物车重新计算应收后，刷新界面上的应收
            ((System.ComponentModel.INotifyPropertyChanged)SettleController).PropertyChanged += (sender, e) =>
            {
                // Re-raising Order's notification lets bindings on the order re-read amounts after
                // the settle view model recalculates the receivable; other property names are
                // ignored.
                if (e.PropertyName == "AmountOfReceivable") OnPropertyChanged("Order");
            };
            // Read in AddProduct: a Status of 1 with a positive Weight lets weight-priced products
            // skip the weighing dialog.
            scalesReader = Global.Ioc<IScalesReader>();
            // Only its Count is read, to choose the order picker's type when recalling orders.
            orderReader = Global.Ioc<IOrderReader>();
        }

        #region 命令

        /// <summary>
        /// 商品导航命令
        /// </summary>
        public ICommand NavCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 查询商品命令
        /// </summary>
        public ICommand SearchCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 商品索引命令
        /// </summary>
        /// <remarks>参数：true为下一个、false为前一个。</remarks>
        public ICommand IndexCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 商品计数命令
        /// </summary>
        public ICommand CountCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 结算付款命令
        /// </summary>
        public ICommand PayCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 删除商品命令
        /// </summary>
        public ICommand DeleteCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 会员卡命令
        /// </summary>
        public ICommand MemberCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 挂单命令
        /// </summary>
        public ICommand PlaceOrderCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 初始化命令。
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
            // Nav and Search ignore the parameter and have no can-execute check, so they stay
            // usable after settlement; SearchExecute itself starts a new order in that case.
            NavCommand = new DelegateCommand(obj => NavExecute());
            SearchCommand = new DelegateCommand(obj => SearchExecute());
            // These commands pass the parameter through; PlaceOrderCommand has no can-execute
            // check because PlaceOrderExecute picks hang-up or recall from the cart state.
            IndexCommand = new DelegateCommand(IndexExecute, IndexCanExecute);
            CountCommand = new DelegateCommand(CountExecute, CountCanExecute);
            PayCommand = new DelegateCommand(PayExecute, PayCanExecute);
            DeleteCommand = new DelegateCommand(DeleteExecute, DeleteCanExecute);
            MemberCommand = new DelegateCommand(MemberExecute, MemberCanExecute);
            PlaceOrderCommand = new DelegateCommand(PlaceOrderExecute);
        }

        /// <summary>
        /// 商品导航命令执行方法。
        /// </summary>
        private void NavExecute()
        {
            Global.Ioc<IAppIndex>().ToggleNavBar();
        }

        /// <summary>
        /// 搜索框命令执行方法。
        /// </summary>
        private void SearchExecute()
        {
            // Copying and then clearing Search empties the box before processing, which also
            // re-enables the commands whose can-execute checks require an empty Search.
            string search = Search;
            Search = null;

            // 已结算则加载新单
            if (!string.IsNullOrEmpty(SettleInfo.OrderNo))
                base.AssociatedObject.LoadOrder(null);
            // 取消搜索
            if (string.IsNullOrWhiteSpace(search))
                return;
            // 从本地查询商品，速度更快
            List<Product> items = Global.Ioc<IProductManager>().SearchFromGlobal(-1, -1, search);
            // 查询是否有搜索到的商品
            if (items.Count > 0)
            {
                // Only the first local match is used; its stock is checked for one unit, and the
                // search text is passed on so AddProduct can read a quantity from a 13-character
                // barcode.
                Product product = items[0];
                // 购买前商品库存检查
                ResultInfo<double?> result = Global.Ioc<IInventoryManager>().CanBuy(product.OnlineId, 1);
                if (!result.IsSucc)
                {
                    // A failed stock check prompts and leaves the cart unchanged.
                    PromptHelper.Show(result.Msg, 1000);
                    return;
                }
                AddProduct(product, search);
            }
            else
            {
                // 散件商品 且 支持金额汇总
                if (double.TryParse(search, out double pricing) && pricing > 0 && pricing <= 100)
                {
                    // Reached when nothing matches and the text parses to a number above 0 and at
                    // most 100: "12.5" becomes an ad-hoc line priced 12.5 with OnlineId -1, added
                    // without search text so it is not flagged as scanned. "150" fails the range
                    // and, being shorter than 8 characters, the pattern below, so it ends at the
                    // no-product prompt.
                    Product product = new Product
                    {
                        OnlineId = -1,
                        Name = "无码商品",
                        UnitPriceOfOriginal = pricing
                    };
                    AddProduct(product);
                    return;
                }
                // Text of 8 to 21 letters, digits, spaces or hyphens is looked up online through
                // the new-product dialog, with CanNoSave set; the product comes back through
                // Completed.
                if (Regex.IsMatch(search, "^[a-zA-Z\\d\\s\\-]{8,21}$"))
                {
                    // 创建添加商品对象
                    INewProduct newProduct = Global.Ioc<INewProduct>();
                    newProduct.CanNoSave = true;
                    // 当搜索无结果时，则查询在线商品
                    newProduct.GetProductInfoByBarCode(search);
                    newProduct.Completed = n =>
                    {
                        // A result with OnlineId -1 is added without the search text, like the
                        // ad-hoc lines above, so no barcode flag or barcode quantity parsing
                        // applies.
                        if (n.OnlineId == -1)
                        {
                            AddProduct(n);
                        }
                        else
                            AddProduct(n, search);
                    };
                    newProduct.Show();
                }
                else
                {
                    // 查询商品失败提示
                    PromptHelper.Show("暂无商品", 1000);
                }
            }
        }


        /// <summary>
        /// 切换商品索引命令验证方法。
        /// </summary>
        /// <param name="obj">当为true则为下一个、false则为前一个。</param>
        private bool IndexCanExecute(object obj)
        {
            // Line navigation is disabled while search text is pending or the order is settled.
            if (!string.IsNullOrEmpty(Search) || !string.IsNullOrEmpty(SettleInfo.OrderNo))
                return false;
            // With 3 lines and ProductIndex 2, true gives 3, which is out of range, so Next is
            // disabled; with an empty cart (ProductIndex -1) true gives 0, which also fails
            // because no line exists.
            int index = ProductIndex + (obj.ToObject<bool>() ? 1 : -1);
            if (index < 0 || index >= Order.Products.Count)
                return false;
            return true;
        }

        /// <summary>
        /// 切换商品索引命令执行方法。
        /// </summary>
        /// <param name="obj">当为true则为下一个、false则为前一个。</param>
        private void IndexExecute(object obj)
        {
            // Recomputes the same target as IndexCanExecute without re-checking it, so it relies
            // on the command's can-execute gate.
            int index = ProductIndex + (obj.ToObject<bool>() ? 1 : -1);
            // 更新当前商品索引
            ProductIndex = index;
        }

        /// <summary>
        /// 商品数量选择命令验证方法。
        /// </summary>
        /// <param name="obj">当为0时为返回，为-1是为减，为1时则为加。</param>
        private bool CountCanExecute(object obj)
        {
            // Quantity changes need a selected line (ProductIndex 0 or more) in an unsettled order
            // with no pending search text.
            if (!string.IsNullOrEmpty(Search) || !string.IsNullOrEmpty(SettleInfo.OrderNo) || ProductIndex < 0)
                return false;
            return true;
        }

        /// <summary>
        /// 商品数量选择命令执行方法。
        /// </summary>
        /// <param name="obj">当为0时为点击数字按钮，为-1是为减，为1时则为加。</param>
        private void CountExecute(object obj)
        {
            int val = obj.ToObject<int>();
            // The line is used for stock checks and weighing, its Product for the pricing method
            // and id.
            SettleOfProduct product = Order.Products[ProductIndex];
            Product _product = product.Product;
            // 点击加按钮
            if (val > 0)
            {
                // 购买前商品库存检查 
                ResultInfo<double?> result = Global.Ioc<IInventoryManager>().CanBuy(product, 1);
                // Plus checks stock for one more unit of the line before changing anything; a
                // failure prompts and changes nothing.
                if (!result.IsSucc)
                {
                    // 缺货提示
                    PromptHelper.Show(result.Msg, 1000);
                    return;
                }
                // 按件商品
                if (_product.PricingMethod == PricingMethod.Pieces)
                    Count++;
                // Weight-priced lines also grow by 1 here but leave Count alone, since Count
                // counts each of them as one item.
                product.QuantityOfBuy++;
                product.CalculatePrice();
            }
            // 点击减按钮
            else if (val < 0)
            {
                // 商品数量小于0，则执行移除购物车
                if (product.QuantityOfBuy - 1 <= 0)
                    RemoveAtProduct();
                else
                {
                    // 按件商品
                    if (_product.PricingMethod == PricingMethod.Pieces)
                        Count--;
                    // Reached when the quantity stays above 0 after subtracting 1, e.g. 3 becomes
                    // 2 and a piece line lowers Count by 1; a line at 1 or less was removed above,
                    // and RemoveAtProduct adjusted Count.
                    product.QuantityOfBuy--;
                    product.CalculatePrice();
                }
            }
            // 点击数字按钮
            else
            {
                // 按重商品
                if (_product.PricingMethod == PricingMethod.Weighting)
                {
                    // 创建称重对象
                    IProductWeighting weighting = Global.Ioc<IProductWeighting>();
                    // Weight-priced lines open the weighing dialog: Verify checks stock only for
                    // the change from the current quantity, e.g. 0.5 to 0.8 checks 0.3, and
                    // Confirmed replaces the line at ProductIndex, leaving Count unchanged since
                    // the line still counts once.
                    weighting.Product = product;
                    weighting.Verify = w =>
                    {
                        // 购买前商品库存检查 
                        ResultInfo<double?> result = Global.Ioc<IInventoryManager>().CanBuy(_product.OnlineId, w - product.QuantityOfBuy);
                        return result;
                    };
                    weighting.Confirmed = p =>
                    {
                        // 更新购物车商品信息
                        Order.Products[ProductIndex] = p;
                    };
                    weighting.Show();
                }
                else
                {
                    // 检查是否有权限
                    if (!Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeProductNumber)
                    {
                        // 没权限提示
                        PromptHelper.Show("您没权限修改商品数量！", 1000);
                        return;
                    }
                    // 创建购买数量选择对象
                    INumberKeypad picker = Global.Ioc<INumberKeypad>();
                    // Piece-priced lines use the keypad, seeded with the current quantity;
                    // VerifyOfShopping and ConfirmOfShopping both read the line at ProductIndex
                    // when they run.
                    picker.Number = product.QuantityOfBuy;
                    picker.Title = "数量";
                    picker.Tips = "请输入整数";
                    // 添加验证
                    picker.Verify = VerifyOfShopping;
                    //添加确认回调
                    picker.Confirmed = ConfirmOfShopping;
                    picker.Show();
                }
            }
        }

        /// <summary>
        /// 结算付款命令验证方法。
        /// </summary>
        /// <param name="obj">付款支付方式。</param>
        private bool PayCanExecute(object obj)
        {
            // Payment needs a non-empty, unsettled cart and no pending search text.
            if (!string.IsNullOrEmpty(Search) || Order.Products.Count == 0 || !string.IsNullOrEmpty(SettleInfo.OrderNo))
                return false;
            return true;
        }

        /// <summary>
        /// 结算付款命令执行方法。
        /// </summary>
        /// <param name="obj">付款支付方式。</param>
        private void PayExecute(object obj)
        {
            // Repeats the can-execute conditions so a direct Execute call on an ineligible order
            // does nothing.
            if (!string.IsNullOrEmpty(Search) || Order.Products.Count == 0 || !string.IsNullOrEmpty(SettleInfo.OrderNo))
                return;
            // The parameter is the payment method name; a stored-value card is refused before the
            // dialog opens when no member is bound, because its verify step reads the member's
            // balance.
            string key = obj as string;
            if (key == "储值卡" && SettleController.Member == null)
            {
                PromptHelper.Show("请先绑定会员卡", 1000);
                return;
            }
            // The dialog gets the amount due (AmountOfPaid) and the method; its controller calls
            // Verify with the entered amount and, when that passes, closes and calls Confirmed.
            new Views.Counter.EasyPay(Order.AmountOfPaid, key)
            {
                Verify = pay =>
                {
                    ResultInfo<bool> result = new ResultInfo<bool>();
                    // Underpayment fails with the remainder shown to at most two decimals, e.g.
                    // 35.5 due and 30 entered gives 5.5; overpayment passes only for cash, and a
                    // stored-value card also needs a balance of at least the entered amount.
                    if (pay < Order.AmountOfPaid)
                    {
                        result.Msg = string.Format("待收{0}元", (Order.AmountOfPaid - pay).ToString("0.##"));
                        return result;
                    }
                    if (pay > Order.AmountOfPaid && key != "现金")
                    {
                        result.Msg = "仅现金支持找零";
                        return result;
                    }
                    if (key == "储值卡" && SettleController.Member.Balance < pay)
                    {
                        result.Msg = "会员余额不足";
                        return result;
                    }
                    result.IsSucc = true;
                    return result;
                },
                Confirmed = pay =>
                {
                    // The order matters: the method is set first, then the paid amount, then
                    // settlement runs with both in place.
                    SettleController.PaymentCommand.Execute(key);
                    SettleController.ChangedPaymentMoneyA(pay);
                    SettleController.SettleCommand.Execute(null);
                }
            }.Show();
        }

        /// <summary>
        /// 删除商品命令验证方法。
        /// </summary>
        /// <param name="obj">参数为空。</param>
        private bool DeleteCanExecute(object obj)
        {
            if (!string.IsNullOrEmpty(Search) || !string.IsNullOrEmpty(SettleInfo.OrderNo) || ProductIndex < 0)
                return false;
            return true;
        }

        /// <summary>
        /// 删除商品命令执行方法。
        /// </summary>
        /// <param name="obj">参数为空。</param>
        private void DeleteExecute(object obj)
        {
            // Same guard as DeleteCanExecute, repeated for direct Execute calls.
            if (!string.IsNullOrEmpty(Search) || !string.IsNullOrEmpty(SettleInfo.OrderNo) || ProductIndex < 0)
                return;
            RemoveAtProduct();
        }

        /// <summary>
        /// 会员卡命令验证方法。
        /// </summary>
        /// <param name="obj">参数为空。</param>
        private bool MemberCanExecute(object obj)
        {
            if (!string.IsNullOrEmpty(Search) || !string.IsNullOrEmpty(SettleInfo.OrderNo))
                return false;
            return true;
        }

        /// <summary>
        /// 会员卡命令执行方法。
        /// </summary>
        /// <param name="obj">参数为空。</param>
        private void MemberExecute(object obj)
        {
            // A bound member is first cleared through the no-member command, so the member search
            // always starts from an unbound state.
            if (SettleController.Member != null)
                // 执行无会员按钮
                SettleController.NoMemberCommand.Execute(null);
            // 执行会员搜索命令
            SettleController.SearchCommand.Execute(null);
        }

        /// <summary>
        /// 挂单命令执行方法。
        /// </summary>
        /// <param name="obj">参数为空。</param>
        private void PlaceOrderExecute(object obj)
        {
            // 进行挂单操作方式
            bool isPlaceOrder = Order.Products.Count > 0 && string.IsNullOrEmpty(SettleInfo.OrderNo);
            // 挂单
            if (isPlaceOrder)
                PlaceOrder();
            // 取单
            else
            {
                //打开获取挂单的对话框
                IOrderPicker orderPicker = Global.Ioc<IOrderPicker>();
                // Recall path, taken when the cart is empty or the current order is settled; a
                // non-empty unsettled cart is hung up instead.
                orderPicker.IsAntiSettlement = false;
                // The picker gets type -1 when the order reader's Count is 0, otherwise the
                // hang-up status; taking and receiving an order both load it through the
                // associated view.
                orderPicker.Type = orderReader.Count == 0 ? -1 : (int)OrderStatus.HangUp;
                //添加获取取单的方法
                orderPicker.Taked = base.AssociatedObject.LoadOrder;
                //添加获取退销的方法
                orderPicker.Received = base.AssociatedObject.LoadOrder;
                //打开对话框
                orderPicker.Show();
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 加载订单
        /// </summary>
        /// <param name="order">待结算对象。</param>
        public void LoadOrder(SettleOfOrder order)
        {
            // 查单
            if (order != null)
                Order = order;
            // 新订单
            else
            {
                // A null argument starts a new order with the user id, the salesclerk name (or the
                // user's code name when that is null) and the shop name; a non-null order is shown
                // as given.
                Order = new SettleOfOrder
                {
                    UserId = Global.Setting.User.UserId,
                    Creator = Global.Setting.Salesclerk.Name ?? Global.Setting.User.CodeName,
                    ShopName = Global.Setting.User.Shop.Name
                };
            }
            // IsAddNew is cleared for both cases; selection moves to the last line, which is -1
            // for an empty cart, and Count is rebuilt from the lines before the order reaches the
            // settle controller.
            Order.IsAddNew = false;
            // 重置索引
            ProductIndex = Order.Products.Count - 1;
            CalculateCount();
            // Switches the app menu to the counter entry before the settle controller gets the
            // order.
            Global.Ioc<IAppIndex>().SelectMenu("收银");
            //加载新单
            settle.LoadOrder(Order);
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            // Leaves Order null with no selection and a new SettleInfo whose OrderNo is unset, so
            // the page counts as unsettled; LoadOrder must run before any command reads
            // Order.Products.
            Order = null;
            ProductIndex = -1;
            Count = 0;
            SettleInfo = new SettleInfo();
            settle.Reset();
        }
        /// <summary>
        /// 已完成
        /// </summary>
        public void Settled()
        {
            //更新订单信息
            SettleInfo.OrderNo = Order.SerialNo;
            // Setting OrderNo marks the page settled: edit, pay, index and member commands are
            // disabled, the next search loads a new order, and place-order opens the picker.
            // AmountOfOrder and Paid both take the order's paid amount.
            SettleInfo.AmountOfOrder = SettleInfo.Paid = Order.AmountOfPaid;
            SettleInfo.Pay = Order.PaymentMoneyA;
            SettleInfo.Change = Order.Change;

            // The bound member is updated locally: a stored-value card payment lowers the balance
            // by the first payment amount, and points grow by earned minus deducted, e.g. 50
            // earned and 20 used adds 30.
            if (SettleController.Member != null)
            {
                // 储值卡支付
                if (Order.PaymentTypeA == "储值卡")
                    SettleController.Member.Balance -= Order.PaymentMoneyA;
                // 增加积分
                SettleController.Member.IntegralAvailable += Order.Integral - Order.IntegralOfDeduction;
            }
        }

        /// <summary>
        /// 添加商品
        /// </summary>
        /// <param name="_product">商品对象。</param>
        /// <param name="search">搜索字符串。</param>
        private void AddProduct(Product _product, string search = null)
        {
            // The member discount is applied, with 1 used when GetDiscount returns null; the line
            // starts at quantity 1, is marked new, and is flagged as scanned only when search text
            // came with it.
            double? discount = _product.GetDiscount(settle.Member);
            SettleOfProduct product = _product.ToSettleOfProduct(1, discount.HasValue ? discount.Value : 1);
            product.IsNew = true;
            product.IsByBarCode = !string.IsNullOrEmpty(search);

            // 检查商品编码
            bool isHSPL = !string.IsNullOrEmpty(search) && search.Length == 13 && search.Substring(2, 5) == _product.ProductNo;
            // 检查商品类型
            if (_product.PricingMethod == PricingMethod.Weighting)
            {
                // 海鲜扫码获取的条码
                if (isHSPL)
                {
                    // 获取第八到十二位
                    double number = string.Join(".", search.Substring(7, 3), search.Substring(10, 2)).ToObject<double>();
                    // For a 13-character search whose characters 2 to 6 equal the product number,
                    // characters 7 to 9 and 10 to 11 are joined with a dot, e.g. "2100123012507"
                    // for product number "00123" gives "012.50", so 12.5; a value of 0 or less
                    // adds nothing and shows no prompt.
                    if (number > 0)
                    {
                        // The value is divided by the unit price and rounded to two places, e.g.
                        // 12.5 at 25 per unit gives quantity 0.5.
                        product.QuantityOfBuy = Math.Round(number / _product.UnitPriceOfOriginal, 2);
                        // 进行价格计算
                        product.CalculatePrice();
                        // 添加购物车
                        PrevAddProduct(product);
                    }
                }
                //第三方电子称
                else if (scalesReader.Status == 1 && scalesReader.Weight > 0)
                {
                    // A third-party scale with Status 1 and a positive reading supplies the
                    // quantity directly, with no dialog.
                    product.QuantityOfBuy = scalesReader.Weight;
                    // 进行价格计算
                    product.CalculatePrice();
                    // 添加购物车
                    PrevAddProduct(product);
                }
                // 电子称
                else
                {
                    // 创建称重对象
                    IProductWeighting weighting = Global.Ioc<IProductWeighting>();
                    // Otherwise the weighing dialog collects the weight; Verify checks stock for
                    // the full weight because the line is new, and Confirmed passes the weighed
                    // line to PrevAddProduct.
                    weighting.Product = product;
                    weighting.Verify = w =>
                    {
                        // 购买前商品库存检查 
                        ResultInfo<double?> result = Global.Ioc<IInventoryManager>().CanBuy(_product.OnlineId, w);
                        return result;
                    };
                    weighting.Confirmed = PrevAddProduct;
                    weighting.Show();
                }
                // Weight-priced products stop here so they never reach the quantity-1 piece path
                // below.
                return;
            }
            // 添加购物车
            PrevAddProduct(product);
        }
        /// <summary>
        /// 添加商品
        /// </summary>
        /// <param name="product">已选购商品对象。</param>
        private void PrevAddProduct(SettleOfProduct product)
        {
            // 查找购物车是否已存在商品
            Product _product = product.Product;
            // A line matches on OnlineId; for ids of 0 or less, such as -1 for ad-hoc lines, name
            // and unit price must match too, so two ad-hoc lines at 12.5 merge while 12.5 and 10
            // stay separate. On a merge, piece lines add their quantity to Count, weight lines
            // leave Count alone as they already count once, and the merged line is recalculated
            // and selected.
            SettleOfProduct _p = Order.Products.FirstOrDefault(q => q.Product.OnlineId == _product.OnlineId && (q.Product.OnlineId > 0 || (q.Product.Name == _product.Name && q.Product.UnitPriceOfOriginal == _product.UnitPriceOfOriginal)));
            // 新增
            if (_p == null)
            {
                // 退商品不能增加
                if (product.StatusOfReturn != ReturnStatus.OfReturned)
                {
                    // 增加件数
                    if (_product.PricingMethod == PricingMethod.Pieces)
                        Count += (int)product.QuantityOfBuy;
                    else
                        Count++;
                }
                // 更新商品信息
                Order.Products.Insert(0, product);
                // 跳转至最新一条数据
                ProductIndex = 0;
                // A new line goes to the top and is selected; Count grows by the truncated
                // quantity for piece lines or by 1 for others, and not at all for returned lines.
                return;
            }
            // 修改
            // 退商品不能增加
            if (product.StatusOfReturn != ReturnStatus.OfReturned)
            {
                // 按件商品
                if (_product.PricingMethod == PricingMethod.Pieces)
                    // 增加件数
                    Count += (int)product.QuantityOfBuy;
            }
            // 更新数量
            _p.QuantityOfBuy += product.QuantityOfBuy;
            // 进行价格计算
            _p.CalculatePrice();
            // 跳转至当前修改商品的位置
            ProductIndex = Order.Products.IndexOf(_p);
        }

        /// <summary>
        /// 删除商品
        /// </summary>
        private void RemoveAtProduct()
        {
            // Count drops by the truncated quantity for piece lines or by 1 otherwise, skipping
            // returned lines. The new index is worked out from the count before removal, so a sole
            // line at 0 leaves -1 and a line above 0 selects the previous one.
            if (ProductIndex < 0)
                return;
            //当前选中的购物车商品
            SettleOfProduct product = Order.Products[ProductIndex];
            // 退商品不能减
            if (product.StatusOfReturn != ReturnStatus.OfReturned)
            {
                // 按件商品
                if (product.Product.PricingMethod == PricingMethod.Pieces)
                    // 减少件数
                    Count -= (int)product.QuantityOfBuy;
                else
                    Count--;
            }
            // 更新商品索引
            ProductIndex = ProductIndex > 0 ?
                ProductIndex - 1 : ProductIndex >= Order.Products.Count - 1 ?
                -1 : ProductIndex + 1;
            // 移除当前选中的购物车商品
            Order.Products.Remove(product);
        }

        /// <summary>
        /// 计算购物车商品总件数
        /// </summary>
        private void CalculateCount()
        {
            // Rebuilds Count with the same rules as the incremental updates: returned lines
            // skipped, piece lines add their quantity truncated to int, others add 1, e.g. 3
            // pieces plus 0.75 kg gives 4.
            int count = 0;
            foreach (SettleOfProduct _product in Order.Products)
            {
                // 退商品不能增加
                if (_product.StatusOfReturn == ReturnStatus.OfReturned)
                    continue;
                // 按件商品
                if (_product.Product.PricingMethod == PricingMethod.Pieces)
                    // 增加件数
                    count += (int)_product.QuantityOfBuy;
                else
                    count++;
            }
            // 赋值
            Count = count;
        }

        /// <summary>
        /// 商品数量验证
        /// </summary>
        /// <param name="val">数值。</param>
        private ResultInfo<bool> VerifyOfShopping(double val)
        {
            // Negatives fail, piece lines reject fractions such as 2.5, and stock is checked only
            // for the difference, e.g. 3 to 5 checks 2 more. Zero passes and ConfirmOfShopping
            // then removes the line: RemoveAtProduct sees quantity 0 and subtracts nothing, so the
            // final Count update does it all, e.g. 3 to 0 lowers Count by 3.
            ResultInfo<bool> result = new ResultInfo<bool>();
            SettleOfProduct sp = Order.Products[ProductIndex];
            Product product = sp.Product;
            // 负数
            if (val < 0)
            {
                result.Msg = "不能输入负数！";
                return result;
            }
            // 按件商品
            if (product.PricingMethod == PricingMethod.Pieces && (int)val != val)
            {
                result.Msg = "请输入整数";
                return result;
            }
            // 购买前商品库存检查 
            ResultInfo<double?> tmp = Global.Ioc<IInventoryManager>().CanBuy(sp, val - sp.QuantityOfBuy);
            result.IsSucc = tmp.IsSucc;
            result.Msg = tmp.Msg;
            return result;
        }
        /// <summary>
        /// 确认件选购商品数相关操作
        /// </summary>
        /// <param name="val">数值。</param>
        private void ConfirmOfShopping(double val)
        {

            // 获取当前选择商品的对象
            SettleOfProduct so = Order.Products[ProductIndex];
            // 获取当前选择商品的购买数量
            double quantityOfBuy = so.QuantityOfBuy;
            // 更新商品选择购买的数量
            so.QuantityOfBuy = val;
            // 商品购买数量大于0，则计算合计金额，反之为0则移除当前商品
            if (so.QuantityOfBuy > 0)
                so.CalculatePrice();
            else
                RemoveAtProduct();
            // 更新订单总件数
            Count += (int)(val - quantityOfBuy);
        }

        /// <summary>
        /// 挂单
        /// </summary>
        private void PlaceOrder()
        {
            // 检查是否有权限
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanPlaceOrder)
            {
                // Hanging up needs the salesclerk's place-order permission; otherwise only a
                // prompt is shown.
                PromptHelper.Show("您没权限当前操作！", 1000);
                return;
            }
            IConfirm confirm = Global.Ioc<IConfirm>();
            confirm.Text = "是否确认挂单？";
            //挂单回调方法
            confirm.Confirmed = ConfirmedOfPlaceOrder;
            confirm.Show();
        }
        /// <summary>
        /// 挂单确认回调方法。
        /// </summary>
        private void ConfirmedOfPlaceOrder()
        {   
            // 记录门店
            Order.ShopName = Global.Setting.User.Shop.Name;
            // IsCanceled stops the hang-up only if set before the serial number arrives; later it
            // only suppresses the failure prompt, and a successful hang-up still prints and starts
            // a new order.
            ILoading loading = Global.Ioc<ILoading>();
            loading.Text = "正在挂单...";
            loading.Show();
            // 启动一个新线程执行挂单操作
            ThreadHelper.CreateThread(state =>
            {
                ResultInfo<string> result = new ResultInfo<string>();
                // The current Order is the thread state; a serial number is fetched, offline or
                // with the token, only when the order has none, and a failure closes the loading
                // dialog and prompts on the UI thread.
                if (string.IsNullOrEmpty(state.SerialNo))
                {
                    // 获取单号
                    ResultInfo<string> tmp = Global.IsOffline ? DAL.ProductService.GetSerialNoOffline() : DAL.ProductService.GetSerialNo(Global.Setting.Token);
                    if (loading.IsCanceled)
                        return;
                    if (!tmp.IsSucc)
                    {
                        result.Msg = tmp.Msg;
                        DispatcherHelper.Invoke((a, b) =>
                        {
                            loading.Close();
                            PromptHelper.Show(a.Msg, 1000);
                        }, result, state);
                        return;
                    }
                    state.SerialNo = tmp.Data;
                }
                // Order time is stamped unless the order is an anti-settlement, and only new lines
                // get the time and serial number, so lines from an earlier hang-up keep theirs.
                if (!state.IsAntiSettlement)
                    state.OrderTime = DateTime.Now;
                foreach (SettleOfProduct b in state.Products.Where(q => q.IsNew))
                {
                    b.OrderTime = DateTime.Now;
                    b.SerialNo = state.SerialNo;
                }
                result = DAL.ProductService.PlaceOrder(Global.Setting.Token, state);
                // The result and the order reach the UI-thread callback as a and b; on success the
                // service's serial number replaces the order's before printing.
                DispatcherHelper.Invoke((a, b) =>
                {
                    loading.Close();
                    // 挂单失败
                    if (!a.IsSucc)
                    {
                        if (!loading.IsCanceled)
                            PromptHelper.Show(a.Msg, 1000);
                        return;
                    }
                    //更新单号
                    PromptHelper.Show("挂单成功", 1000);
                    b.SerialNo = a.Data;
                    // 完成挂单操作
                    CompletedOfPlaceOrder();

                }, result, state);
            }, Order);
        }
        /// <summary>
        /// 完成挂单操作
        /// </summary>
        private void CompletedOfPlaceOrder()
        {
            // 打印宾客单
            Print();
            // Loading a new order comes after Print, which reads the still-current hung-up Order.
            base.AssociatedObject.LoadOrder(null);
        }
        /// <summary>
        /// 打印挂单宾客单
        /// </summary>
        private void Print()
        {
            // 获取结算单
            PrinterTemplateData data = Order.ToPrinterTemplateDataFromWithoutList(Global.Setting.User.Shop);
            // The slip data is built from the order and shop, given its own title, and printed
            // with the hang-up template.
            data.Title = "宾客单";
            IPrintBuilder builder = Global.Ioc<IPrintBuilder>();
            builder.PrinterTemplateData = data;
            builder.PrinterTemplateType = PrinterTemplateType.PlaceOrder;
            builder.Print();
        }
        #endregion

        #region 属性
        /// <summary>
        /// 结算单
        /// </summary>
        public SettleOfOrder Order
        {
            get
            {
                return order;
            }
            private set
            {
                // The setter is private, so within this class only LoadOrder and Reset replace the
                // order.
                this.Set(ref order, value, q => q.Order);
            }
        }

        /// <summary>
        /// 搜索内容
        /// </summary>
        public string Search
        {
            get
            {
                return search;
            }
            set
            {
                // Any non-empty Search counts as pending input that disables most commands;
                // SearchExecute clears it before acting.
                this.Set(ref search, value, q => q.Search);
            }
        }

        /// <summary>
        /// 当前商品索引
        /// </summary>
        public int ProductIndex
        {
            get
            {
                return productIndex;
            }
            set
            {
                // -1 means no selection; otherwise it indexes Order.Products, where new lines are
                // inserted at 0.
                this.Set(ref productIndex, value, q => q.ProductIndex);
            }
        }

        /// <summary>
        /// 商品件数
        /// </summary>
        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                // Counts piece units plus one per other line, excluding returned lines; updated
                // incrementally and rebuilt by CalculateCount.
                this.Set(ref count, value, q => q.Count);
            }
        }
        /// <summary>
        /// 结算控制器
        /// </summary>
        public ISettleViewModel SettleController
        {
            // Assigned once in the constructor.
            get;
        }

        /// <summary>
        /// 结算信息
        /// </summary>
        public SettleInfo SettleInfo
        {
            get
            {
                return settleInfo;
            }
            set
            {
                // A non-empty OrderNo here is the settled flag most commands check; Reset swaps in
                // a whole new instance.
                this.Set(ref settleInfo, value, q => q.SettleInfo);
            }
        }
        #endregion
    }
}
