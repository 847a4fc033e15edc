/*
 * Handover view whose behaviour lives in ConnectController, attached right after the XAML loads.
 */
using System.Windows.Controls;
using MelveLor.ViewModel.Bill;
using Selvania.Interfaces;

namespace MelveLor.View.Bill
{
    /// <summary>
    /// Connect.xaml 的交互逻辑：交接班
    /// </summary>
    public sealed partial class Connect : UserControl, IHandoverModule
    {
        public Connect()
        {
            InitializeComponent();
            new ConnectController().Attach<Connect>(this);
        }
    }
}
