/*
 * Backs one line item in the counter's cart by wrapping a SettleOfProduct and exposing commands
 * that change its quantity or reopen its detail window. The add and subtract commands check the
 * front clerk's quantity permission. Add also asks the inventory manager before changing anything,
 * and both recalculate the price; a quantity that reaches zero removes the item from the counter
 * order. The count command opens a weighting window or a number keypad, wired to VerifyOfShopping
 * and ConfirmOfShopping. Assigning a different Product rebuilds FlagTxt and Labels through Init.
 */
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;

using System.Collections.Generic;
using System.Windows.Input;

namespace Selvania.Catering.FastFood.ViewModels.Counter
{
    /// <summary>
    /// 新添加菜品
    /// </summary>
    internal sealed class FoodsOfNewController : ViewModelBase<object>
    {
        #region Command
        /// <summary>
        /// 选中菜品
        /// </summary>
        public ICommand SelectedCommand { get; private set; }
        /// <summary>
        /// 减菜命令
        /// </summary>
        public ICommand SubtractCommand { get; private set; }
        /// <summary>
        /// 加菜命令
        /// </summary>
        public ICommand AddCommand { get; private set; }
        /// <summary>
        /// 计数命令
        /// </summary>
        public ICommand CountCommand { get; private set; }
        /// <summary>
        /// 初始化命令
        /// </summary>
        protected override void InitCommand()
        {
            // Commands are assigned here rather than in a constructor, so they exist only after
            // the base class calls InitCommand.
            base.InitCommand();

            //选中
            SelectedCommand = new DelegateCommand(obj => SelectedExecute());
            //减法命令
            SubtractCommand = new DelegateCommand(obj => SubtractExecute());
            //加法命令
            AddCommand = new DelegateCommand(obj => AddExecute());
            //计数命令
            CountCommand = new DelegateCommand(obj => CountExecute());
        }

        /// <summary>
        /// 选中命令
        /// </summary>
        private void SelectedExecute()
        {
            //加入购物车中的套餐菜式，打开套餐窗口
            if (Product.Product.ProductType == 2)
            {
                // Product type 2 reopens the package window, and every other type reopens the
                // product detail window; both are marked as editing an item already in the cart.
                var win = Global.Ioc<IProductPackageDetail>();
                win.Product = Product;
                win.IsInCart = true;
                win.Confirmed = p =>
                {
                    Product = p;
                    // Init is called explicitly because the setter only calls it when Set reports
                    // a change, so labels still refresh when the window returns the same instance.
                    Init();
                };
                win.Show();
            }
            //加入购物车中的规格菜式，打开规格窗口
            else
            {
                var win = Global.Ioc<IProductDetail>();
                win.Product = Product;
                win.IsInCart = true;
                win.Confirmed = p =>
                {
                    Product = p;
                    Init();
                };
                win.Show();
            }
        }

        /// <summary>
        /// 减菜命令
        /// </summary>
        private void SubtractExecute()
        {
            // Without the quantity permission the clerk gets a one-second prompt and nothing
            // changes.
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeProductNumber)
            {
                PromptHelper.Show("您没有改量权限", 1000);
                return;
            }

            // Quantities can be fractional, so this clamps at zero: 2.5 becomes 1.5, while 0.5
            // becomes 0 and the item is removed.
            if (Product.QuantityOfBuy >= 1) Product.QuantityOfBuy--;
            else Product.QuantityOfBuy = 0;

            if (Product.QuantityOfBuy > 0)
                Product.CalculatePrice();
            else
            {
                // A zero quantity removes the item from the shared counter order instead of
                // keeping a zero line.
                Global.Ioc<ICounter>().Order.Products.Remove(Product);
            }
        }

        /// <summary>
        /// 加菜命令
        /// </summary>
        private void AddExecute()
        {
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeProductNumber)
            {
                PromptHelper.Show("您没有改量权限", 1000);
                return;
            }

            // Stock is checked for one more unit before incrementing, and the inventory manager's
            // message is shown on refusal.
            var result = Global.Ioc<IInventoryManager>().CanBuy(Product, 1);
            if (!result.IsSucc)
            {
                PromptHelper.Show(result.Msg, 1000);
                return;
            }

            Product.QuantityOfBuy++;
            Product.CalculatePrice();
        }

        /// <summary>
        /// 计数命令
        /// </summary>
        private void CountExecute()
        {
            // This branch returns before the permission check below, so weighted items always open
            // the weighting window.
            if (Product.Product.PricingMethod == 1)
            {
                var vm = Global.Ioc<IProductWeighting>();
                vm.Product = Product;
                // Verify passes only the difference from the current quantity: weighing 1.2 with
                // 0.5 in the cart checks 0.7 more.
                vm.Verify = w => Global.Ioc<IInventoryManager>().CanBuy(Product.Product.OnlineId, w - Product.QuantityOfBuy);
                // No explicit Init here, so flags and labels refresh only when the returned
                // product differs from the current one.
                vm.Confirmed = p => { Product = p; };
                vm.Show();
                return;
            }

            //没有修改权限
            if (!Global.Setting.Salesclerk.Permission.SalesclerkOfFront.CanChangeProductNumber)
            {
                PromptHelper.Show("您没有改量权限", 1000);
                return;
            }

            // The keypad starts at the current quantity, validates each entry with
            // VerifyOfShopping and applies it with ConfirmOfShopping.
            var win = Global.Ioc<INumberKeypad>();
            win.Number = Product.QuantityOfBuy;
            win.Title = "数量";
            win.Tips = "请输入整数";
            win.Verify = VerifyOfShopping;
            win.Confirmed = ConfirmOfShopping;
            win.Show();
        }
        #endregion
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            SetFlagTxt();
            Labels = Product.GetLabels();
        }

        /// <summary>
        /// Chooses the badge in priority order: product type 2, then pricing method 1, then
        /// selectable specs; otherwise no badge.
        /// </summary>
        private void SetFlagTxt()
        {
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

        /// <summary>
        /// 验证数量
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private ResultInfo<bool> VerifyOfShopping(double val)
        {
            var result = new ResultInfo<bool>();

            var product = Product.Product;
            // Rejections return with only Msg set, and IsSucc is left at its default.
            if (val < 0)
            {
                result.Msg = "不能输入负数！";
                return result;
            }

            // Pricing method 0 accepts only whole numbers: 3 passes and 2.5 is rejected, while
            // other methods allow fractions.
            if (product.PricingMethod == 0 && (int) val != val)
            {
                result.Msg = "请输入整数";
                return result;
            }
            // Stock is checked for the change only: entering 5 with 3 in the cart checks 2, and
            // entering 1 passes -2.
            var info = Global.Ioc<IInventoryManager>().CanBuy(Product, val - Product.QuantityOfBuy);
            result.IsSucc = info.IsSucc;
            result.Msg = info.Msg;

            return result;
        }

        /// <summary>
        /// 确认数量
        /// </summary>
        /// <param name="val"></param>
        private void ConfirmOfShopping(double val)
        {
            // The confirmed value replaces the quantity outright, and zero removes the item from
            // the counter order.
            Product.QuantityOfBuy = val;
            if (Product.QuantityOfBuy > 0)
                Product.CalculatePrice();
            else
            {
                Global.Ioc<ICounter>().Order.Products.Remove(Product);
            }
        }
        #region Property
        /// <summary>
        /// 菜品实体
        /// </summary>
        public SettleOfProduct Product
        {
            get { return product; }
            // Set returns true only on a change, which triggers Init to rebuild the badge and
            // labels.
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
