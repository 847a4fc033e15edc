using MelveLor.View.Counter;
using MelveLor.ViewModel.Controls;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;
using System.Globalization;
using System.Windows.Input;

namespace MelveLor.ViewModel.Counter
{
    /// <summary>
    /// 称重：读取电子秤或手动输入重量
    /// </summary>
    public sealed class ProductWeightingController : ViewModelBase<object>
    {
        private SettleOfProduct product;
        /// <summary>
        /// 称重的购物车商品
        /// </summary>
        public SettleOfProduct Product { get { return product; } set { Set(ref product, value, () => Product); } }

        private string weight;
        /// <summary>
        /// 重量（千克）
        /// </summary>
        public string Weight { get { return weight; } set { Set(ref weight, value, () => Weight); } }

        public ICommand ReadCommand { get; private set; }
        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            ReadCommand = new DelegateCommand(obj => ReadScale());
            ConfirmCommand = new DelegateCommand(obj => ConfirmExecute());
            CancelCommand = new DelegateCommand(obj => ((ProductWeighting)AssociatedObject).Close());
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            //副屏显示称重商品的单价
            if (Global.Setting.HasSecondaryScreen) Global.Ioc<ISecondaryScreen>().ChangePrice(Product.UnitPriceOfSales);
            ReadScale();
        }

        private void ReadScale()
        {
            var reader = Global.Ioc<IScalesReader>();
            if (reader.Weight > 0) Weight = reader.Weight.ToString("0.000", CultureInfo.InvariantCulture);
        }

        private void ConfirmExecute()
        {
            var view = (ProductWeighting)AssociatedObject;
            var number = InputNumberController.Parse(Weight);
            if (!number.IsSucc || number.Data <= 0)
            {
                PromptHelper.Show("请输入正确的重量");
                return;
            }
            var value = number.Data;
            if (view.Verify != null)
            {
                var result = view.Verify(value);
                if (!result.IsSucc)
                {
                    PromptHelper.Show(result.Msg);
                    return;
                }
            }
            Product.QuantityOfBuy = value;
            Product.CalculatePrice();
            view.Close();
            view.Confirmed?.Invoke(Product);
        }
    }
}
