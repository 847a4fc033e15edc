/*
 * Drives a product page: commands choose which control fills the Display area, whether that is the
 * product list, a product editor, or a no-permission placeholder. Each action checks the
 * salesclerk's commodity permissions first. Changing Display updates the search box visibility and
 * takes SelectedProduct from the list control, and SelectedProduct decides whether ModifyCommand
 * can run. The editor's Saved callback sends the page back to the list.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Selvania.Common.Command;
using Selvania.Common.Extension;
using Selvania.Frame.Mvvm;
using Selvania.Interfaces;
using System.ComponentModel;

using Selvania.Common;
using System.Windows;
using Selvania.WPF.Controls;

namespace Selvania.Catering.ViewModels.Commodity
{
    public sealed class ProductPageController : ViewModelBase<IProductModule>, IProductPageViewModel
    {
        #region Commands

        public ICommand DisplayCommand { get; private set; }

        public ICommand SearchCommand { get; private set; }

        public ICommand NewCommand { get; private set; }

        public ICommand ModifyCommand { get; private set; }

        #endregion

        #region Methods

        protected override void InitCommand()
        {
            base.InitCommand();

            DisplayCommand = new DelegateCommand(DisplayExecute);
            SearchCommand = new DelegateCommand(SearchExecute);
            NewCommand = new DelegateCommand(NewExecute);
            // Modify can only run while a product is selected, and SelectedProduct is cleared
            // whenever a control other than the product list is shown.
            ModifyCommand = new DelegateCommand(ModifyExecute, obj => SelectedProduct != null);
        }

        /// <summary>
        /// The parameter is a key such as "菜品列表". Only that key is checked against a permission
        /// here, and any other key goes straight to the lookup.
        /// </summary>
        private void DisplayExecute(object obj)
        {
            var key = obj as string;
            switch (key)
            {
                case "菜品列表":
                    if (!Setting.Salesclerk.Permission.SalesclerkOfCommodity.CanReadProductList)
                    {
                        Display = new WithoutPermission();
                        return;
                    }
                    break;
            }

            // GetDisplay builds the control when ctrls has nothing for the key. For an unknown key
            // the result is null, which leaves the area empty and hides the search box.
            // DisplayName is set only when this line is reached, so on a denied permission the old
            // title stays.
            Display = ctrls.GetOrAdd(key, GetDisplay);
            DisplayName = key;
        }

        private void SearchExecute(object obj)
        {
            var search = Display as ISearch;
            // The query text is cleared after it is passed on, so the search box starts empty
            // again.
            search.Search(Search);
            Search = null;
        }

        private void NewExecute(object obj)
        {
            var key = obj as string;
            // The title is set before the permission check, so it shows even above the
            // WithoutPermission placeholder.
            DisplayName = key;

            if (!Setting.Salesclerk.Permission.SalesclerkOfCommodity.CanAddProduct)
            {
                Display = new WithoutPermission();
                return;
            }

            var productEditor = Global.Ioc<IProductEditorModule>();
            // After a save the page returns to the list, and the new product is put at index 0 of
            // that list's Products so it appears at the top without a reload.
            productEditor.Saved = p =>
            {
                DisplayExecute("菜品列表");
                var pl = Display as IProductListModule;
                if (pl != null)
                    pl.Products.Insert(0, p);
            };
            //商品编辑初始化
            productEditor.LoadProduct(new Model.Product());

            Display = productEditor as FrameworkElement;
        }

        private void ModifyExecute(object obj)
        {
            var key = obj as string;
            DisplayName = key;

            if (!Setting.Salesclerk.Permission.SalesclerkOfCommodity.CanModifyProduct)
            {
                Display = new WithoutPermission();
                return;
            }

            var productEditor = Global.Ioc<IProductEditorModule>();
            // No insert is needed here because the edited product is already in the list. Saved
            // only switches the page back to it.
            productEditor.Saved = Saved;
            // This passes the product chosen in the list control, and ModifyCommand's guard keeps
            // it from being null.
            productEditor.LoadProduct(SelectedProduct);

            Display = productEditor as FrameworkElement;
        }

        private void Saved(Model.Product product)
        {
            DisplayExecute("菜品列表");
        }

        private FrameworkElement GetDisplay(string key)
        {
            switch (key)
            {
                case "菜品列表":
                    var productList = Global.Ioc<IProductListModule>();
                    // Keeps SelectedProduct in step with the list's selection for as long as the
                    // list is the current Display.
                    productList.SelectedChanged += p => SelectedProduct = p;
                    return productList as FrameworkElement;
                default:
                    return null;
            }
        }

        #endregion

        #region Properties

        public FrameworkElement Display
        {
            get { return display; }
            set
            {
                //如果换了新的控件，则检查是否支持查询
                if (this.Set(ref display, value, q => q.Display))
                {
                    VisibilityOfSearch = value is ISearch ? Visibility.Visible : Visibility.Collapsed;

                    var pl = value as IProductListModule;
                    // The list's current selection is taken over when the list is shown. Any other
                    // control clears it, which disables Modify.
                    SelectedProduct = pl == null ? null : pl.SelectedProduct;
                }
            }
        }
        private FrameworkElement display;

        public string DisplayName
        {
            get { return displayName; }
            set { this.Set(ref displayName, value, q => q.DisplayName); }
        }
        private string displayName;

        public string Search
        {
            get { return search; }
            set { this.Set(ref search, value, q => q.Search); }
        }
        private string search;

        public Visibility VisibilityOfSearch
        {
            get { return visibilityOfSearch; }
            set { this.Set(ref visibilityOfSearch, value, q => q.VisibilityOfSearch); }

        }
        private Visibility visibilityOfSearch;

        public Model.Product SelectedProduct
        {
            get { return selectedProduct; }
            set { this.Set(ref selectedProduct, value, q => q.SelectedProduct); }
        }
        private Model.Product selectedProduct;

        #endregion

        #region Fields

        /// <summary>
        /// Maps a display key to the control built for it by GetDisplay.
        /// </summary>
        Dictionary<string, FrameworkElement> ctrls = new Dictionary<string, FrameworkElement>();

        #endregion
    }
}
