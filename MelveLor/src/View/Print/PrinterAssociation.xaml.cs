/*
 * Shows the product categories tied to one printer as a layer over the main window. The controller
 * gets the printer id and Close as its Exiting callback, so it can remove the layer itself.
 */
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Interfaces;
using MelveLor.ViewModel.Print;

namespace MelveLor.View.Print
{
    /// <summary>
    /// 打印机关联的商品分类
    /// </summary>
    public sealed partial class PrinterAssociation : UserControl
    {
        public PrinterAssociation(long printerId)
        {
            InitializeComponent();
            new PrinterAssociationController { PrinterId = printerId, Exiting = Close }.Attach<PrinterAssociation>(this);
        }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }
    }
}
