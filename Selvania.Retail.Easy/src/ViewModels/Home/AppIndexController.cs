/*
 * Tracks which home menu entry is selected. DisplayCommand takes a menu key. The "收银" key goes
 * straight to the counter's LoadOrder and leaves the selection unchanged. Any other key is stored
 * as SelectedName, and the attached view's FindIndex turns it into SelectedIndex. Both properties
 * raise change notifications through Set, so bound controls follow them.
 */
#region

using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Frame.Mvvm;
using Selvania.Model;
using Selvania.Interfaces;
using System.Windows.Input;

#endregion

namespace Selvania.Retail.Easy.ViewModels.Home
{
    public sealed class AppIndexController : ViewModelBase<IAppIndex>, IAppIndexViewModel
    {
        private string selectedName;

        private int selectedIndex;

        public ICommand DisplayCommand { get; private set; }

        void IAppIndexViewModel.Attach(IAppIndex view) => Attach(view);

        protected override void InitCommand()
        {
            base.InitCommand();
            DisplayCommand = new DelegateCommand(obj => DisplayExecute(obj));
        }
        private void DisplayExecute(object obj)
        {
            var key = obj as string;
            if (key == "收银") Global.Ioc<ICounter>().LoadOrder();
            else SelectMenu(key);
        }
        public void SelectMenu(string key)
        {
            SelectedName = key;
            // FindIndex on the AppIndex view returns -1 for a key missing from its menu. In that
            // case SelectedName still takes the key and SelectedIndex becomes -1.
            SelectedIndex = AssociatedObject.FindIndex(key);
        }

        public string SelectedName
        {
            get { return selectedName; }
            set { this.Set(ref selectedName, value, q => q.SelectedName); }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { this.Set(ref selectedIndex, value, q => q.SelectedIndex); }
        }
    }
}
