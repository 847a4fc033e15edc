/*
 * Loads the shop's held bills, or its anti-settlement bills when IsAntiSettlement is true, and
 * lets the user view or delete them. Loading runs the service call on a worker thread, then
 * replaces Bills and Total on the dispatcher, because both are bound to the view. DisplayCommand
 * sets IsAntiSettlement before it reloads, and RefreshCommand and the Loaded event reload with the
 * current flag. Detail opens the flyout for one bill. Delete asks for confirmation, calls the
 * server in the background, and on success removes the bill from the current list without
 * reloading.
 */
using MelveLor.View.Bill;
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.DAL;
using Selvania.Interfaces;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelveLor.ViewModel.Bill
{
    /// <summary>
    /// 账单界面控制器：本店的挂单与反结账单（OrderService.GetWithoutList），查看与删除
    /// </summary>
    public sealed class BillMainController : ViewModelBase<object>
    {
        /// <summary>
        /// 每页数量
        /// </summary>
        public const int PageSize = 100;

        public ICommand DisplayCommand { get; private set; }

        public ICommand RefreshCommand { get; private set; }

        public ICommand DetailCommand { get; private set; }

        public ICommand DeleteCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            DisplayCommand = new DelegateCommand(obj =>
            {
                // The command parameter becomes the list choice: for example a bool true or the
                // string "True" shows anti-settlement bills. The flag must be set before
                // BeginLoad, because BeginLoad reads it once when it starts.
                IsAntiSettlement = Convert.ToBoolean(obj);
                BeginLoad();
            });
            RefreshCommand = new DelegateCommand(obj => BeginLoad());
            DetailCommand = new DelegateCommand(DetailExecute);
            DeleteCommand = new DelegateCommand(DeleteExecute);
        }

        protected override void LoadedExecute(object obj)
        {
            base.LoadedExecute(obj);
            BeginLoad();
        }

        /// <summary>
        /// 读取挂单（false）或反结账单（true）
        /// </summary>
        public ResultInfo<Tuple<int, List<without_list>>> Load(bool isAntiSettlement)
        {
            // Only page 1 is requested, so at most PageSize (100) bills are shown even when Item1,
            // which becomes Total, is larger.
            return OrderService.GetWithoutList(Global.Setting.Token, isAntiSettlement, PageSize, 1);
        }

        /// <summary>
        /// 删除一张挂单
        /// </summary>
        public ResultInfo<bool> Delete(without_list bill)
        {
            return OrderService.DeleteWithOrderListById(Global.Setting.Token, bill.sv_without_list_id);
        }

        private void BeginLoad()
        {
            // The flag is copied into a local so the worker thread uses the value from the moment
            // the load began, even if IsAntiSettlement changes while the request is running.
            var anti = IsAntiSettlement;
            ThreadHelper.CreateThread(() =>
            {
                var result = Load(anti);
                // The result is passed as the callback's argument, so the bound properties below
                // are set on the dispatcher thread and not on the worker.
                DispatcherHelper.BeginInvoke(r =>
                {
                    if (!r.IsSucc)
                    {
                        PromptHelper.Show(r.Msg);
                        return;
                    }
                    // The whole collection is replaced rather than edited, and a null list from
                    // the server becomes an empty collection instead of a null Bills.
                    Bills = new ObservableCollection<without_list>(r.Data.Item2 ?? new List<without_list>());
                    Total = r.Data.Item1;
                }, result, DispatcherPriority.Normal);
            });
        }

        private void DetailExecute(object obj)
        {
            var bill = obj as without_list;
            if (bill == null)
                return;
            // The container result is cast to the concrete BillFlyout because Bill is set on that
            // type. Any other registered type throws InvalidCastException here.
            var flyout = (BillFlyout)Global.Ioc<IBillFlyout>();
            flyout.Bill = bill;
            flyout.Show();
        }

        private void DeleteExecute(object obj)
        {
            var bill = obj as without_list;
            if (bill == null)
                return;
            var confirm = Global.Ioc<IConfirm>();
            confirm.Text = $"是否删除挂单{bill.wt_nober}？";
            // The captured bill is deleted only when the user confirms. Cancelling leaves Bills
            // and Total unchanged.
            confirm.Confirmed = () =>
            {
                var loading = Global.Ioc<ILoading>();
                loading.Show();
                ThreadHelper.CreateThread(() =>
                {
                    var result = Delete(bill);
                    DispatcherHelper.BeginInvoke(r =>
                    {
                        // The loading indicator is closed before the result is checked, so it goes
                        // away on both failure and success.
                        loading.Close();
                        if (!r.IsSucc)
                        {
                            PromptHelper.Show(r.Msg);
                            return;
                        }
                        // The bill is removed from the list in place and Total goes down by one,
                        // so both stay in step without another server request.
                        Bills.Remove(bill);
                        Total--;
                    }, result, DispatcherPriority.Normal);
                });
            };
            confirm.Show();
        }

        private bool isAntiSettlement;
        /// <summary>
        /// 是否显示反结账单
        /// </summary>
        public bool IsAntiSettlement
        {
            get { return isAntiSettlement; }
            set { Set(ref isAntiSettlement, value, () => IsAntiSettlement); }
        }

        private ObservableCollection<without_list> bills;
        public ObservableCollection<without_list> Bills
        {
            get { return bills; }
            set { Set(ref bills, value, () => Bills); }
        }

        private int total;
        public int Total
        {
            get { return total; }
            set { Set(ref total, value, () => Total); }
        }
    }
}
