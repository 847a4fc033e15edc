/*
 * Hosts the printer and template settings page; the constructor builds the XAML content first,
 * then attaches a new PrintMainController to this control.
 */
using System.Windows.Controls;
using Selvania.Interfaces;
using MelveLor.ViewModel.Print;

namespace MelveLor.View.Print
{
    /// <summary>
    /// 打印设置：打印机与模板
    /// </summary>
    public sealed partial class PrintMain : UserControl, IPrintModule
    {
        public PrintMain()
        {
            InitializeComponent();
            new PrintMainController().Attach<PrintMain>(this);
        }
    }
}
