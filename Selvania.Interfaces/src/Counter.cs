using Selvania.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Selvania.Interfaces
{
    /// <summary>
    /// The counter page: the cart of the current order.
    /// </summary>
    public interface ICounter
    {
        /// <summary>
        /// The current order.
        /// </summary>
        SettleOfOrder Order { get; }

        /// <summary>
        /// The current table (dine-in); null where the shop has no tables.
        /// </summary>
        CateringTable Table { get; }

        /// <summary>
        /// Loads an order into the cart; null starts a new one.
        /// </summary>
        void LoadOrder(SettleOfOrder order = null);

        /// <summary>
        /// Clears the cart.
        /// </summary>
        void Reset();

        /// <summary>
        /// Called by the settlement after the order is settled.
        /// </summary>
        void Settled();
    }

    /// <summary>
    /// The settlement page.
    /// </summary>
    public interface ISettle
    {
        /// <summary>
        /// Shows the page and begins settlement.
        /// </summary>
        void Show();

        /// <summary>
        /// Ends settlement and closes the page.
        /// </summary>
        void Close();

        /// <summary>
        /// Loads the order to settle.
        /// </summary>
        void LoadOrder(SettleOfOrder order);

        /// <summary>
        /// Clears the page.
        /// </summary>
        void Reset();

        /// <summary>
        /// The member bound to the settlement, or null.
        /// </summary>
        Member Member { get; }
    }

    /// <summary>
    /// The view model of the settlement page.
    /// </summary>
    public interface ISettleViewModel
    {
        /// <summary>
        /// Attaches the settlement view.
        /// </summary>
        void Attach(ISettle view);

        /// <summary>
        /// Loads the order to settle.
        /// </summary>
        void LoadOrder(SettleOfOrder order);

        /// <summary>
        /// Clears the settlement.
        /// </summary>
        void Reset();

        /// <summary>
        /// Called when the settlement page opens.
        /// </summary>
        void BeginSettle();

        /// <summary>
        /// Called when the settlement page closes.
        /// </summary>
        void EndSettle();

        /// <summary>
        /// The payment methods shown; refilled in place by the view.
        /// </summary>
        ObservableCollection<PaymentInfo> PaymentMethods { get; }

        /// <summary>
        /// Selects a payment method by name (the parameter). Used by the settlement page.
        /// </summary>
        ICommand PayCommand { get; }

        /// <summary>
        /// Selects a payment method by name (the parameter). Used by the easy retail counter.
        /// </summary>
        ICommand PaymentCommand { get; }

        /// <summary>
        /// Searches a member.
        /// </summary>
        ICommand SearchCommand { get; }

        /// <summary>
        /// Opens the cash box.
        /// </summary>
        ICommand CashBoxCommand { get; }

        /// <summary>
        /// Settles the order.
        /// </summary>
        ICommand SettleCommand { get; }

        /// <summary>
        /// Unbinds the member.
        /// </summary>
        ICommand NoMemberCommand { get; }

        /// <summary>
        /// Sets the amount paid with the first payment method.
        /// </summary>
        void ChangedPaymentMoneyA(double pay);

        /// <summary>
        /// The member bound to the settlement, or null.
        /// </summary>
        Member Member { get; }
    }

    /// <summary>
    /// Keeps the stock of products in step with the cart.
    /// </summary>
    public interface IInventoryManager
    {
        /// <summary>
        /// Takes the stock of a settled product.
        /// </summary>
        void SetInventoryOfSettle(SettleOfProduct product);

        /// <summary>
        /// Gives back the stock of a returned (or, with isCancel, canceled) product.
        /// </summary>
        void SetInventoryOfReturn(SettleOfProduct product, bool isCancel = false);

        /// <summary>
        /// Checks whether a quantity of a product can be bought; Data is the quantity left, if limited.
        /// </summary>
        ResultInfo<double?> CanBuy(long productId, double num = 0);

        /// <summary>
        /// Checks whether a quantity of a cart product can be bought; Data is the quantity left, if limited.
        /// </summary>
        ResultInfo<double?> CanBuy(SettleOfProduct product, double num = 0);
    }

    /// <summary>
    /// An item of the cart list.
    /// </summary>
    public interface IGoods
    {
        /// <summary>
        /// The cart product shown by the item.
        /// </summary>
        SettleOfProduct Product { get; }
    }

    /// <summary>
    /// A dialog that picks a held or waiting order.
    /// </summary>
    public interface IOrderPicker
    {
        /// <summary>
        /// Whether orders are picked for anti-settlement.
        /// </summary>
        bool IsAntiSettlement { get; set; }

        /// <summary>
        /// The kind of orders listed (-1 for the default list).
        /// </summary>
        int Type { get; set; }

        /// <summary>
        /// Called with a taken order.
        /// </summary>
        Action<SettleOfOrder> Taked { get; set; }

        /// <summary>
        /// Called with a received order.
        /// </summary>
        Action<SettleOfOrder> Received { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// The table list of a dine-in shop.
    /// </summary>
    public interface ITableManager
    {
        /// <summary>
        /// Reloads the tables.
        /// </summary>
        void Reload();
    }
}
