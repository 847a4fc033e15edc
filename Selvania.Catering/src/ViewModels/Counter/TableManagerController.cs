/*
 * Holds the filter choices of a table list (region, status and search text), plus the table set
 * and the counts shown beside it. The class does no filtering itself. Changing RegionId, Status or
 * AllTables, or running SearchCommand, calls FilterCallback, which the owner sets to apply the
 * filter. The five counts are only stored and bound here; they are assigned from outside this
 * class.
 */
using System;
using System.Collections.Generic;
using Selvania.Common.Command;
using System.Windows.Input;
using Selvania.Frame.Mvvm;
using Selvania.Model;
using Selvania.Common;

namespace Selvania.Catering.ViewModels.Counter
{
    internal sealed class TableManagerController : ViewModelBase<object>
    {
        #region Commands

        public ICommand SearchCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            SearchCommand = new DelegateCommand(obj => SearchExecute());
        }

        private void SearchExecute()
        {
            // The callback runs before Search is cleared, so it sees the typed text. Clearing it
            // afterwards does not call the callback again, because the Search setter never invokes
            // it.
            FilterCallback?.Invoke();
            Search = null;
        }

        #endregion
        #region 绑定属性

        private List<Region> regions;
        public List<Region> Regions
        {
            get { return regions; }
            set { this.Set(ref regions, value, q => q.Regions, true); }
        }

        /// <summary>
        /// Starts at -1, like Status; the callback runs only when Set reports a changed value, so
        /// picking the same region again does nothing.
        /// </summary>
        private long regionId = -1;
        public long RegionId
        {
            get { return regionId; }
            set
            {
                if (this.Set(ref regionId, value, q => q.RegionId, true))
                {
                    FilterCallback?.Invoke();
                }
            }
        }

        private List<CateringTable> allTables = new List<CateringTable>();
        public List<CateringTable> AllTables
        {
            get { return allTables; }
            set
            {
                // Compared by reference: reassigning the same list after changing its contents
                // does not call the callback. Unlike the other setters, this one raises no
                // property change.
                if (allTables != value)
                {
                    allTables = value;
                    FilterCallback?.Invoke();
                }
            }
        }

        private string search;
        public string Search
        {
            get { return search; }
            set { this.Set(ref search, value, q => q.Search, true); }
        }

        private int status=-1;
        public int Status
        {
            get { return status; }
            set
            {
                if (this.Set(ref status, value, q => q.Status, true))
                {
                    FilterCallback?.Invoke();
                }
            }
        }


        #endregion
        #region 其它属性

        /// <summary>
        /// May be null; every caller uses ?.Invoke, so the filter setters then just store their
        /// values.
        /// </summary>
        public Action FilterCallback { get; set; }

        #endregion
        #region 在线统计

        private int countOfAll;
        public int CountOfAll
        {
            get { return countOfAll; }
            set { this.Set(ref countOfAll, value, q => q.CountOfAll, true); }
        }

        private int countOfFree;
        public int CountOfFree
        {
            get { return countOfFree; }
            set { this.Set(ref countOfFree, value, q => q.CountOfFree, true); }
        }

        private int countOfUsing;
        public int CountOfUsing
        {
            get { return countOfUsing; }
            set { this.Set(ref countOfUsing, value, q => q.CountOfUsing, true); }
        }

        private int countOfReceive;
        public int CountOfReceive
        {
            get { return countOfReceive; }
            set { this.Set(ref countOfReceive, value, q => q.CountOfReceive, true); }
        }

        private int countOfClearTable;
        public int CountOfClearTable
        {
            get { return countOfClearTable; }
            set { this.Set(ref countOfClearTable, value, q => q.CountOfClearTable, true); }
        }

        #endregion
    }
}
