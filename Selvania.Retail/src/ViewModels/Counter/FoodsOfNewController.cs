/*
 * Backs one cart line, a SettleOfProduct, on the checkout screen. Assigning Product recomputes the
 * flag text and labels through Init. Four parameterless commands act on that line. Selected opens
 * a package or product detail dialog, Subtract and Add step the quantity by one, and Count opens a
 * weighing dialog or a number keypad. Dialog results come back through Confirmed callbacks. A
 * quantity that reaches zero removes the line from the order held by ICounter.
 */
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.DAL;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using System.Collections.Generic;
using System.Windows.Input;

namespace Selvania.Retail.ViewModels.Counter
{
    /// <summary>
    /// 收银练商品控制层
    /// </summary>
    internal sealed class FoodsOfNewController : ViewModelBase<object>
    {
        #region Property

        /// <summary>
        /// 选择命令
        /// </summary>
        public ICommand SelectedCommand { get; private set; }
        /// <summary>
        /// 减命令
        /// </summary>
        public ICommand SubtractCommand { get; private set; }
        /// <summary>
        /// 加命令
        /// </summary>
        public ICommand AddCommand { get; private set; }
        /// <summary>
        /// 自定义数量命令
        /// </summary>
        public ICommand CountCommand { get; private set; }

        #endregion
        #region Initialize

        /// <summary>
        /// 初始化命令
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
            // Each command ignores its parameter and works on the current Product.
            SelectedCommand = new DelegateCommand(obj => SelectedExecute());
            SubtractCommand = new DelegateCommand(obj => SubtractExecute());
            AddCommand = new DelegateCommand(obj => AddExecute());
            CountCommand = new DelegateCommand(obj => CountExecute());
        }

        #endregion
        #region Method

        /// <summary>
        /// 选择执行方法
        /// </summary>
        private void SelectedExecute()
        {
            // ProductType 2 goes to the package detail dialog, and every other type goes to the
            // plain product detail dialog.
            if (Product.Product.ProductType == 2)
            {
                var productPackageDetail = Global.Ioc<IProductPackageDetail>();
                productPackageDetail.Product = Product;
                productPackageDetail.IsInCart = true;
                productPackageDetail.Confirmed = p =>
                {
                    // The Product setter runs Init only when Set reports a change. Calling Init
                    // here refreshes the flag and labels even when the dialog returns the same
                    // instance.
                    Product = p;
                    Init();
                };
                productPackageDetail.Show();
            }
            else
            {
                var productDetail = Global.Ioc<IProductDetail>();
                productDetail.Product = Product;
                productDetail.IsInCart = true;
                productDetail.Confirmed = p =>
                {
                    Product = p;
                    Init();
                };
                productDetail.Show();
            }
        }

        /// <summary>
        /// 减少执行方法
        /// </summary>
        private void SubtractExecute()
        {
            // Without the front-counter permission to change quantities, a prompt shows for 1000
            // and nothing changes.
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeProductNumber)
            {
                PromptHelper.Show(SharedResources.NO_AUTHORITY, 1000);
                return;
            }
            // The quantity never drops below zero. For example, a weighed quantity of 0.4 fails
            // the >= 1 test and becomes 0, so the line is removed. A quantity of 3 becomes 2 and
            // is repriced.
            if (Product.QuantityOfBuy >= 1) Product.QuantityOfBuy -= 1;
            else Product.QuantityOfBuy = 0;
            if (Product.QuantityOfBuy > 0) Product.CalculatePrice();
            else Global.Ioc<ICounter>().Order.Products.Remove(Product);
        }

        /// <summary>
        /// 增加执行方法
        /// </summary>
        private void AddExecute()
        {
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeProductNumber)
            {
                PromptHelper.Show(SharedResources.NO_AUTHORITY, 1000);
                return;
            }
            // Stock is checked for exactly one more unit before the quantity is raised, and a
            // failure shows the inventory message.
            var result = Global.Ioc<IInventoryManager>().CanBuy(Product, 1);
            if (!result.IsSucc)
            {
                PromptHelper.Show(result.Msg, 1000);
                return;
            }
            Product.QuantityOfBuy += 1;
            Product.CalculatePrice();
        }

        /// <summary>
        /// 自定义数量执行方法
        /// </summary>
        private void CountExecute()
        {
            // PricingMethod 1 uses the weighing dialog, and this branch skips the
            // quantity-permission check.
            if (Product.Product.PricingMethod == 1)
            {
                var productWeighting = Global.Ioc<IProductWeighting>();
                productWeighting.Product = Product;
                // Only the change is checked against stock, through the OnlineId overload. For
                // example, a current 1.5 and a new weight of 2.0 checks 0.5.
                productWeighting.Verify = w => Global.Ioc<IInventoryManager>().CanBuy(Product.Product.OnlineId, w - Product.QuantityOfBuy);
                productWeighting.Confirmed = p =>
                {
                    // The setter calls Init itself when the returned line differs from the current
                    // one.
                    Product = p;
                };
                productWeighting.Show();
            }
            else
            {
                if (!Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeProductNumber)
                {
                    PromptHelper.Show(SharedResources.NO_AUTHORITY, 1000);
                    return;
                }
                // The keypad starts at the current quantity. VerifyOfShopping checks the entered
                // value, and ConfirmOfShopping applies it.
                var numberKeypad = Global.Ioc<INumberKeypad>();
                numberKeypad.Number = Product.QuantityOfBuy;
                numberKeypad.Title = "数量";
                numberKeypad.Tips = "请输入整数";
                numberKeypad.Verify = VerifyOfShopping;
                numberKeypad.Confirmed = ConfirmOfShopping;
                numberKeypad.Show();
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            SetFlagTxt();
            Labels = Product.GetLabels();
        }

        /// <summary>
        /// 设置标记文本
        /// </summary>
        private void SetFlagTxt()
        {
            // The flag follows a fixed priority: package type first, then weighed pricing, then
            // selectable spec. A line with none of these, or with no product, gets no flag.
            var product = Product.Product;
            if (product == null)
            {
                FlagTxt = null;
                return;
            }
            if (product.ProductType == 2) FlagTxt = "套";
            else if (product.PricingMethod == 1) FlagTxt = "称";
            else if (product.CanChooseSpec) FlagTxt = "规";
            else FlagTxt = null;
        }

        /// <summary>
        /// 数量验证方法
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private ResultInfo<bool> VerifyOfShopping(double val)
        {
            // Each early return sets only Msg, with the reason for rejection.
            var result = new ResultInfo<bool>();
            var product = Product.Product;
            if (val < 0)
            {
                result.Msg = "不能输入负数！";
                return result;
            }
            // Whole numbers are enforced only when PricingMethod is 0. For example, 2.5 is
            // rejected and 3.0 passes.
            if (product.PricingMethod == 0 && !(((int)val) == val))
            {
                result.Msg = "请输入整数";
                return result;
            }
            // The stock check uses the difference from the current quantity. With a current
            // quantity of 2, entering 5 checks 3 and entering 1 checks -1.
            var inventoryResult = Global.Ioc<IInventoryManager>().CanBuy(Product, val - Product.QuantityOfBuy);
            result.IsSucc = inventoryResult.IsSucc;
            result.Msg = inventoryResult.Msg;
            return result;
        }

        /// <summary>
        /// 确认购物后的处理方法
        /// </summary>
        /// <param name="val"></param>
        private void ConfirmOfShopping(double val)
        {
            // An accepted 0 removes the line from the counter's order instead of repricing it.
            Product.QuantityOfBuy = val;
            if (Product.QuantityOfBuy > 0) Product.CalculatePrice();
            else Global.Ioc<ICounter>().Order.Products.Remove(Product);
        }

        #endregion
        #region Property

        private SettleOfProduct product;
        /// <summary>
        /// 商品
        /// </summary>
        public SettleOfProduct Product
        {
            get { return product; }
            // Init runs only when Set reports that the value changed.
            set { if (this.Set(ref product, value, q => q.Product)) Init(); }
        }

        private string flagTxt;
        /// <summary>
        /// 标记文本
        /// </summary>
        public string FlagTxt
        {
            get { return flagTxt; }
            set { this.Set(ref flagTxt, value, q => q.FlagTxt); }
        }

        /// <summary>
        /// Filled from Product.GetLabels each time Init runs.
        /// </summary>
        private List<string> labels;
        /// <summary>
        /// 标签
        /// </summary>
        public List<string> Labels
        {
            get { return labels; }
            set { this.Set(ref labels, value, q => q.Labels); }
        }

        #endregion
    }
}
