using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Selvania.Interfaces
{
    /// <summary>
    /// Looks up the shop's products.
    /// </summary>
    public interface IProductManager
    {
        /// <summary>
        /// Searches the products of the given categories (-1 for all), optionally filtered.
        /// </summary>
        List<Product> SearchFromGlobal(long categoryIdOfFirst, long categoryIdOfSecond, string search, Func<IEnumerable<Product>, IEnumerable<Product>> filter = null);
    }

    /// <summary>
    /// A dialog that adds a product category.
    /// </summary>
    public interface INewCategory
    {
        /// <summary>
        /// Called with the new category.
        /// </summary>
        Action<ProductCategory> Confirmed { get; set; }

        /// <summary>
        /// Level of the new category (1 or 2).
        /// </summary>
        int Depth { get; set; }

        /// <summary>
        /// Parent category of a second-level category.
        /// </summary>
        long ParentId { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// A dialog that adds a product.
    /// </summary>
    public interface INewProduct
    {
        /// <summary>
        /// Whether the product may be used without saving it.
        /// </summary>
        bool CanNoSave { get; set; }

        /// <summary>
        /// Fills the product from a bar code.
        /// </summary>
        void GetProductInfoByBarCode(string barCode);

        /// <summary>
        /// Called with the new product.
        /// </summary>
        Action<Product> Completed { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// A dialog that weighs a product.
    /// </summary>
    public interface IProductWeighting
    {
        /// <summary>
        /// The cart product to weigh.
        /// </summary>
        SettleOfProduct Product { get; set; }

        /// <summary>
        /// Checks a weight.
        /// </summary>
        Func<double, ResultInfo<double?>> Verify { get; set; }

        /// <summary>
        /// Called with the weighed product.
        /// </summary>
        Action<SettleOfProduct> Confirmed { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// A dialog with the details of a product (quantity, tastes, ...).
    /// </summary>
    public interface IProductDetail
    {
        /// <summary>
        /// The cart product.
        /// </summary>
        SettleOfProduct Product { get; set; }

        /// <summary>
        /// Whether the product is already in the cart.
        /// </summary>
        bool IsInCart { get; set; }

        /// <summary>
        /// Called with the edited product.
        /// </summary>
        Action<SettleOfProduct> Confirmed { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// A dialog with the details of a package product.
    /// </summary>
    public interface IProductPackageDetail
    {
        /// <summary>
        /// The cart product.
        /// </summary>
        SettleOfProduct Product { get; set; }

        /// <summary>
        /// Whether the product is already in the cart.
        /// </summary>
        bool IsInCart { get; set; }

        /// <summary>
        /// Called with the edited product.
        /// </summary>
        Action<SettleOfProduct> Confirmed { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// A dialog that selects the products of a package.
    /// </summary>
    public interface IProductPackageSelector
    {
        /// <summary>
        /// The cart product.
        /// </summary>
        SettleOfProduct Product { get; set; }

        /// <summary>
        /// Whether the product is already in the cart.
        /// </summary>
        bool IsInCart { get; set; }

        /// <summary>
        /// Called with the edited product.
        /// </summary>
        Action<SettleOfProduct> Confirmed { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// A dialog that selects products.
    /// </summary>
    public interface IProductSelector
    {
    }

    /// <summary>
    /// The product management page.
    /// </summary>
    public interface IProductModule
    {
    }

    /// <summary>
    /// The view model of the product management page.
    /// </summary>
    public interface IProductPageViewModel
    {
    }

    /// <summary>
    /// A view that can be searched.
    /// </summary>
    public interface ISearch
    {
        /// <summary>
        /// Searches the view.
        /// </summary>
        void Search(string search);
    }

    /// <summary>
    /// The product list of the product management page.
    /// </summary>
    public interface IProductListModule : ISearch
    {
        /// <summary>
        /// Called with the newly selected product.
        /// </summary>
        Action<Product> SelectedChanged { get; set; }

        /// <summary>
        /// The selected product.
        /// </summary>
        Product SelectedProduct { get; }

        /// <summary>
        /// The products listed.
        /// </summary>
        ObservableCollection<Product> Products { get; }
    }

    /// <summary>
    /// The product editor of the product management page.
    /// </summary>
    public interface IProductEditorModule
    {
        /// <summary>
        /// Called with the saved product.
        /// </summary>
        Action<Product> Saved { get; set; }

        /// <summary>
        /// Loads a product to edit.
        /// </summary>
        void LoadProduct(Product product);
    }

    /// <summary>
    /// The view model of the product editor.
    /// </summary>
    public interface IProductEditorViewModel
    {
    }

    /// <summary>
    /// A product item.
    /// </summary>
    public interface IProductItem
    {
    }

    /// <summary>
    /// The view model of a product item.
    /// </summary>
    public interface IProductItemViewModel
    {
    }
}
