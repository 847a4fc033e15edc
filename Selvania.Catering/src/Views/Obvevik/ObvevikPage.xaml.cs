using System.Windows.Controls;
using Selvania.Interfaces;

namespace Selvania.Catering.Views.Obvevik
{
    /// <summary>
    /// ObvevikPage.xaml 的交互逻辑
    /// (the modules bind it; no caller shows what it displays, so the page is empty)
    /// </summary>
    public sealed partial class ObvevikPage : UserControl, IObvevikModule
    {
        public ObvevikPage()
        {
            this.InitializeComponent();
        }
    }
}
