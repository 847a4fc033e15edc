/*
 * Backs a table-picking view with the same region, search and table-list filter state as
 * TableManagerController, but without status or counts. Filtering and closing are left to the
 * owner through FilterCallback and CloseCallback. CloseCommand only invokes the latter, and each
 * command does nothing while its callback is null.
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
    internal sealed class TablePickerController : ViewModelBase<object>
    {
        #region Commands

        public ICommand CloseCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }

        protected override void InitCommand()
        {
            base.InitCommand();
            CloseCommand = new DelegateCommand(obj => CloseExecute());
            SearchCommand = new DelegateCommand(obj => SearchExecute());
        }

        private void CloseExecute()
        {
            CloseCallback?.Invoke();
        }

        private void SearchExecute()
        {
            // Filters with the current text first, then clears it; the Search setter does not
            // filter again.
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

        private long regionId = -1;
        public long RegionId
        {
            get { return regionId; }
            // Only a changed region triggers the callback.
            set { if (this.Set(ref regionId, value, q => q.RegionId, true))
                {
                    FilterCallback?.Invoke();
                }
            }
        }

        private List<CateringTable> allTables = new List<CateringTable>();
        public List<CateringTable> AllTables
        {
            get { return allTables; }
            set {
                // Reference comparison, so a list changed in place must be replaced by a new
                // instance for the callback to run.
                if(allTables != value)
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

        #endregion
        #region 其它属性

        public Action CloseCallback { get; set; }

        public Action FilterCallback { get; set; }

        #endregion
    }
}
