/*
 * Shows an order in the main window's flyout, laid out as a takeout ticket. Show builds the flow
 * document from PrinterTemplateData when that is set; otherwise the viewer keeps its previous
 * document.
 */
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.View.Order
{
    /// <summary>
    /// OrderFlyout.xaml 的交互逻辑：以外卖单模板显示订单详情
    /// </summary>
    public sealed partial class OrderFlyout : UserControl, IOrderFlyout
    {
        public OrderFlyout()
        {
            InitializeComponent();
        }

        public PrinterTemplateData PrinterTemplateData { get; set; }

        public void Show()
        {
            if (PrinterTemplateData != null)
                docViewer.Document = PrinterTemplateData.ToTemplate(PrinterTemplateType.TakeoutTicket).ToFlowDocument();
            Global.Ioc<IAppMain>().Flyout.Show(this);
        }
    }
}
