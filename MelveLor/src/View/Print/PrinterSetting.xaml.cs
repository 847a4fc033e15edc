/*
 * Lists the configured printers of one use. The PrinterModule value is stored as the controller's
 * integer Mode, and Refresh rebuilds the controller's PrinterConfigs from the
 * Global.Setting.PrinterConfigs entries with that Mode.
 */
using System.Linq;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Model;
using MelveLor.ViewModel.Print;

namespace MelveLor.View.Print
{
    /// <summary>
    /// 打印机列表(前台、标签或后厨)
    /// </summary>
    public sealed partial class PrinterSetting : UserControl
    {
        private readonly PrinterSettingController controller;

        public PrinterSetting(PrinterModule module)
        {
            InitializeComponent();
            controller = new PrinterSettingController { Mode = (int)module };
            controller.Attach<PrinterSetting>(this);
            Refresh();
        }

        /// <summary>
        /// 重新列出该用途的打印机
        /// </summary>
        public void Refresh()
        {
            // The collection is cleared and refilled in place rather than replaced, so anything
            // bound to it keeps the same instance.
            controller.PrinterConfigs.Clear();
            foreach (var printer in Global.Setting.PrinterConfigs.Where(q => q.Mode == controller.Mode))
                controller.PrinterConfigs.Add(printer);
        }
    }
}
