/*
 * Tracks which home menu is selected in the view behind IAppIndex. DisplayCommand sends the two
 * order and checkout keys to the counter's LoadOrder and every other key to SelectMenu. SelectMenu
 * stores the key and asks the attached view for its tab index. The explicit Attach lets callers
 * attach a view through IAppIndexViewModel.
 */
using Selvania.Common;
using Selvania.Common.Command;
using Selvania.Interfaces;
using System.Windows.Input;

namespace MelveLor.ViewModel.Home
{
    /// <summary>
    /// 首页菜单（快餐、零售首页共用）
    /// </summary>
    public sealed class AppIndexController : ViewModelBase<IAppIndex>, IAppIndexViewModel
    {
        private string selectedName;

        private int selectedIndex;

        public ICommand DisplayCommand { get; private set; }

        void IAppIndexViewModel.Attach(IAppIndex view) => this.Attach(view);

        protected override void InitCommand()
        {
            base.InitCommand();
            this.DisplayCommand = new DelegateCommand(obj => this.DisplayExecute(obj));
        }

        /// <summary>
        /// 点餐、收银：收银台载入新订单，由收银台选中菜单；其余直接选中菜单
        /// </summary>
        private void DisplayExecute(object obj)
        {
            // A parameter that is not a string becomes null and goes to SelectMenu.
            var key = obj as string;
            if (key == "点餐" || key == "收银") Global.Ioc<ICounter>().LoadOrder();
            else this.SelectMenu(key);
        }

        public void SelectMenu(string key)
        {
            // SelectedName is set first, so it holds the key even when FindIndex finds no tab.
            this.SelectedName = key;
            // A key that is not a tab gives index -1.
            this.SelectedIndex = this.AssociatedObject.FindIndex(key);
        }

        /// <summary>
        /// 当前菜单
        /// </summary>
        public string SelectedName
        {
            get { return this.selectedName; }
            set { this.Set(ref this.selectedName, value, () => this.SelectedName); }
        }

        /// <summary>
        /// 当前页序号
        /// </summary>
        public int SelectedIndex
        {
            get { return this.selectedIndex; }
            set { this.Set(ref this.selectedIndex, value, () => this.SelectedIndex); }
        }
    }
}
