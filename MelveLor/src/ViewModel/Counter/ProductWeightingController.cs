/*
 * Backs a weighing dialog for one cart line, Product. On load it can show the unit price on the
 * secondary screen. When the local Weight/AutoReadWhileStable setting is enabled, it polls the
 * scale every 300 ms and fills Weight once a reading repeats. ReadCommand fills Weight from the
 * scale on demand. Confirm parses Weight, requires it above zero and runs the view's optional
 * Verify. It then writes the quantity, stops the timer, recalculates the price and passes Product
 * to Confirmed.
 */
using MelveLor.View.Counter;
using MelveLor.ViewModel.Controls;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Threading;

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

        /// <summary>
        /// 稳定后自动读取的计时器
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// 上次读到的重量（与本次相同即为稳定）与已填入的稳定重量
        /// </summary>
        private double lastWeight, stableWeight;

        public ICommand ReadCommand { get; private set; }
        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            ReadCommand = new DelegateCommand(obj => ReadScale());
            ConfirmCommand = new DelegateCommand(obj => ConfirmExecute());
            // The polling timer is stopped on cancel as well as on confirm, so it stops reading
            // the scale once the dialog closes.
            CancelCommand = new DelegateCommand(obj => { timer?.Stop(); ((ProductWeighting)AssociatedObject).Close(); });
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            //副屏显示称重商品的单价
            if (Global.Setting.HasSecondaryScreen) Global.Ioc<ISecondaryScreen>().ChangePrice(Product.UnitPriceOfSales);
            // 本机配置 Weight/AutoReadWhileStable 开启时，重量稳定后自动读取；否则点“读取电子秤”
            timer?.Stop();
            // Any previous timer is stopped first; with auto-read off the field becomes null and
            // only ReadCommand fills Weight.
            timer = Global.Ioc<ILocalConfigManager>().IsEnabled("Weight", "AutoReadWhileStable", true)
                ? TimerHelper.SetInterval(ReadWhenStable, TimeSpan.FromMilliseconds(300)) : null;
        }

        private void ReadWhenStable()
        {
            var weight = Global.Ioc<IScalesReader>().Weight;
            // Example at 300 ms polling: readings of 0.5, 0.52 and 0.52 fill Weight on the third
            // tick. Further 0.52 readings do nothing because stableWeight already matches, and a
            // new value must repeat once before it is filled.
            if (weight == lastWeight && weight != stableWeight)
            {
                stableWeight = weight;
                ReadScale();
            }
            lastWeight = weight;
        }

        private void ReadScale()
        {
            var reader = Global.Ioc<IScalesReader>();
            // Zero or negative readings leave Weight as it is. Positive ones are written with
            // three decimals and a "." separator, so 1.2 becomes "1.200".
            if (reader.Weight > 0) Weight = reader.Weight.ToString("0.000", CultureInfo.InvariantCulture);
        }

        private void ConfirmExecute()
        {
            var view = (ProductWeighting)AssociatedObject;
            var number = InputNumberController.Parse(Weight);
            // A parse failure and a non-positive value share one message.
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
            // The quantity is written before CalculatePrice runs, so the recalculation sees the
            // new weight.
            Product.QuantityOfBuy = value;
            timer?.Stop();
            Product.CalculatePrice();
            view.Close();
            view.Confirmed?.Invoke(Product);
        }
    }
}
