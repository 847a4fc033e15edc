/*
 * Lists the newest 500 ErrorLog rows, ordered by CreatedDate descending, each time the control is
 * loaded. A database failure is logged and shown as a prompt, and the list is left as it was.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;
using Selvania.Model.Map;

namespace MelveLor.View.More.Error
{
    /// <summary>
    /// ErrorLogPage.xaml 的交互逻辑：本机记录的错误日志（ErrorLog 表）
    /// </summary>
    public sealed partial class ErrorLogPage : UserControl, IErrorModule
    {
        public ErrorLogPage()
        {
            InitializeComponent();
            // Loaded is raised again whenever the control is added back to the visual tree, so the
            // rows are read again each time.
            this.Loaded += (sender, e) => Refresh();
        }

        private void Refresh()
        {
            try
            {
                using (var db = new Database())
                {
                    list.ItemsSource = db.Set<ErrorLog>().OrderByDescending(q => q.CreatedDate).Take(500).ToList();
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                PromptHelper.Show("读取错误记录期间，应用程序发生异常！");
            }
        }
    }
}
