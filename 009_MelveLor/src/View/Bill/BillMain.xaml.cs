using System.Windows.Controls;
using MelveLor.ViewModel.Bill;
using Selvania.Interfaces;

namespace MelveLor.View.Bill
{
    /// <summary>
    /// BillMain.xaml 的交互逻辑：挂单与反结账单
    /// </summary>
    public sealed partial class BillMain : UserControl, IBillModule
    {
        public BillMain()
        {
            InitializeComponent();
            new BillMainController().Attach<BillMain>(this);
        }
    }
}
