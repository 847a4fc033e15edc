/*
 * Pulls the employee list from EmployeeService and merges it into Global.Setting.Employees,
 * reusing in-memory instances wherever an OnlineId matches. When IsBackground is true, which it is
 * until set, Sync fetches on a worker thread and then has the dispatcher run UpdateGlobal with
 * deletion enabled, followed by UpdateDatabase; Sync itself returns null. In foreground mode Sync
 * returns the raw service result and leaves the merge to the caller.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Common.Synchronize;
using Selvania.DAL;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveLor.View.Synchronize
{
    /// <summary>
    /// 员工数据同步，【解耦】
    /// </summary>
    sealed class SyncEmployee : SynchronizeListBase<Employee>
    {
        /// <summary>
        /// Null until the setter runs; IsBackground reads null as true.
        /// </summary>
        private bool? isBackground;

        public override ResultInfo<List<Employee>> Sync()
        {
            if (!IsBackground)
                return EmployeeService.GetEmployeePageList(Global.Setting.Token);

            ThreadHelper.QueueUserWorkItem(() =>
            {
                var result = EmployeeService.GetEmployeePageList(Global.Setting.Token);

                // A failed fetch is dropped silently, so neither memory nor the database changes.
                if (!result.IsSucc) return;

                DispatcherHelper.BeginInvoke(a => { UpdateGlobal(a, true); UpdateDatabase(a, true); }, result.Data);
            });
            return null;
        }

        public override void UpdateGlobal(List<Employee> employees, bool canDelete = false)
        {
            if (canDelete)
            {
                // Walks backwards so RemoveAt never shifts an index still to be visited. E.g. with
                // 3 cached employees where only index 1 is missing from the fetch, index 2 is
                // kept, index 1 is removed and index 0 is kept.
                for (int i = Global.Setting.Employees.Count - 1; i >= 0; i--)
                {
                    var employee = Global.Setting.Employees[i];
                    if (employees.All(q => q.OnlineId != employee.OnlineId))
                    {
                        employee.IsDeleted = true;
                        Global.Setting.Employees.RemoveAt(i);
                    }
                }
            }

            for (int i = 0; i < employees.Count; i++)
            {
                var employee = employees[i];

                if (string.IsNullOrEmpty(employee.UserId))
                    employee.UserId = Global.Setting.User.UserId;

                // Matching uses OnlineId alone, and the first cached entry with that id wins.
                var model = Global.Setting.Employees.FirstOrDefault(q => q.OnlineId == employee.OnlineId);
                if (model == null)
                    Global.Setting.Employees.Add(employee);
                else
                {
                    // In both branches the incoming slot is repointed to the cached instance, so
                    // the caller's list and Global.Setting share objects; CopyTo runs only when
                    // EmployeeComparer reports a difference.
                    if (new EmployeeComparer().Equals(employee, model))
                        employees[i] = model;
                    else
                    {
                        employee.CopyTo(model);
                        employees[i] = model;
                    }
                }
            }
        }

        public override bool IsBackground
        {
            get
            {
                return isBackground.HasValue ? isBackground.Value : true;
            }
            set
            {
                isBackground = value;
            }
        }
    }
}
