/*
 * Handles one line that is already in the fast-food order. Its discount, gift and return commands
 * work on the bound Product. The discount and return commands open a number keypad whose Verify
 * callback checks the input; gifting asks for a yes/no confirmation. Each Confirmed handler shows
 * a loading box and calls OrderService on a background thread through ThreadHelper. It then
 * returns to the UI thread through DispatcherHelper.Invoke and changes the local SettleOfProduct
 * only if the server call succeeded. A partial return, or a partial cancellation of a return,
 * splits the line: the split part is added to the counter's current Order, stock is adjusted and a
 * kitchen slip may be printed. Assigning Product refreshes FlagTxt and Labels.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;

using System.Windows.Input;

namespace Selvania.Catering.FastFood.ViewModels.Counter
{
    /// <summary>
    /// 已存在菜品
    /// </summary>
    internal sealed class FoodsOfExistedController : ViewModelBase<object>
    {
        #region Command
        /// <summary>
        /// 打折命令
        /// </summary>
        public ICommand DiscountCommand { get; private set; }
        /// <summary>
        /// 赠菜命令
        /// </summary>
        public ICommand GiftCommand { get; private set; }
        /// <summary>
        /// 退菜命令
        /// </summary>
        public ICommand ReturnCommand { get; private set; }
        /// <summary>
        /// 初始化命令
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
            // Every CanExecute predicate reads Product directly, so Product must be assigned
            // before the bound buttons query these commands.
            DiscountCommand = new DelegateCommand(obj => DiscountExecute(), obj => DiscountCanExecute());
            GiftCommand = new DelegateCommand(obj => GiftExecute(), obj => GiftCanExecute());
            ReturnCommand = new DelegateCommand(obj => ReturnExecute(), obj => ReturnCanExecute());
        }

        /// <summary>
        /// 打折命令可执行状态
        /// </summary>
        /// <returns></returns>
        private bool DiscountCanExecute()
        {
            // Discounting is blocked for gifted lines. It is also blocked for lines whose
            // StatusOfReturn is 2, the value ConfirmReturn assigns once a line is fully returned.
            return !Product.IsGift && Product.StatusOfReturn != 2;
        }

        /// <summary>
        /// 执行打折命令
        /// </summary>
        private void DiscountExecute()
        {
            // The checks run in order: permission, then a product with OnlineId 0, then a zero
            // original price. The last guard also keeps VerifyOfDiscount from dividing by
            // UnitPriceOfOriginal when it is zero.
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeProductDiscount)
            {
                PromptHelper.Show("您没有改价权限", 1000);
            }
            else if (Product.Product.OnlineId == 0)
            {
                PromptHelper.Show("菜品折扣不可更改", 1000);
            }
            else if (Product.UnitPriceOfOriginal == 0)
            {
                PromptHelper.Show("赠菜菜品不能改折", 1000);
            }
            else
            {
                INumberKeypad vm = Global.Ioc<INumberKeypad>();
                // The keypad works on a 0–10 scale, so a stored Discount of 0.85 is shown as 8.5.
                vm.Number = Product.Discount * 10;
                vm.Title = "折扣";
                vm.Tips = "请输入折扣";
                vm.Confirmed = ConfirmOfDiscount;
                vm.Verify = VerifyOfDiscount;
                vm.Show();
            }   
        } 

        /// <summary>
        /// 赠菜命令可执行状态
        /// </summary>
        /// <returns></returns>
        private bool GiftCanExecute()
        {
            // Lines that are already gifts pass this check, because the same command also cancels
            // a gift.
            return Product.StatusOfReturn != 2;
        }

        /// <summary>
        /// 执行赠菜命令
        /// </summary>
        private void GiftExecute()
        {
            var win = Global.Ioc<IConfirm>();
            // One command toggles both ways; the prompt is picked from the current IsGift, and
            // ConfirmOfGift flips it.
            win.Text = Product.IsGift ? "是否确认取消赠菜？" : "是否确认赠菜？";
            win.Confirmed = ConfirmOfGift;
            win.Show();
        }

        /// <summary>
        /// 退菜命令可执行状态
        /// </summary>
        /// <returns></returns>
        private bool ReturnCanExecute()
        {
            // This command both returns and cancels a return, so the only block is IsCross.
            return !Product.IsCross;
        }

        /// <summary>
        /// 执行退菜命令退
        /// </summary>
        private void ReturnExecute()
        {
            // A password is asked only when returning, not when cancelling a return
            // (StatusOfReturn 2). It is also asked only when the Return_Vegetables_Pwd setting
            // exists, is enabled and has a value; every other case goes straight to the quantity
            // keypad below.
            if (Product.StatusOfReturn != 2)
            {
                var setting = Global.Ioc<IUserManager>().GetUserConfigDetail(
                    "ReceptionCashierSet", "Return_Vegetables_Pwd");
                if (setting != null && setting.IsEnabled && !string.IsNullOrEmpty(setting.Value))
                {
                    var vm = Global.Ioc<IInputPassword>();
                    vm.Label = "退菜密码：";
                    // The closure captures the stored setting value, so each keypad check compares
                    // the entry against the value read when the command ran.
                    vm.Verify = pwd => VerifyOfReturnPassword(setting.Value, pwd);
                    vm.Confirmed = ConfirmOfReturnPassword;
                    vm.Show();
                    return;
                }
            }

            // ConfirmOfReturnPassword ignores its argument, so passing null here only skips the
            // password step.
            ConfirmOfReturnPassword(null);
        }
        #endregion
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Runs from the Product setter whenever a different line is assigned.
            SetFlagTxt();
            Labels = Product.GetLabels();
        }

        private void SetFlagTxt()
        {
            // The first match wins: a ProductType 2 item that is also weighed shows "套", and a
            // weighed item with specs shows "称".
            var product = Product.Product;
            if (product == null)
                FlagTxt = null;
            else if (product.ProductType == 2)
                FlagTxt = "套";
            else if (product.PricingMethod == 1)
                FlagTxt = "称";
            else if (product.CanChooseSpec)
                FlagTxt = "规";
            else
                FlagTxt = null;
        }

        #region 打折
        /// <summary>
        /// 验证输入值
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private ResultInfo<bool> VerifyOfDiscount(double val)
        {
            var info = new ResultInfo<bool>();
            // Accepts (0, 10]: 0 and 10.5 are rejected, 10 (no discount) is accepted.
            if (val <= 0 || val > 10)
            {
                info.Msg = "请输入(0-10]之间的数字";
                return info;
            }

            // Example: minimum price 6 and original price 10 give 0.6, so an entry of 5 (0.5) is
            // rejected with "6折". With IgnoreMinimumPrice the bound is 0 and any value in range
            // passes.
            var minDiscount = (Global.Setting.IgnoreMinimumPrice ? 0 : Product.MinimumPrice) / Product.UnitPriceOfOriginal;

            if (val / 10 < minDiscount)
            {
                info.Msg = $"最低折扣不能小于{Math.Round(minDiscount * 10, 2)}折";
                return info;
            }

            info.IsSucc = true;
            return info;
        }

        /// <summary>
        /// 确认折扣
        /// </summary>
        /// <param name="val"></param>
        private void ConfirmOfDiscount(double val)
        {
            // Example: original 20 and entry 8 give a unit price of 16. With an add-price of 2, a
            // taste price of 1 and a quantity of 3, the total is (16 + 2 + 1) × 3 = 57.
            var _discount = val / 10;
            var unitPrice = Product.UnitPriceOfOriginal * _discount;
            var totalPrice = (unitPrice + Product.UnitPriceOfAddPrice + Product.UnitPriceOfTaste) * Product.QuantityOfBuy;

            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在修改折扣...";
            loading.Show();

            // The server update runs off the UI thread; everything that touches the loading box or
            // Product is marshalled back inside Invoke.
            ThreadHelper.CreateThread(() =>
            {
                var result = OrderService.UpdateTableRowByRowName(Global.Setting.Token, "without_product",
                    $"product_discount={val},product_unitprice={unitPrice},product_total={totalPrice}",
                    $"sv_without_product_id='{Product.WithoutListProductId}'");

                DispatcherHelper.Invoke(() =>
                {
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        // If the user cancelled the loading box, the failure message is
                        // suppressed, but Product is still left unchanged.
                        if (!loading.IsCanceled)
                            PromptHelper.Show(result.Msg, 1000);
                        return;
                    }

                    PromptHelper.Show("操作成功", 1000);
                    // The local line is changed only after the server accepted the update, then
                    // CalculatePrice recomputes the derived totals.
                    Product.DiscountOfProduct = _discount;
                    Product.UnitPriceOfProduct = unitPrice;
                    Product.CalculatePrice();
                });
            });
        }

        #endregion

        #region 赠菜
        private void ConfirmOfGift()
        {
            var isGift = !Product.IsGift;

            // When gifting, the stored total is 0. When cancelling a gift, it is rebuilt: original
            // 10, quantity 2, Discount 0.9, TotalOfTaste 3 and TotalOfAddPrice 1 give 10 × 2 × 0.9
            // + 3 + 1 = 22.
            var totalPrice = isGift
                ? 0
                : Product.UnitPriceOfOriginal*Product.QuantityOfBuy*Product.Discount + Product.TotalOfTaste + Product.TotalOfAddPrice;

            var loading = Global.Ioc<ILoading>();
            loading.Show();

            ThreadHelper.CreateThread(() =>
            {
                var result = OrderService.UpdateTableRowByRowName(Global.Setting.Token, "without_product",
                    $"sv_product_is_give={isGift},product_total={totalPrice}",
                    $"sv_without_product_id='{Product.WithoutListProductId}'");

                DispatcherHelper.Invoke(() =>
                {
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        if (!loading.IsCanceled)
                            PromptHelper.Show(result.Msg, 1000);
                        return;
                    }
                    // IsGift flips only on success, so a failed call leaves the toggle and its
                    // prompt text as they were.
                    Product.IsGift = isGift;
                    Product.CalculatePrice();

                    PromptHelper.Show(isGift ? "赠菜成功！" : "取消赠菜成功！", 1000);
                });
            });
        }
        #endregion
        #region 退菜
        /// <summary>
        /// 验证密码
        /// </summary>
        /// <param name="value"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        private ResultInfo<bool> VerifyOfReturnPassword(string value, string pwd)
        {
            var info = new ResultInfo<bool>();
            // The stored setting value is compared as a string with the MD5 text of the entry, so
            // it must be in the same format that GetMd5String produces.
            var md5 = EncryptHelper.GetMd5String(pwd);
            if (md5 != value)
            {
                info.Msg = "密码不正确";
                return info;
            }

            info.IsSucc = true;
            return info;
        }

        /// <summary>
        /// 确认退菜
        /// </summary>
        /// <param name="pwd"></param>
        private void ConfirmOfReturnPassword(string pwd)
        {
            // One keypad serves both directions: a returned line (status 2) asks for the quantity
            // to restore, any other line for the quantity to return.
            var label = Product.StatusOfReturn == 2 ? "取消退菜" : "退菜";
            label += "数量";
            var vm = Global.Ioc<INumberKeypad>();
            // The default quantity is the whole line; entering less splits the line in the confirm
            // step.
            vm.Number = Product.QuantityOfBuy;
            vm.Title = label;
            vm.Tips = "请输入" + label;
            vm.Verify = VerifyOfReturn;
            vm.Confirmed = ConfirmOfReturn;
            vm.Show();
        }

        /// <summary>
        /// 验证退菜数量
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private ResultInfo<bool> VerifyOfReturn(double val)
        {
            var info = new ResultInfo<bool>();
            if (val <= 0)
            {
                info.Msg = "请输入大于0的数字";
                return info;
            }

            // For PricingMethod 0 the quantity must be a whole number, so 1.5 is rejected; other
            // pricing methods accept fractions such as 0.35.
            if (Product.Product.PricingMethod == 0 && (int) val != val)
            {
                info.Msg = "请输入正整数";
                return info;
            }

            // The quantity cannot exceed the line's quantity; the message shows it with at most
            // two decimals, e.g. 2.5 as "2.5" and 3 as "3".
            if (val > Product.QuantityOfBuy)
            {
                info.Msg = "不能大于" + Product.QuantityOfBuy.ToString("0.##");
                return info;
            }

            // Both Data and IsSucc are set to true on success, unlike the other Verify methods,
            // which set only IsSucc.
            info.Data = info.IsSucc = true;

            return info;
        }

        /// <summary>
        /// 确认退菜
        /// </summary>
        /// <param name="val"></param>
        private void ConfirmOfReturn(double val)
        {
            // The status read here picks the direction that was shown in the keypad title.
            if (Product.StatusOfReturn == 2)
                CancelReturn(val);
            else
                ConfirmReturn(val);
        }

        /// <summary>
        /// 确认退菜
        /// </summary>
        /// <param name="val"></param>
        private void ConfirmReturn(double val)
        {
            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在退菜...";
            loading.Show();

            ThreadHelper.CreateThread(() =>
            {
                // The server reduces the ordered quantity first; the local line is split or marked
                // only after it reports success.
                var result = OrderService.SubtractWithOrderFoodNumberWithCatering(
                    Global.Setting.Token, Product.WithoutListProductId, val);

                DispatcherHelper.Invoke(() =>
                {
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        if (!loading.IsCanceled)
                            PromptHelper.Show(result.Msg, 1000);
                        return;
                    }

                    PromptHelper.Show("操作成功", 1000);

                    // If the returned quantity equals the line quantity, the whole line is marked
                    // returned in place; any smaller quantity splits it.
                    if (val == Product.QuantityOfBuy)
                    {
                        Product.StatusOfReturn = 2;
                        // Both discounts are reset to 1 so that the returned line is priced at
                        // full price by CalculatePrice.
                        Product.DiscountOfMember = Product.DiscountOfProduct = 1;
                        Product.CalculatePrice();
                        //加库存
                        Global.Ioc<IInventoryManager>().SetInventoryOfReturn(Product, false);
                        //打印退菜单
                        PrintProduct(Product, PrinterTemplateType.ChooseEat, "退菜单");
                    }
                    else
                    {
                        // Example: a line of 5 with 2 returned keeps 3 on this line and adds a
                        // copy of 2 marked returned. Both lines' totals are rebuilt from their
                        // unit prices.
                        var copy = Product.CopyProduct();
                        Product.QuantityOfBuy -= val;
                        // The remaining line keeps its discounted unit price; its totals are set
                        // directly here rather than through CalculatePrice.
                        Product.TotalOfProduct = Product.UnitPriceOfProduct * Product.QuantityOfBuy;
                        Product.TotalOfTaste = Product.UnitPriceOfTaste * Product.QuantityOfBuy;
                        Product.TotalOfAddPrice = Product.UnitPriceOfAddPrice * Product.QuantityOfBuy;

                        copy.QuantityOfBuy = val;
                        copy.DiscountOfMember = copy.DiscountOfProduct = 1;
                        // The returned copy drops both discounts and goes back to the original
                        // unit price before its totals are computed.
                        copy.UnitPriceOfProduct = copy.UnitPriceOfOriginal;
                        copy.TotalOfProduct = copy.UnitPriceOfProduct*copy.QuantityOfBuy;
                        copy.TotalOfTaste = copy.UnitPriceOfTaste*copy.QuantityOfBuy;
                        copy.TotalOfAddPrice = copy.UnitPriceOfAddPrice*copy.QuantityOfBuy;
                        copy.StatusOfReturn = 2;
                        // The copy is appended to the page's current Order through ICounter, so it
                        // appears as a separate returned line.
                        Global.Ioc<ICounter>().Order.Products.Add(copy);

                        //加库存
                        Global.Ioc<IInventoryManager>().SetInventoryOfReturn(copy, false);

                        //打印退菜单
                        PrintProduct(copy, PrinterTemplateType.ChooseEat, "退菜单");
                    }
                });
            });
        }

        /// <summary>
        /// 取消退菜
        /// </summary>
        /// <param name="val"></param>
        private void CancelReturn(double val)
        {
            var loading = Global.Ioc<ILoading>();
            loading.Text = "正在取消退菜...";
            loading.Show();

            ThreadHelper.CreateThread(() =>
            {
                var result = OrderService.CancelSubtractWithOrderFoodNumberWithCatering(
                    Global.Setting.Token, Product.WithoutListProductId, val);

                DispatcherHelper.Invoke(() =>
                {
                    loading.Close();
                    if (!result.IsSucc)
                    {
                        if (!loading.IsCanceled)
                            PromptHelper.Show(result.Msg, 1000);
                        return;
                    }

                    PromptHelper.Show("操作成功", 1000);

                    // Cancelling the full quantity just clears the status (0) on this line; no
                    // copy is made.
                    if (Product.QuantityOfBuy == val)
                    {
                        Product.StatusOfReturn = 0;
                        //减库存
                        Global.Ioc<IInventoryManager>().SetInventoryOfReturn(Product, true);
                        //打印取消退菜单
                        PrintProduct(Product, PrinterTemplateType.ChooseEat, "取消退菜单");
                    }
                    else
                    {
                        // Example: a returned line of 4 with 1 restored keeps 3 returned and adds
                        // a copy of 1 with status 0. The copy keeps the unit price and discounts
                        // of the returned line.
                        var copy = Product.CopyProduct();
                        Product.QuantityOfBuy -= val;
                        Product.TotalOfProduct = Product.UnitPriceOfProduct * Product.QuantityOfBuy;
                        Product.TotalOfTaste = Product.UnitPriceOfTaste * Product.QuantityOfBuy;
                        Product.TotalOfAddPrice = Product.UnitPriceOfAddPrice * Product.QuantityOfBuy;

                        copy.QuantityOfBuy = val;
                        copy.TotalOfProduct = copy.UnitPriceOfProduct*copy.QuantityOfBuy;
                        copy.TotalOfTaste = copy.UnitPriceOfTaste*copy.QuantityOfBuy;
                        copy.TotalOfAddPrice = copy.UnitPriceOfAddPrice*copy.QuantityOfBuy;
                        copy.StatusOfReturn = 0;
                        Global.Ioc<ICounter>().Order.Products.Add(copy);

                        //减库存
                        Global.Ioc<IInventoryManager>().SetInventoryOfReturn(copy, true);

                        //打印取消退菜单
                        PrintProduct(copy, PrinterTemplateType.ChooseEat, "取消退菜单");
                    }
                });
            });
        }

        private void PrintProduct(SettleOfProduct product, PrinterTemplateType type, string title)
        {
            // Printing happens only when the kitchen master switch is enabled (false if unset).
            // This is the same setting that the kitchen switch on CounterPage writes.
            var isPrintMaster = Global.Ioc<IUserManager>().GetUserConfigIsEnable(
                "PrintMasterSwitchInTheKitchen", "PrintMasterSwitchInTheKitchen", false);

            if (!isPrintMaster)
                return;

            // The order splits the product into one or more kitchen template items, and each gets
            // its own builder, the given title and its own Print call.
            var list = Global.Ioc<ICounter>().Order.ToPrinterTemplateDataOfKitchen(product);
            foreach (var data in list)
            {
                data.Title = title;
                var builder = Global.Ioc<IPrintBuilder>();
                builder.PrinterTemplateData = data;
                builder.PrinterTemplateType = type;
                builder.ByIp = true;
                builder.Print();
            }
        }
        #endregion

        #region Property
        /// <summary>
        /// 菜品结算实体
        /// </summary>
        public SettleOfProduct Product
        {
            get { return product; }
            // Init runs only when Set returns true, so assigning the same line again does not
            // rebuild FlagTxt or Labels.
            set { if (Set(() => Product, ref product, value)) Init(); }
        }
        private SettleOfProduct product;

        /// <summary>
        /// 标识
        /// </summary>
        public string FlagTxt
        {
            get { return flagTxt; }
            set { Set(() => FlagTxt, ref flagTxt, value); }
        }
        private string flagTxt;

        /// <summary>
        /// 标签
        /// </summary>
        public List<string> Labels
        {
            get { return labels; }
            set { Set(() => Labels, ref labels, value); }
        }
        private List<string> labels;
        #endregion
    }
}
