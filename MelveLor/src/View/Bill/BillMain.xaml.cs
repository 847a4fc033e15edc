/*
 * Hosts the pending and reversed bills view. It attaches its controller, then fills the sales and
 * return tabs with the modules resolved from the kernel.
 */
using System.Windows.Controls;
using MelveLor.ViewModel.Bill;
using Selvania.Common;
using Selvania.Interfaces;

namespace MelveLor.View.Bill
{
    /// <summary>
    /// BillMain.xaml 的交互逻辑：挂单与反结账单，销售流水与退货
    /// </summary>
    public sealed partial class BillMain : UserControl, IBillModule
    {
        public BillMain()
        {
            InitializeComponent();
            new BillMainController().Attach<BillMain>(this);
            tab_sales.Content = Global.Ioc<ISaleModule>();
            tab_return.Content = Global.Ioc<IReturnModule>();
        }
    }
}
