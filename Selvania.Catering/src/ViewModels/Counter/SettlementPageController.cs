/*
 * Runs the checkout for one order: choosing a payment method, member and coupon, working out the
 * amount due and change, settling online or offline, then stock, printing and table cleanup.
 * LoadOrder attaches an order and watches its product lines, so any line edit re-runs Calculate.
 * Calculate is the single place that rebuilds the order's coupon amount, paid amount, receivable,
 * payment money and change. Settlement runs on a worker thread with the order as state, and the
 * result is marshalled back to the dispatcher. CompletedOfSettle then does stock, printing and
 * view closing, and OnSettled clears all state for the next order.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;

namespace Selvania.Catering.ViewModels.Counter
{
    /// <summary>
    /// 结算控制器
    /// 支付方式、会员、结账（在线/离线）、打印
    /// </summary>
    public class SettlementPageController : ViewModelBase<ISettle>, ISettleViewModel
    {
        #region 字段

        private SettleOfOrder order;//订单
        private Member member;//会员
        private double amountOfReceivable;//应收
        private string paymentTypeA;//支付方式
        private double paymentMoneyA;//实收
        private double change;//找零
        private CouponModel coupon;//优惠券

        #endregion

        #region 命令

        public ICommand PayCommand { get; private set; }
        public ICommand PaymentCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }
        public ICommand CashBoxCommand { get; private set; }
        public ICommand SettleCommand { get; private set; }
        public ICommand NoMemberCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();

            // PayCommand and SettleCommand can execute only while an order is loaded.
            // NoMemberCommand clears the member through the Member setter, so the same
            // recalculation as a member switch runs.
            this.PayCommand = new DelegateCommand(PayExecute, obj => this.Order != null);
            this.PaymentCommand = new DelegateCommand(PaymentExecute);
            this.SearchCommand = new DelegateCommand(obj => SearchExecute());
            this.CashBoxCommand = new DelegateCommand(obj => CashBoxExecute());
            this.SettleCommand = new DelegateCommand(obj => SettleExecute(), obj => this.Order != null);
            this.NoMemberCommand = new DelegateCommand(obj => this.Member = null);
        }

        /// <summary>
        /// 选择支付方式并按当前实收结账
        /// </summary>
        private void PayExecute(object obj)
        {
            // Picking "优惠券" opens the coupon selector instead of settling. The cashier then picks
            // a real payment method, which settles with the coupon already applied.
            this.PaymentExecute(obj);
            //优惠券只选券，再选支付方式结账
            if (obj as string != "优惠券") this.SettleExecute();
        }

        /// <summary>
        /// 选择支付方式
        /// </summary>
        private void PaymentExecute(object obj)
        {
            var name = obj as string;
            if (string.IsNullOrEmpty(name)) return;
            if (name == "优惠券")
            {
                this.CouponExecute();
                return;
            }
            this.PaymentTypeA = name;
            //非现金不找零，实收即应收；现金按已输入的实收找零
            this.ChangedPaymentMoneyA(name != "现金" ? this.AmountOfReceivable : this.PaymentMoneyA);
        }

        /// <summary>
        /// 查询会员（卡号/手机号）
        /// </summary>
        private void SearchExecute()
        {
            var input = Global.Ioc<IInputText>();
            input.Label = "会员卡号/手机号";
            input.Confirmed = search =>
            {
                // Only the first match is used; a failed call or an empty result shows a short
                // prompt and leaves the current member unchanged.
                var result = MemberService.GetMemberList(Global.Setting.Token, 1, 1, search);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg, 1000);
                    return;
                }
                var found = result.Data.Item2.FirstOrDefault();
                if (found == null)
                {
                    PromptHelper.Show("未找到会员", 1000);
                    return;
                }
                // Assigning Member triggers OnMemberChanged, which drops any coupon and
                // recalculates every line with the new member's discount.
                this.Member = found;
            };
            input.Show();
        }

        /// <summary>
        /// 选择会员的优惠券
        /// </summary>
        private void CouponExecute()
        {
            if (this.Member == null)
            {
                PromptHelper.Show("请先选择会员", 1000);
                return;
            }
            var selector = Global.Ioc<ICouponSelector>();
            // The selector is keyed by the member's OnlineId, so a member must be chosen before a
            // coupon can be.
            selector.MemberId = this.Member.OnlineId;
            selector.Picked = this.PickCoupon;
            selector.Show();
        }

        /// <summary>
        /// 使用优惠券并重新计算应收
        /// </summary>
        private void PickCoupon(CouponModel coupon)
        {
            if (this.Order == null) return;
            // Checks against Order.AmountOfReceivable, which Calculate sets to the pre-coupon
            // total. Calculate repeats the same threshold check later, so a coupon that stops
            // qualifying after line edits is dropped.
            if (this.Order.AmountOfReceivable < coupon.sv_coupon_use_conditions)
            {
                PromptHelper.Show(string.Format("满{0}元可用", coupon.sv_coupon_use_conditions), 1000);
                return;
            }
            this.Coupon = coupon;
            this.Calculate();
        }

        /// <summary>
        /// 打开钱箱
        /// </summary>
        private void CashBoxExecute()
        {
            // Prints a document through StandardPrintController, which prints without showing a
            // progress dialog.
            PrintDocument pd = new PrintDocument();
            pd.PrintController = new StandardPrintController();
            pd.Print();
        }

        /// <summary>
        /// 结账
        /// </summary>
        private void SettleExecute()
        {
            // Validation runs first, so the scan-pay branch also requires products, enough paid
            // money and, for "储值卡", a member with enough balance.
            var check = this.CheckSettle();
            if (!check.IsSucc)
            {
                PromptHelper.Show(check.Msg, 1000);
                return;
            }
            //扫码支付与在线的微信、支付宝按付款码结账（记账的不收款）
            if (this.PaymentTypeA == "扫码支付" || this.PaymentTypeA == "微信" || this.PaymentTypeA == "支付宝")
            {
                this.ScanPayExecute();
                return;
            }

            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在结账...";
            loading.Show();

            // The current Order is passed as thread state and handed back to the dispatcher
            // callback together with the result. CompletedOfSettle therefore works on the order
            // that was settled, even though Reset later clears this.Order.
            ThreadHelper.CreateThread(state =>
            {
                var result = this.Settle(state);
                DispatcherHelper.Invoke(new Action<ResultInfo<string>, SettleOfOrder>((a, b) =>
                {
                    loading.Close();
                    if (!a.IsSucc)
                    {
                        // A failure message is not shown if the user cancelled the loading dialog.
                        if (!loading.IsCanceled) PromptHelper.Show(a.Msg);
                        return;
                    }
                    PromptHelper.Show("结账成功", 1000);
                    this.CompletedOfSettle(b);
                }), result, state, DispatcherPriority.Normal);
            }, this.Order, ThreadPriority.Normal);
        }

        /// <summary>
        /// 扫码支付：扫入顾客的付款码，按付款码结账，顾客付款后才结账完成
        /// </summary>
        private void ScanPayExecute()
        {
            var scan = Global.Ioc<IScanCode>();
            scan.Amount = this.AmountOfReceivable;
            // Verify returns success as soon as the code is accepted; the real payment outcome
            // arrives later on the dispatcher. Status is set to 1 while settling, then to 2 on
            // success or 3 on failure.
            scan.Verify = code =>
            {
                this.Order.Authcode = code;
                scan.Status = 1;
                ThreadHelper.CreateThread(state =>
                {
                    var result = this.SettleByPayCode(state);
                    DispatcherHelper.Invoke(new Action<ResultInfo<string>, SettleOfOrder>((a, b) =>
                    {
                        if (!a.IsSucc)
                        {
                            // The authcode is cleared on failure so the next scan supplies a fresh
                            // code rather than re-sending the rejected one.
                            b.Authcode = null;
                            scan.Status = 3;
                            PromptHelper.Show(a.Msg);
                            return;
                        }
                        scan.Status = 2;
                        scan.Close();
                        PromptHelper.Show("结账成功", 1000);
                        this.CompletedOfSettle(b);
                    }), result, state, DispatcherPriority.Normal);
                }, this.Order, ThreadPriority.Normal);
                return new ResultInfo<bool> { IsSucc = true, Data = true };
            };
            scan.Show();
        }

        #endregion

        #region 公共方法

        public void Attach(ISettle view)
        {
            base.Attach<ISettle>(view);
        }

        public void LoadOrder(SettleOfOrder order)
        {
            // The old order's handlers are detached before switching, so a replaced order no
            // longer triggers recalculation here.
            this.Watch(this.Order, false);
            this.Order = order;
            this.Watch(order, true);
            //取单：带出订单的会员
            if (order != null && order.MemberId != 0 && this.Member == null && !Global.IsOffline)
            {
                var found = MemberService.GetMemberById(Global.Setting.Token, order.MemberId);
                if (found.IsSucc) this.Member = found.Data;
            }
            this.Calculate();
        }

        public void Reset()
        {
            // Order is cleared before Member. Clearing Member runs OnMemberChanged, which then
            // returns early instead of writing member fields into the discarded order.
            this.Watch(this.Order, false);
            this.Coupon = null;
            this.Order = null;
            this.Member = null;
            this.AmountOfReceivable = 0;
            this.PaymentMoneyA = 0;
            this.Change = 0;
        }

        /// <summary>
        /// 打开结算界面时重新计算应收
        /// </summary>
        public void BeginSettle()
        {
            this.Calculate();
        }

        /// <summary>
        /// 关闭结算界面
        /// </summary>
        public void EndSettle()
        {
            this.Change = 0;
        }

        /// <summary>
        /// 修改实收金额（现金找零）
        /// </summary>
        public void ChangedPaymentMoneyA(double pay)
        {
            this.PaymentMoneyA = pay;
            // Change is given only for "现金" overpayment, rounded to 2 decimals. Example:
            // receivable 87.5, paid 100 gives change 12.5; paying 80 gives 0, and CheckSettle then
            // rejects the shortfall.
            this.Change = this.PaymentTypeA == "现金" && pay > this.AmountOfReceivable ? Math.Round(pay - this.AmountOfReceivable, 2) : 0;
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 购物车增删改商品时重新计算应收
        /// </summary>
        private void Watch(SettleOfOrder order, bool on)
        {
            if (order == null) return;
            // Handlers are always removed first, so calling Watch(order, true) twice never
            // subscribes twice.
            order.Products.CollectionChanged -= this.OnProductsChanged;
            foreach (var p in order.Products) p.PropertyChanged -= this.OnProductChanged;
            if (!on) return;
            order.Products.CollectionChanged += this.OnProductsChanged;
            foreach (var p in order.Products) p.PropertyChanged += this.OnProductChanged;
        }

        private void OnProductsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps per-line subscriptions in step with lines added or removed, so newly added
            // lines also trigger recalculation.
            if (e.OldItems != null) foreach (SettleOfProduct p in e.OldItems) p.PropertyChanged -= this.OnProductChanged;
            if (e.NewItems != null) foreach (SettleOfProduct p in e.NewItems) p.PropertyChanged += this.OnProductChanged;
            this.Calculate();
        }

        private void OnProductChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to a line's sales total or return status affect the amount due; other
            // property changes are ignored.
            if (e.PropertyName == "TotalOfSales" || e.PropertyName == "StatusOfReturn") this.Calculate();
        }

        /// <summary>
        /// 计算应收：退菜不计，减去优惠券；订单的应收、优惠券、实收随之更新
        /// </summary>
        private void Calculate()
        {
            if (this.Order == null) return;
            // Lines whose StatusOfReturn is 2 are excluded from the total.
            var total = Math.Round(this.Order.Products.Where(q => q.StatusOfReturn != 2).Sum(q => q.TotalOfSales), 2);
            //未满使用条件的券不再用于本单（结算界面只显示使用中的券）
            var c = this.Coupon != null && total >= this.Coupon.sv_coupon_use_conditions ? this.Coupon : null;
            this.Coupon = c;
            this.Order.CouponId = c == null ? 0 : c.sv_record_id;
            this.Order.DiscountOfCoupon = c == null ? 0 : c.sv_coupon_discount;
            // For coupon type 1, the coupon amount is total × (1 − discount), e.g. total 100 with
            // discount 0.9 gives 10. For other types, it is the coupon money capped at the total,
            // e.g. money 20 on total 15 gives 15.
            this.Order.AmountOfCoupon = c == null ? 0
                : Math.Round(c.sv_coupon_type == 1 ? total * (1 - c.sv_coupon_discount) : Math.Min(c.sv_coupon_money, total), 2);
            this.Order.AmountOfReceivable = total;
            // AmountOfPaid is what is still due after the coupon; the view-model's receivable
            // mirrors it, e.g. 100 − 10 = 90.
            this.Order.AmountOfPaid = Math.Round(total - this.Order.AmountOfCoupon, 2);
            this.AmountOfReceivable = this.Order.AmountOfPaid;
            // The payment type defaults to "现金" the first time.
            if (string.IsNullOrEmpty(this.PaymentTypeA)) this.PaymentTypeA = "现金";
            // Every recalculation resets the paid amount to the new receivable, so change returns
            // to 0 and any typed cash amount is discarded.
            this.ChangedPaymentMoneyA(this.AmountOfReceivable);
        }

        /// <summary>
        /// 会员变化：原会员的优惠券不再使用，会员随订单保存（挂单后取单仍是该会员），每行按会员折扣重算，再计算应收
        /// </summary>
        private void OnMemberChanged()
        {
            this.Coupon = null;
            if (this.Order == null) return;
            this.Order.MemberId = this.Member == null ? 0 : this.Member.OnlineId;
            this.Order.MemberName = this.Member?.Name;
            this.Order.MemberCardNo = this.Member?.CardNo;
            this.Order.MemberPhone = this.Member?.Phone;
            // The member discount is stored as a fraction: a Discount of 8.5 becomes 0.85. No
            // member, or a null or non-positive discount, gives 1, meaning no discount.
            this.Order.DiscountOfMember = this.Member != null && this.Member.Discount > 0 ? this.Member.Discount.Value / 10 : 1;
            foreach (var p in this.Order.Products)
            {
                // Each line takes its product's discount for this member, or 1 when none applies,
                // and then recomputes its price before the order total is rebuilt.
                p.DiscountOfMember = p.Product.GetDiscount(this.Member) ?? 1;
                p.CalculatePrice();
            }
            this.Calculate();
        }

        /// <summary>
        /// 结账前检查
        /// </summary>
        private ResultInfo<bool> CheckSettle()
        {
            var result = new ResultInfo<bool>();
            // Checks run in this order, and the first failing one sets Msg and returns without
            // setting IsSucc to true. The checks are: the order has products, a member with enough
            // balance for "储值卡", and enough paid money.
            if (this.Order == null || this.Order.Products.Count == 0)
            {
                result.Msg = "请选择商品！";
                return result;
            }
            if (this.PaymentTypeA == "储值卡")
            {
                if (this.Member == null)
                {
                    result.Msg = "请先选择会员";
                    return result;
                }
                if (this.Member.Balance < this.AmountOfReceivable)
                {
                    result.Msg = "储值卡余额不足";
                    return result;
                }
            }
            if (this.PaymentMoneyA < this.AmountOfReceivable)
            {
                result.Msg = "实收金额不足";
                return result;
            }
            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 按付款码结账：顾客未付款时服务端答“等待支付”，每秒再提交一次，直到付款、失败或超过30秒
        /// </summary>
        private ResultInfo<string> SettleByPayCode(SettleOfOrder state)
        {
            var result = this.Settle(state);
            var end = DateTime.Now.AddSeconds(30);
            // The loop repeats only while the server's message contains "等待支付". Any other failure,
            // a success or the 30-second deadline ends it, so at most about 31 attempts are made.
            while (!result.IsSucc && result.Msg != null && result.Msg.Contains("等待支付") && DateTime.Now < end)
            {
                Thread.Sleep(1000);
                result = this.Settle(state);
            }
            return result;
        }

        /// <summary>
        /// 填写订单的结算信息并结账（在线或离线）
        /// </summary>
        private ResultInfo<string> Settle(SettleOfOrder state)
        {
            var result = new ResultInfo<string>();
            // The serial number is obtained only once and kept on the order, so polling retries
            // and later attempts reuse it.
            if (string.IsNullOrEmpty(state.SerialNo))
            {
                var serial = Global.IsOffline ? ProductService.GetSerialNoOffline() : ProductService.GetSerialNo(Global.Setting.Token);
                if (!serial.IsSucc)
                {
                    result.Msg = serial.Msg;
                    return result;
                }
                state.SerialNo = serial.Data;
            }

            // These values are read from the view-model on the worker thread at the moment of
            // settling.
            state.AmountOfPaid = this.AmountOfReceivable;
            state.PaymentTypeA = this.PaymentTypeA;
            // The recorded payment money excludes change, e.g. 100 paid with 12.5 change is stored
            // as 87.5.
            state.PaymentMoneyA = this.PaymentMoneyA - this.Change;
            state.Change = this.Change;
            state.SettleTime = DateTime.Now;
            // An order without an order time takes its settlement time.
            if (state.OrderTime == null) state.OrderTime = state.SettleTime;
            if (this.Member != null)
            {
                state.MemberId = this.Member.OnlineId;
                state.MemberName = this.Member.Name;
                state.MemberCardNo = this.Member.CardNo;
                state.MemberPhone = this.Member.Phone;
            }

            return Global.IsOffline ? ProductService.SettleOffline(state) : ProductService.Settle(Global.Setting.Token, state);
        }

        /// <summary>
        /// 结账完成：扣库存、打印、通知收银台
        /// </summary>
        private void CompletedOfSettle(SettleOfOrder order_settle)
        {
            foreach (var p in order_settle.Products)
            {
                Global.Ioc<IInventoryManager>().SetInventoryOfSettle(p);
            }

            // Printing on settlement is on unless the local "Print/PrintWhenSettle" setting
            // disables it.
            if (Global.Ioc<ILocalConfigManager>().IsEnabled("Print", "PrintWhenSettle", true))
            {
                var data = order_settle.ToPrinterTemplateDataFromWithoutList(Global.Setting.User.Shop);
                // Anti-settlement orders print with the "反结账单" title; all others print with "结账单".
                data.Title = order_settle.IsAntiSettlement ? "反结账单" : "结账单";
                var builder = Global.Ioc<IPrintBuilder>();
                builder.PrinterTemplateData = data;
                builder.PrinterTemplateType = PrinterTemplateType.Settle;
                builder.Print();
            }

            this.AssociatedObject?.Close();
            this.OnSettled(order_settle);
        }

        /// <summary>
        /// 结账后：扣会员储值、通知收银台；正餐的桌台空出，回到餐台
        /// </summary>
        protected virtual void OnSettled(SettleOfOrder order_settle)
        {
            // The member's in-memory balance is reduced by the stored payment money. For "储值卡"
            // this equals the receivable, because change is only given for "现金".
            if (this.Member != null && this.PaymentTypeA == "储值卡") this.Member.Balance -= order_settle.PaymentMoneyA;

            this.Reset();
            var counter = Global.Ioc<ICounter>();
            // The table is read before counter.Settled(), and the table cleanup below uses this
            // captured value.
            var table = counter.Table;
            counter.Settled();
            //正餐：结账后桌台空出，回到餐台
            if (table != null)
            {
                // Only an order tied to a table resets the counter, broadcasts a desk refresh over
                // the socket, reloads tables and switches to the "餐台" menu.
                counter.Reset();
                Global.Ioc<IAppSocket>().SendSocket("common_by_shop_refresh_desk_server");
                Global.Ioc<ITableManager>().Reload();
                Global.Ioc<IAppIndex>().SelectMenu("餐台");
            }
        }

        #endregion

        #region 属性

        /// <summary>
        /// 支付方式（由结算界面填充）
        /// </summary>
        public ObservableCollection<PaymentInfo> PaymentMethods
        {
            // 首次使用时创建（PaymentInfo 带图片，只在有界面时用到）
            get { return this.paymentMethods ?? (this.paymentMethods = new ObservableCollection<PaymentInfo>()); }
        }
        /// <summary>
        /// Created lazily by the getter, which returns the same instance after first use.
        /// </summary>
        private ObservableCollection<PaymentInfo> paymentMethods;

        public SettleOfOrder Order
        {
            get { return this.order; }
            private set { this.Set(ref this.order, value, q => q.Order); }
        }

        public Member Member
        {
            get { return this.member; }
            // OnMemberChanged runs only when Set returns true, so assigning the same member again
            // does not clear the coupon or recalculate.
            private set { if (this.Set(ref this.member, value, q => q.Member)) this.OnMemberChanged(); }
        }

        public double AmountOfReceivable
        {
            get { return this.amountOfReceivable; }
            private set { this.Set(ref this.amountOfReceivable, value, q => q.AmountOfReceivable); }
        }

        public string PaymentTypeA
        {
            get { return this.paymentTypeA; }
            private set { this.Set(ref this.paymentTypeA, value, q => q.PaymentTypeA); }
        }

        public double PaymentMoneyA
        {
            get { return this.paymentMoneyA; }
            private set { this.Set(ref this.paymentMoneyA, value, q => q.PaymentMoneyA); }
        }

        public double Change
        {
            get { return this.change; }
            private set { this.Set(ref this.change, value, q => q.Change); }
        }

        /// <summary>
        /// 使用的优惠券
        /// </summary>
        public CouponModel Coupon
        {
            get { return this.coupon; }
            // Only Calculate, PickCoupon, OnMemberChanged and Reset assign this. Calculate clears
            // it whenever the current total falls below the coupon's use condition.
            private set { this.Set(ref this.coupon, value, q => q.Coupon); }
        }

        #endregion
    }
}
