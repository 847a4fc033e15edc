/*
 * Holds weight, price and their amount for the secondary screen. Weight and Price raise a
 * notification for Amount only when Set reports a real change. Amount is computed on each read and
 * rounded to two decimals, so 0.456 kg at 12.5 gives 5.70.
 */
using Selvania.Common;
using Selvania.Model;
using Selvania.Common.Command;
using Selvania.Interfaces;
using System;
using System.Windows.Threading;

namespace MelveLor.ViewModel.Home
{
    /// <summary>
    /// 副屏称重信息：重量、单价、金额
    /// </summary>
    public sealed class SecondaryScreenWeightControler : ViewModelBase<object>
    {
        private DispatcherTimer timer;

        private double weight;
        public double Weight { get { return weight; } set { if (Set(ref weight, value, () => Weight)) OnPropertyChanged("Amount"); } }

        private double price;
        public double Price { get { return price; } set { if (Set(ref price, value, () => Price)) OnPropertyChanged("Amount"); } }

        /// <summary>
        /// 金额
        /// </summary>
        public double Amount { get { return Math.Round(Weight * Price, 2); } }

        /// <summary>
        /// 自动读取电子秤（本机配置 Weight/AutoRead 开启时）
        /// </summary>
        public void AutoRead()
        {
            // Once a timer exists, later calls do nothing. The timer polls every 300 ms and copies
            // the raw reading, including zero or negative values.
            if (timer != null) return;
            // With the local Weight/AutoRead setting off no timer starts, and a later call checks
            // the setting again.
            if (!Global.Ioc<ILocalConfigManager>().IsEnabled("Weight", "AutoRead", true)) return;
            var reader = Global.Ioc<IScalesReader>();
            timer = TimerHelper.SetInterval(() => Weight = reader.Weight, TimeSpan.FromMilliseconds(300));
        }

        /// <summary>
        /// While auto-read is running, the next tick overwrites a weight set here.
        /// </summary>
        public void ModifyWeight(double weight)
        {
            Weight = weight;
        }

        public void ChangePrice(double price)
        {
            Price = price;
        }
    }
}
