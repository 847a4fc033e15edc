/*
 * Overlay listing the employees in Global.Setting.Employees, leaving out those marked deleted. The
 * list is copied once in the constructor, so later changes to the setting do not show. Confirm
 * requires a selection, closes the overlay and then passes the employee to Picked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selvania.Common;
using Selvania.Interfaces;
using Selvania.Model;

namespace MelveLor.View.Member
{
    /// <summary>
    /// EmployeePicker.xaml 的交互逻辑：从已同步的员工中选择一个
    /// </summary>
    public sealed partial class EmployeePicker : UserControl
    {
        public EmployeePicker()
        {
            InitializeComponent();
            list.ItemsSource = Global.Setting.Employees.Where(q => !q.IsDeleted).ToList();
        }

        /// <summary>
        /// 选中回调
        /// </summary>
        public Action<Employee> Picked { get; set; }

        public void Show()
        {
            Global.Ioc<IAppMain>().AddLay(this);
        }

        public void Close()
        {
            Global.Ioc<IAppMain>().RemoveLay(this);
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            var employee = list.SelectedItem as Employee;
            // With nothing selected, a prompt is shown and the overlay stays open.
            if (employee == null)
            {
                PromptHelper.Show("请选择员工");
                return;
            }
            Close();
            Picked?.Invoke(employee);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
