/*
 * Payment overlay that creates an EasyPayController, sets both Unpaid and the default Pay to the
 * unpaid amount plus the payment method, and attaches it. Show and Close add and remove the
 * control as a layer on the main app view. Verify and Confirmed are callbacks the caller assigns,
 * each taking an amount.
 */
#region

using System;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Retail.Easy.ViewModels.Counter;
using Selvania.WPF.Controls;

#endregion

namespace Selvania.Retail.Easy.Views.Counter
{
    /// <summary>
    ///     EasyPay.xaml 的交互逻辑
    /// </summary>
    public sealed partial class EasyPay : UserControl
    {
        public EasyPay(double unpaid, String payment_method)
        {
            InitializeComponent();
            EasyPayController controller = new EasyPayController
            {
                Unpaid = unpaid,
                Pay = unpaid,
                PaymentMethod = payment_method
            };
            controller.Attach(this);
        }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }

        #region ----Event----

        public Func<double, ResultInfo<bool>> Verify { get; set; }

        public Action<double> Confirmed { get; set; }

        #endregion
    }
}
