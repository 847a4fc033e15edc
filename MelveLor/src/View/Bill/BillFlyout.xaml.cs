/*
 * Shows one pending bill in the main window's flyout. Bill is just the DataContext, so the XAML
 * bindings show whatever is assigned, and any other DataContext type reads back as null.
 */
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.View.Bill
{
    /// <summary>
    /// BillFlyout.xaml 的交互逻辑：一张挂单的详情
    /// </summary>
    public sealed partial class BillFlyout : UserControl, IBillFlyout
    {
        public BillFlyout()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示的挂单
        /// </summary>
        public without_list Bill
        {
            get { return DataContext as without_list; }
            set { DataContext = value; }
        }

        public void Show()
        {
            Global.Ioc<IAppMain>().Flyout.Show(this);
        }
    }
}
