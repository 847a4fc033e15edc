/*
 * Backs one already-ordered dish line on the counter screen, with commands to discount it, gift
 * it, return it or cancel a return, mark it served, toggle its hold state and send a rush request.
 * Each action follows the same path. A confirm, keypad or password dialog collects the input, and
 * a worker thread calls OrderService with the token and the line's WithoutListProductId. A
 * dispatcher callback then closes the loading dialog, shows the outcome, and only on success
 * updates the SettleOfProduct fields and the table amount held by the shared ICounter. Kitchen
 * slips go through PrintProduct, and assigning Product refreshes FlagTxt and Labels for the view.
 */
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;

namespace Selvania.Catering.ViewModels.Counter
{
    /// <summary>
    /// Every command predicate and action reads the current Product, so Product must be assigned
    /// before the commands are evaluated or run.
    /// </summary>
    internal sealed class FoodsOfExistedController : ViewModelBase<object>
    {
        #region Command
        public ICommand DiscountCommand { get; private set; }

        public ICommand GiftCommand { get; private set; }

        public ICommand ReturnCommand { get; private set; }

        public ICommand CrossCommand { get; private set; }

        public ICommand CallUpCommand { get; private set; }

        public ICommand DishCommand { get; private set; }

        /// <summary>
        /// Builds the six commands, and each can-execute predicate reads Product directly. None of
        /// the predicates checks Product for null.
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
         
            DiscountCommand = new DelegateCommand(obj => DiscountExecute(), obj => DiscountCanExecute());
            GiftCommand = new DelegateCommand(obj => GiftExecute(), obj => GiftCanExecute());
            ReturnCommand = new DelegateCommand(obj => ReturnExecute(), obj => ReturnCanExecute());
            CrossCommand = new DelegateCommand(obj => CrossExecute(), obj => CrossCanExecute());
            CallUpCommand = new DelegateCommand(obj => CallUpExecute(), obj => CallUpCanExecute());
            DishCommand = new DelegateCommand(obj => DishExecute(), obj => DishCanExecute());
        }

        #region DiscountCommand
        /// <summary>
        /// Discount is disabled for gifted lines and for lines whose StatusOfReturn is 2, the value
        /// ConfirmReturn sets when the whole line has been returned.
        /// </summary>
        private bool DiscountCanExecute()
        {
            return !Product.IsGift && Product.StatusOfReturn != 2;

        }

        /// <summary>
        /// The checks run in this order: salesclerk permission, then the line must already be
        /// submitted (non-zero OnlineId), then a non-zero original unit price, which
        /// VerifyOfDiscount divides by.
        /// </summary>
        private void DiscountExecute()
        {
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeProductDiscount)
            {
                PromptHelper.Show("权限不足",1000);

                return;
            }
            if (Product.Product.OnlineId == 0)
            {
                PromptHelper.Show("提交订单之前，不能修改折扣",1000);

                return;
            }
            if (Product.UnitPriceOfOriginal == 0)
            {
                PromptHelper.Show("单价为0，不能修改折扣",1000);

                return;
            }
            INumberKeypad dialog = Global.Ioc<INumberKeypad>();
            // The keypad works on a ten-point scale, so a stored Discount of 0.85 shows as 8.5.
            dialog.Number = Product.Discount * 10;
            dialog.Title = "折扣";
            dialog.Tips = "请输入折扣";
            dialog.Confirmed = ConfirmOfDiscount;
            dialog.Verify = VerifyOfDiscount;
            dialog.Show();
        }

        /// <summary>
        /// Accepts values in (0, 10] that are not below the minimum-price ratio. Example:
        /// MinimumPrice 8 on UnitPriceOfOriginal 20 gives 0.4, so 3.5 is rejected with a stated
        /// floor of 4 and 4 passes. With IgnoreMinimumPrice set, the floor is 0.
        /// </summary>
        private ResultInfo<bool> VerifyOfDiscount(double val)
        {
            ResultInfo<bool> result = new ResultInfo<bool>();
            if (val <= 0 || val > 10)
            {
                result.Msg = "请输入(0-10]之间的数字";

                return result;
            }

            double discount = (Global.Setting.IgnoreMinimumPrice ? 0 : Product.MinimumPrice) / Product.UnitPriceOfOriginal;
            if (val / 10 < discount)
            {
                result.Msg = string.Format("最低折扣不能小于{0}折", Math.Round(discount * 10, 2));

                return result;
            }
            result.IsSucc = true;

            return result;
        }

        /// <summary>
        /// Converts the keypad value to a factor and rebuilds the line total from the discounted
        /// unit price plus the per-unit add-price and taste, times quantity. Example: val 8,
        /// original 20, add-price 2, taste 1 and quantity 3 give unitPrice 16 and total (16+2+1)*3
        /// = 57.
        /// </summary>
        private void ConfirmOfDiscount(double val)
        {
            double _discount = val / 10;
            Product base_product = Product.Product;
            double unitPrice = Product.UnitPriceOfOriginal * _discount;
            double totalPrice = (unitPrice + Product.UnitPriceOfAddPrice + Product.UnitPriceOfTaste) * Product.QuantityOfBuy;

            ILoading loading = Global.Ioc<ILoading>();
            loading.Text = "正在修改折扣...";
            loading.Show();

            // The server update runs on a worker thread. All dialog, prompt and model changes
            // happen in the dispatcher callback after it returns.
            ThreadHelper.CreateThread(() =>
            {
                // The row gets the raw keypad value as product_discount, while the local fields
                // below take the 0-1 factor.
                ResultInfo<bool> res_update = OrderService.UpdateTableRowByRowName(Global.Setting.Token, "without_product", string.Format("product_discount={0},product_unitprice={1},product_total={2}", val, unitPrice, totalPrice), string.Format("sv_without_product_id='{0}'", Product.WithoutListProductId));

                DispatcherHelper.Invoke(() =>
                {
                    loading.Close();
                    if (!res_update.IsSucc)
                    {
                        // A failure message is not shown if the user cancelled the loading dialog.
                        if (!loading.IsCanceled)
                            PromptHelper.Show(res_update.Msg,1000);

                        return;
                    }

                    PromptHelper.Show("成功",1000);
                    ICounter _master = Global.Ioc<ICounter>();
                    // The table amount moves by the difference from the line's previous
                    // TotalOfSales, which is read here before CalculatePrice replaces it.
                    _master.Table.Amount += totalPrice - Product.TotalOfSales;
                    Product.DiscountOfProduct = _discount;
                    Product.UnitPriceOfProduct = unitPrice;
                    Product.CalculatePrice();
                }, DispatcherPriority.Normal);
            }, ThreadPriority.Normal);
        }

        #endregion

        #region GiftCommand

        private bool GiftCanExecute()
        {
            // The command stays available on gifted lines, so the same command also revokes a
            // gift.
            return Product.StatusOfReturn != 2;
        }

        private void GiftExecute()
        {
            IConfirm confirm = Global.Ioc<IConfirm>();
            confirm.Text = Product.IsGift ? "是否确认取消赠菜？" : "是否确认赠菜？";
            confirm.Confirmed = ConfirmOfGift;
            confirm.Show();
        }

        /// <summary>
        /// Toggles the gift flag. When gifting, the server total is 0. When revoking, it is rebuilt
        /// as original price times quantity times Discount, plus the taste and add-price totals.
        /// </summary>
        private void ConfirmOfGift()
        {
            bool is_present = !Product.IsGift;
            double totalPrice = is_present ? 0 : Product.UnitPriceOfOriginal * Product.QuantityOfBuy * Product.Discount + Product.TotalOfTaste + Product.TotalOfAddPrice;
            ILoading loading = Global.Ioc<ILoading>();
            loading.Show();

            ThreadHelper.CreateThread(() =>
            {
                ResultInfo<bool> res_update = OrderService.UpdateTableRowByRowName(Global.Setting.Token, "without_product", string.Format("sv_product_is_give={0},product_total={1}", is_present, totalPrice), string.Format("sv_without_product_id='{0}'", Product.WithoutListProductId));

                DispatcherHelper.Invoke(() =>
                {
                    loading.Close();
                    if (!res_update.IsSucc)
                    {
                        if (!loading.IsCanceled)
                            PromptHelper.Show(res_update.Msg,1000);

                        return;
                    }

                    // The old total must be captured before IsGift and CalculatePrice change it,
                    // because the table delta is the new total minus the old one.
                    double oldTotalPrice = Product.TotalOfSales;

                    Product.IsGift = is_present;
                    Product.CalculatePrice();
                    PromptHelper.Show(is_present ? "赠菜成功！" : "取消赠菜成功！",1000);
                    ICounter counter = Global.Ioc<ICounter>();
                    counter.Table.Amount += Product.TotalOfSales - oldTotalPrice;

                }, DispatcherPriority.Normal);
            }, ThreadPriority.Normal);
        }

        #endregion

        #region ReturnCommand

        /// <summary>
        /// Served (crossed) lines can neither be returned nor have a return cancelled.
        /// </summary>
        private bool ReturnCanExecute()
        {
            return !Product.IsCross;
        }

        /// <summary>
        /// A password prompt appears only for a return, never for cancelling one. It also requires
        /// the ReceptionCashierSet entry to be enabled with a non-empty stored value. Otherwise the
        /// quantity keypad opens directly.
        /// </summary>
        private void ReturnExecute()
        {
            if (Product.StatusOfReturn != 2)
            {
                var config = Global.Ioc<IUserManager>().GetUserConfigDetail("ReceptionCashierSet", "Return_Vegetables_Pwd");
                if (config != null && config.IsEnabled && !string.IsNullOrEmpty(config.Value))
                {
                    IInputPassword dialog = Global.Ioc<IInputPassword>();
                    dialog.Label = "退菜密码：";
                    dialog.Verify = pwd => VerifyOfReturnPassword(config.Value, pwd);
                    dialog.Confirmed = ConfirmOfReturnPassword;
                    dialog.Show();
                    return;
                }
            }
            ConfirmOfReturnPassword(null);
        }

        /// <summary>
        /// Compares the MD5 string of the typed text with the stored config value by plain string
        /// equality. The stored value must therefore match the format EncryptHelper.GetMd5String
        /// produces.
        /// </summary>
        private ResultInfo<bool> VerifyOfReturnPassword(string value, string pwd)
        {
            ResultInfo<bool> result = new ResultInfo<bool>();
            string md5_pcw = EncryptHelper.GetMd5String(pwd);
            if (md5_pcw != value)
            {
                result.Msg = "密码不正确";
                return result;
            }
            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// The password argument is not read; it only fits the dialog's Confirmed signature. The
        /// keypad starts at the full quantity, and its wording depends on whether the line is being
        /// returned or having its return cancelled.
        /// </summary>
        private void ConfirmOfReturnPassword(string pwd)
        {
            string _unit = Product.StatusOfReturn == 2 ? "取消退菜数量" : "退菜数量";

            INumberKeypad dialog = Global.Ioc<INumberKeypad>();
            dialog.Number = Product.QuantityOfBuy;
            dialog.Title = _unit;
            dialog.Tips = "请输入" + _unit;
            dialog.Verify = VerifyOfReturn;
            dialog.Confirmed = ConfirmOfReturn;
            dialog.Show();
        }

        /// <summary>
        /// Example with QuantityOfBuy 5: 0 and 6 are rejected. 2.5 is rejected when PricingMethod
        /// is 0 but accepted for other pricing methods such as weighed items, and 5 passes.
        /// </summary>
        private ResultInfo<bool> VerifyOfReturn(double val)
        {
            ResultInfo<bool> result = new ResultInfo<bool>();
            if (val <= 0)
            {
                result.Msg = "请输入大于0的数字";
                return result;
            }
            if (Product.Product.PricingMethod == 0 && (int)val != val)
            {
                result.Msg = "请输入正整数";
                return result;
            }
            if (val > Product.QuantityOfBuy)
            {
                result.Msg = "不能大于" + Product.QuantityOfBuy.ToString("0.##");
                return result;
            }
            result.Data = result.IsSucc = true;

            return result;
        }
         
        /// <summary>
        /// StatusOfReturn 2 marks a returned line, so the same keypad flow either cancels a return
        /// or performs one.
        /// </summary>
        private void ConfirmOfReturn(double val)
        {
            if (Product.StatusOfReturn == 2)
                CancelReturn(val);
            else
                ConfirmReturn(val);
        }

        /// <summary>
        /// On success the table amount drops by the sales unit price times the returned quantity. A
        /// full return marks this line itself, and a partial return splits off a new returned line.
        /// </summary>
        private void ConfirmReturn(double val)
        {
            ILoading loading = Global.Ioc<ILoading>();
            loading.Text = "正在退菜...";
            loading.Show();

            ThreadHelper.CreateThread(() =>
            {
                ResultInfo<bool> res_ret = OrderService.SubtractWithOrderFoodNumberWithCatering(Global.Setting.Token, Product.WithoutListProductId, val);
                DispatcherHelper.Invoke(() =>
                {
                    loading.Close();
                    if (!res_ret.IsSucc)
                    {
                        if (!loading.IsCanceled)
                            PromptHelper.Show(res_ret.Msg,1000);

                        return;
                    }

                    PromptHelper.Show("退菜成功！",1000);
                    ICounter master = Global.Ioc<ICounter>();
                    master.Table.Amount -= Product.UnitPriceOfSales * val;

                    if (val == Product.QuantityOfBuy)
                    {
                        Product.StatusOfReturn = 2;
                        // A fully returned line loses its member and product discounts, so
                        // CalculatePrice recomputes it at the original rate.
                        double discount = Product.DiscountOfMember = Product.DiscountOfProduct = 1d;
                        Product.CalculatePrice();
                        Global.Ioc<IInventoryManager>().SetInventoryOfReturn(Product, false);//退菜、取消退菜库存增加处理
                        PrintProduct(Product, PrinterTemplateType.退菜单, "退菜单");
                    }
                    else
                    {
                        // The copy is taken before the quantity changes, so it starts with this
                        // line's current values. Example: quantity 5 with 2 returned leaves this
                        // line at 3 and adds a returned line of 2, priced at the original unit
                        // price.
                        SettleOfProduct returnProduct = Product.CopyProduct();
                        Product.QuantityOfBuy = Product.QuantityOfBuy - val;
                        Product.TotalOfProduct = Product.UnitPriceOfProduct * Product.QuantityOfBuy;
                        Product.TotalOfTaste = Product.UnitPriceOfTaste * Product.QuantityOfBuy;//退菜，重新计算该菜品所有口味金额
                        Product.TotalOfAddPrice = Product.UnitPriceOfAddPrice * Product.QuantityOfBuy;//退菜，重新计算该菜品所有加价金额

                        returnProduct.QuantityOfBuy = val;
                        double discount = returnProduct.DiscountOfMember =  returnProduct.DiscountOfProduct = 1d;
                        returnProduct.UnitPriceOfProduct = returnProduct.UnitPriceOfOriginal;
                        returnProduct.TotalOfProduct = returnProduct.UnitPriceOfProduct * returnProduct.QuantityOfBuy;
                        returnProduct.TotalOfTaste = returnProduct.UnitPriceOfTaste * returnProduct.QuantityOfBuy;//退菜，重新计算该菜品所有口味金额
                        returnProduct.TotalOfAddPrice = returnProduct.UnitPriceOfAddPrice * returnProduct.QuantityOfBuy;//退菜，重新计算该菜品所有加价金额
                        returnProduct.StatusOfReturn = 2;

                        // The split-off line is appended to the shared order's product list, so
                        // the order then holds both the reduced line and the returned one.
                        Global.Ioc<ICounter>().Order.Products.Add(returnProduct);
                        Global.Ioc<IInventoryManager>().SetInventoryOfReturn(returnProduct, false);//退菜、取消退菜库存增加处理
                        PrintProduct(returnProduct, PrinterTemplateType.退菜单, "退菜单");
                    }
                }, DispatcherPriority.Normal);
            }, ThreadPriority.Normal);
        }

        /// <summary>
        /// 取消退菜
        /// </summary>
        private void CancelReturn(double val)
        {
            // Mirrors ConfirmReturn, with the table amount growing by the sales unit price times
            // val. A full cancel sets this line's status back to 0. A partial cancel leaves the
            // remainder marked returned and appends a new active line of val units that keeps the
            // copied unit price.
            ILoading loading = Global.Ioc<ILoading>();
            loading.Text = "正在取消退菜...";
            loading.Show();

            ThreadHelper.CreateThread(() =>
            {
                ResultInfo<bool> res_ret = OrderService.CancelSubtractWithOrderFoodNumberWithCatering(Global.Setting.Token, Product.WithoutListProductId, val);
                DispatcherHelper.Invoke(() =>
                {
                    loading.Close();
                    if (!res_ret.IsSucc)
                    {
                        if (!loading.IsCanceled)
                            PromptHelper.Show(res_ret.Msg,1000);

                        return;
                    }
                    PromptHelper.Show("取消退菜成功！",1000);
                    ICounter master = Global.Ioc<ICounter>();
                    master.Table.Amount += Product.UnitPriceOfSales * val;
                    if (Product.QuantityOfBuy == val)
                    {
                        Product.StatusOfReturn = 0;
                        // The inventory call passes true here, where ConfirmReturn passes false
                        // for the same method.
                        Global.Ioc<IInventoryManager>().SetInventoryOfReturn(Product, true);//退菜、取消退菜库存增加处理
                        PrintProduct(Product, PrinterTemplateType.退菜单, "取消退菜单");
                    }
                    else
                    {
                        SettleOfProduct product = Product.CopyProduct();
                        Product.QuantityOfBuy = Product.QuantityOfBuy - val;
                        Product.TotalOfProduct = Product.UnitPriceOfProduct * Product.QuantityOfBuy;
                        Product.TotalOfTaste = Product.UnitPriceOfTaste * Product.QuantityOfBuy;//退菜，重新计算该菜品所有口味金额
                        Product.TotalOfAddPrice = Product.UnitPriceOfAddPrice * Product.QuantityOfBuy;//退菜，重新计算该菜品所有加价金额

                        product.QuantityOfBuy = val;
                        product.TotalOfProduct = product.UnitPriceOfProduct * product.QuantityOfBuy;
                        product.TotalOfTaste = product.UnitPriceOfTaste * product.QuantityOfBuy;//退菜，重新计算该菜品所有口味金额
                        product.TotalOfAddPrice = product.UnitPriceOfAddPrice * product.QuantityOfBuy;//退菜，重新计算该菜品所有加价金额
                        product.StatusOfReturn = 0;

                        Global.Ioc<ICounter>().Order.Products.Add(product);
                        Global.Ioc<IInventoryManager>().SetInventoryOfReturn(product, true);//退菜、取消退菜库存增加处理
                        PrintProduct(product, PrinterTemplateType.退菜单, "取消退菜单");
                    }
                }, DispatcherPriority.Normal);
            }, ThreadPriority.Normal);
        }

        #endregion

        #region CrossCommand

        /// <summary>
        /// Lines that are returned or held (StatusOfCallUp 1) cannot be marked served. A served
        /// line can be unmarked through the same command.
        /// </summary>
        private bool CrossCanExecute()
        {
            return Product.StatusOfReturn != 2 && Product.StatusOfCallUp != 1;
        }

        private void CrossExecute()
        {
            IConfirm confirm = Global.Ioc<IConfirm>();
            confirm.Text = string.Format("是否确认{0}{1}？", Product.Product.Name, Product.IsCross ? "还未上菜" : "已经上菜");
            confirm.Confirmed = ConfirmOfCross;
            confirm.Show();
        }

        private void ConfirmOfCross()
        {
            ILoading loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                // The server receives the negated flag. The prompt and the local toggle below read
                // IsCross before flipping it, so the message matches the change that was saved.
                ResultInfo<bool> res_update = OrderService.UpdateTableRowByRowName(Global.Setting.Token, "without_product", "sv_is_cross_food=" + (!Product.IsCross), string.Format("sv_without_product_id='{0}'", Product.WithoutListProductId));
                DispatcherHelper.Invoke(() =>
                {
                    loading.Close();
                    if (!res_update.IsSucc)
                    {
                        if (!loading.IsCanceled)
                            PromptHelper.Show(res_update.Msg,1000);

                        return;
                    }

                    PromptHelper.Show(Product.IsCross ? "取消划菜成功！" : "划菜成功！",1000);
                    Product.IsCross = !Product.IsCross;
                }, DispatcherPriority.Normal);
            }, ThreadPriority.Normal);
        }


        #endregion

        #region CallUpCommand

        /// <summary>
        /// StatusOfCallUp 0 disables the command entirely, and only the values 1 and 2 are toggled.
        /// Served and returned lines are also excluded.
        /// </summary>
        private bool CallUpCanExecute()
        {
            return Product.StatusOfCallUp != 0 && Product.StatusOfReturn != 2 && !Product.IsCross;
        }

        private void CallUpExecute()
        {
            IConfirm confirm = Global.Ioc<IConfirm>();
            confirm.Text = string.Format("是否{0}{1}", (Product.StatusOfCallUp != 1 ? "取消叫起" : "叫起"), Product.Product.Name);
            confirm.Confirmed = ConfirmOfCallUp;
            confirm.Show();
        }


        private void ConfirmOfCallUp()
        {
            ILoading loading = Global.Ioc<ILoading>();
            loading.Show();
            ThreadHelper.CreateThread(() =>
            {
                // 1 becomes 2 and any other value becomes 1. The value is computed once, so the
                // server row and the local field receive the same status.
                int status = (Product.StatusOfCallUp == 1 ? 2 : 1);
                ResultInfo<bool> result_update = OrderService.UpdateTableRowByRowName(Global.Setting.Token, "without_product", "sv_is_rouse=" + status, string.Format("sv_without_product_id ='{0}'", Product.WithoutListProductId));

                DispatcherHelper.Invoke(() =>
                {
                    loading.Close();
                    if (!result_update.IsSucc)
                    {
                        if (!loading.IsCanceled)
                            PromptHelper.Show(result_update.Msg,1000);

                        return;
                    }
                    // The prompt and the slip title still read the old status, so these lines must
                    // stay before the assignment below. Moving them after it would show the
                    // opposite wording.
                    PromptHelper.Show(Product.StatusOfCallUp == 1 ? "叫起成功！" : "取消叫起成功！",1000);

                    PrintProduct(Product, PrinterTemplateType.叫起单, Product.StatusOfCallUp == 1 ? "叫起单" : "取消叫起单");

                    Product.StatusOfCallUp = status;

                }, DispatcherPriority.Normal);
            }, ThreadPriority.Normal);
        }

        #endregion

        #region DishCommand

        /// <summary>
        /// Rush is offered only for lines still awaiting service: not served, not returned and not
        /// held.
        /// </summary>
        private bool DishCanExecute()
        {
            return !Product.IsCross && Product.StatusOfReturn != 2 && Product.StatusOfCallUp != 1;
        }

        private void DishExecute()
        {
            IConfirm confirm = Global.Ioc<IConfirm>();
            confirm.Text = Product.Product.Name + "，是否催菜？";
            // Only prints a kitchen slip; no server or model state changes.
            confirm.Confirmed = () => { PrintProduct(Product, PrinterTemplateType.催菜单, "催菜单"); };
            confirm.Show();
        }

        #endregion

        /// <summary>
        /// Does nothing unless the kitchen print master switch is enabled, and the switch defaults
        /// to off. The order can yield several template data items for one product. Each item is
        /// titled, typed and printed by IP separately.
        /// </summary>
        private void PrintProduct(SettleOfProduct product, PrinterTemplateType type, string title)
        {
            bool isPrint = Global.Ioc<IUserManager>().GetUserConfigIsEnable("PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);

            if (!isPrint)
            {
                return;
            }
            var dataList = Global.Ioc<ICounter>().Order.ToPrinterTemplateDataOfKitchen(product);

            foreach (var data in dataList)
            {
                data.Title = title;
                // The builder is resolved and configured afresh for each data item.
                var print = Global.Ioc<IPrintBuilder>();
                print.PrinterTemplateData = data;
                print.PrinterTemplateType = type;
                print.ByIp = true;
                print.Print();
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Runs after the Product setter's Set call returns true, recomputing the derived flag text
        /// and the labels from the new line.
        /// </summary>
        private void Init()
        {
            SetFlagTxt();
            Labels = product.GetLabels();
        }

        /// <summary>
        /// Picks one marker by precedence: ProductType 2 first, then PricingMethod 1, then a
        /// choosable spec. With none of these, or with no base product, it clears the marker.
        /// Example: a weighed product that also has specs shows 称.
        /// </summary>
        private void SetFlagTxt()
        {
            Product baseProduct = Product.Product;
            if (baseProduct == null)
                FlagTxt = null;
            else
            {
                if (baseProduct.ProductType == 2)
                    FlagTxt = "套";
                else if (baseProduct.PricingMethod == 1)
                    FlagTxt = "称";
                else if (baseProduct.CanChooseSpec)
                    FlagTxt = "规";
                else
                    FlagTxt = null;
            }
        }

        #endregion

        #region Property

        private SettleOfProduct product;
        public SettleOfProduct Product
        {
            get
            {
                return product;
            }
            set
            {
                // Init runs only when Set returns true. Assigning the same instance again
                // therefore does not recompute FlagTxt or Labels.
                if (this.Set(ref product, value, () => Product))
                    Init();
            }
        }

        /// <summary>
        /// Single-character marker bound by the view. A null value means no marker is shown.
        /// </summary>
        private string flagTxt;
        public string FlagTxt
        {
            get
            {
                return flagTxt;
            }
            set
            {
                this.Set(ref flagTxt, value, () => FlagTxt);
            }
        }

        /// <summary>
        /// Replaced with the result of product.GetLabels() each time Product changes.
        /// </summary>
        private List<string> labels;
        public List<string> Labels
        {
            get
            {
                return labels;
            }
            set
            {
                this.Set(ref labels, value, () => Labels);
            }
        }

        #endregion
    }
}
