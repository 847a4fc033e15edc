/*
 * View model for one dish line in the counter cart. It wraps a SettleOfProduct and offers commands
 * to open its detail dialog, step the quantity by one, or enter an exact quantity or weight.
 * Assigning Product refreshes the flag text and labels through Init. Quantity edits check the
 * front-desk permission, except on the weighing path, and increases are checked against
 * IInventoryManager.CanBuy. The line is then repriced with CalculatePrice, or removed from the
 * counter's current order when the quantity reaches zero. Dialogs are resolved from Global.Ioc and
 * report back through Confirmed callbacks that replace Product.
 */
using System.Collections.Generic;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using Selvania.Model;
using System.Windows.Input;

namespace Selvania.Catering.ViewModels.Counter
{
    /// <summary>
    /// 新的点菜控件
    /// </summary>
    internal sealed class FoodsOfNewController : ViewModelBase<object>
    {
        public ICommand SelectedCommand { get; private set; }
        public ICommand SubtractCommand { get; private set; }
        public ICommand AddCommand { get; private set; }
        public ICommand CountCommand { get; private set; }

        /// <summary>
        /// 商品
        /// </summary>
        public SettleOfProduct Product
        {
            get { return product; }

            set
            {
                // Init runs only when Set returns true, so the flag text and labels are recomputed
                // only then.
                if (this.Set(ref product, value, q => q.Product))
                    Init();
            }
        }

        /// <summary>
        /// 标志文字
        /// </summary>
        public string FlagTxt
        {
            get { return flagTxt; }

            set { this.Set(ref flagTxt, value, q => q.FlagTxt); }
        }

        /// <summary>
        /// 标签集合
        /// </summary>
        public List<string> Labels
        {
            get { return labels; }

            set { this.Set(ref labels, value, q => q.Labels); }
        }

        /// <summary>
        /// Each command ignores its parameter and calls the matching private method.
        /// </summary>
        protected override void InitCommand()
        {
            base.InitCommand();
            SelectedCommand = new DelegateCommand(_ => SelectedExecute());
            SubtractCommand = new DelegateCommand(_ => SubtractExecute());
            AddCommand = new DelegateCommand(_ => AddExecute());
            CountCommand = new DelegateCommand(_ => CountExecute());
        }
        /// <summary>
        /// Combo products open the package detail dialog and all others open the product detail
        /// dialog, both with IsInCart set. Init is also called in the callback, so labels refresh
        /// even if the setter's Set returns false, for example when the same instance is confirmed.
        /// </summary>
        private void SelectedExecute()
        {
            if (Product.Product.ProductType == (int)ProductType.WithCombo)
            {
                IProductPackageDetail iCreate = Global.Ioc<IProductPackageDetail>();
                iCreate.Product = Product;
                iCreate.IsInCart = true;
                iCreate.Confirmed = p =>
                {
                    Product = p;
                    Init();
                };
                iCreate.Show();
            }
            else
            {
                IProductDetail iCreate = Global.Ioc<IProductDetail>();
                iCreate.Product = Product;
                iCreate.IsInCart = true;
                iCreate.Confirmed = p =>
                {
                    Product = p;
                    Init();
                };
                iCreate.Show();
            }
        }
        private void SubtractExecute()
        {
            var op = Global.Setting.Salesclerk.Permission.SalesclerkOfFront;
            if (!op.CanChangeProductNumber) //修改商品数量权限
            {
                PromptHelper.Show("您没有修改商品数量的权限，请咨询管理员", 1000);
                return;
            }

            // The quantity is floored at zero, not just decremented. For example, 2.5 becomes 1.5,
            // but 0.5 becomes 0 and the line is removed.
            if (Product.QuantityOfBuy >= 1) Product.QuantityOfBuy -= 1; //点菜数量减小
            else Product.QuantityOfBuy = 0;

            if (Product.QuantityOfBuy > 0)
                Product.CalculatePrice();
            else//若点菜数量 <= 0 从订单中移除
            {
                // The line is taken out of the shared counter order rather than repriced.
                ICounter iCounter = Global.Ioc<ICounter>();
                iCounter.Order.Products.Remove(Product);
            }
        }
        private void AddExecute()
        {
            var op = Global.Setting.Salesclerk.Permission.SalesclerkOfFront;
            if (!op.CanChangeProductNumber) //修改商品数量权限
            {
                PromptHelper.Show("您没有修改商品数量的权限，请咨询管理员", 1000);
                return;
            }

            // Checks stock for one extra unit before changing anything. On failure the inventory
            // message is shown and the quantity stays as it was.
            ResultInfo<double?> r = Global.Ioc<IInventoryManager>().CanBuy(Product, 1);
            if (!r.IsSucc)
            {
                PromptHelper.Show(r.Msg, 1000);
                return;
            }

            Product.QuantityOfBuy += 1;

            Product.CalculatePrice();
        }
        private void CountExecute()
        {
            // Weighed dishes skip the permission check. The scale's Verify checks only the
            // difference from the current weight. For example, 1.2 now and 2.0 weighed checks 0.8.
            if (Product.Product.PricingMethod == (int)PricingMethod.Weight) //称重菜式
            {
                IProductWeighting iCreate = Global.Ioc<IProductWeighting>();
                iCreate.Product = Product;
                iCreate.Verify = w => Global.Ioc<IInventoryManager>().CanBuy(Product.Product.OnlineId, w - Product.QuantityOfBuy);
                iCreate.Confirmed = p =>
                {
                    // Only Product is replaced here, so Init runs only if Set returns true.
                    Product = p;
                };
                iCreate.Show();
            }
            else //非称重菜式
            {
                var op = Global.Setting.Salesclerk.Permission.SalesclerkOfFront;
                if (!op.CanChangeProductNumber) //修改商品数量权限
                {
                    PromptHelper.Show("您没有修改商品数量的权限，请咨询管理员", 1000);
                    return;
                }

                // The keypad starts at the current quantity. VerifyOfShopping gates each input and
                // ConfirmOfShopping applies the accepted value.
                INumberKeypad ikeypad = Global.Ioc<INumberKeypad>();
                ikeypad.Number = Product.QuantityOfBuy;
                ikeypad.Title = "数量";
                ikeypad.Tips = "请输入整数";
                ikeypad.Verify = VerifyOfShopping;
                ikeypad.Confirmed = ConfirmOfShopping;
                ikeypad.Show();
            }

        }
        private void Init()
        {
            SetFlagTxt(); //为标志文字赋值
            Labels = Product.GetLabels(); //设置标签集合
        }
        /// <summary>
        /// Priority is combo "套", then weighed "称", then selectable spec "规". A null product, or
        /// one matching none of these, gets null.
        /// </summary>
        private void SetFlagTxt()
        {
            Product product = Product.Product;
            if (product == null)
                FlagTxt = null;
            else if (product.ProductType == (int)ProductType.WithCombo) FlagTxt = "套";
            else if (product.PricingMethod == (int)PricingMethod.Weight) FlagTxt = "称";
            else if (product.CanChooseSpec) FlagTxt = "规";
            else FlagTxt = null;
        }
        /// <summary>
        /// Negative input is rejected. For Unit pricing, fractions are rejected too, so 2.5 fails
        /// and 3 passes. Stock is then checked for the change only, so going from 5 to 3 asks
        /// CanBuy about -2.
        /// </summary>
        private ResultInfo<bool> VerifyOfShopping(double val)
        {
            ResultInfo<bool> r = new ResultInfo<bool>();

            Product product = Product.Product;

            if (val < 0)
            {
                r.Msg = "不能输入负数！";
                return r;
            }

            if (product.PricingMethod == (int)PricingMethod.Unit && (int)val != val)
            {
                r.Msg = "请输入整数";
                return r;
            }

            //库存检查
            var rQuantity = Global.Ioc<IInventoryManager>().CanBuy(Product, val - Product.QuantityOfBuy);
            r.IsSucc = rQuantity.IsSucc;
            r.Msg = rQuantity.Msg;
            return r;
        }
        /// <summary>
        /// Verify allows zero, and a zero confirmation removes the line from the order instead of
        /// repricing it.
        /// </summary>
        private void ConfirmOfShopping(double val)
        {
            Product.QuantityOfBuy = val;

            if (Product.QuantityOfBuy > 0)
                Product.CalculatePrice();
            else//若点菜数量 <= 0 从订单中移除
            {
                ICounter iCounter = Global.Ioc<ICounter>();
                iCounter.Order.Products.Remove(Product);
            }
        }

        /// <summary>
        /// Backing fields for Product, FlagTxt and Labels. They are written only through Set in the
        /// property setters.
        /// </summary>
        private SettleOfProduct product;
        private string flagTxt;
        private List<string> labels;
    }
}
