using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Selvania.Interfaces
{
    /// <summary>
    /// The main window. Dialogs and overlays are shown by adding them to it.
    /// </summary>
    public interface IAppMain
    {
        /// <summary>
        /// Shows an element as an overlay layer.
        /// </summary>
        void AddLay(UIElement element);

        /// <summary>
        /// Removes an overlay layer.
        /// </summary>
        void RemoveLay(UIElement element);

        /// <summary>
        /// The flyout of the main window.
        /// </summary>
        IFlyout Flyout { get; }

        /// <summary>
        /// Shows a page as the main content.
        /// </summary>
        void SetContent(object content);

        /// <summary>
        /// Slides the on-screen keyboard out.
        /// </summary>
        void HideKeyboard();

        /// <summary>
        /// Slides the on-screen keyboard in, above or below depending on where the click was.
        /// </summary>
        void ShowKeyboard(MouseEventArgs e);

        /// <summary>
        /// Hides the keyboard and stops showing it when a text box is clicked.
        /// </summary>
        void CloseKeyboard();

        /// <summary>
        /// Shows the keyboard whenever a text box is clicked.
        /// </summary>
        void OpenKeyboard();
    }

    /// <summary>
    /// A flyout panel that slides an element in.
    /// </summary>
    public interface IFlyout
    {
        /// <summary>
        /// Shows the element in the flyout.
        /// </summary>
        void Show(UIElement element);
    }

    /// <summary>
    /// The on-screen keyboard.
    /// </summary>
    public interface IAppKeyboard
    {
        /// <summary>
        /// Opens the keyboard.
        /// </summary>
        void Open();
    }

    /// <summary>
    /// Watches the network connection.
    /// </summary>
    public interface INetwork
    {
        /// <summary>
        /// Called with the new status when it changes.
        /// </summary>
        Action<int> StatusChanged { get; set; }

        /// <summary>
        /// Checks the connection.
        /// </summary>
        void Ping();

        /// <summary>
        /// Whether the network is reachable.
        /// </summary>
        bool HasNet { get; set; }

        /// <summary>
        /// Round trip time of the last ping.
        /// </summary>
        long RoundtripTime { get; set; }

        /// <summary>
        /// Connection status (-1, 0 or 1).
        /// </summary>
        int Status { get; }
    }

    /// <summary>
    /// The small application menu behind the logo.
    /// </summary>
    public interface IMenuItemMini
    {
        /// <summary>
        /// Exits the application.
        /// </summary>
        void AppExit();

        /// <summary>
        /// Opens the shop back office.
        /// </summary>
        void OpenBackstage();

        /// <summary>
        /// Synchronizes the shop data.
        /// </summary>
        void Sync();
    }

    /// <summary>
    /// The customer-facing second screen.
    /// </summary>
    public interface ISecondaryScreen
    {
        /// <summary>
        /// Shows the second screen.
        /// </summary>
        void Show();

        /// <summary>
        /// Shows an order.
        /// </summary>
        void LoadOrder(SettleOfOrder order);

        /// <summary>
        /// Clears the shown order.
        /// </summary>
        void Reset();

        /// <summary>
        /// Shows an element as an overlay layer.
        /// </summary>
        void AddLay(UIElement element);

        /// <summary>
        /// Removes an overlay layer.
        /// </summary>
        void RemoveLay(UIElement element);

        /// <summary>
        /// Shows the unit price of the product being weighed.
        /// </summary>
        void ChangePrice(double price);
    }

    /// <summary>
    /// The home page of an industry, with its navigation menu.
    /// </summary>
    public interface IAppIndex
    {
        /// <summary>
        /// Selects a menu entry by its key.
        /// </summary>
        void SelectMenu(string key);

        /// <summary>
        /// Shows or hides the navigation bar.
        /// </summary>
        void ToggleNavBar();

        /// <summary>
        /// Displays the page of a key.
        /// </summary>
        void Display(string key);

        /// <summary>
        /// Finds the menu index of a key.
        /// </summary>
        Func<string, int> FindIndex { get; }
    }

    /// <summary>
    /// The view model of the home page.
    /// </summary>
    public interface IAppIndexViewModel
    {
        /// <summary>
        /// Attaches the home page view.
        /// </summary>
        void Attach(IAppIndex view);

        /// <summary>
        /// Selects a menu entry by its key.
        /// </summary>
        void SelectMenu(string key);

        /// <summary>
        /// Displays the page of a key (the parameter).
        /// </summary>
        ICommand DisplayCommand { get; }
    }

    /// <summary>
    /// The connection to the shop push server.
    /// </summary>
    public interface IAppSocket
    {
        /// <summary>
        /// Connects and starts listening.
        /// </summary>
        void InitSocket();

        /// <summary>
        /// Sends a message.
        /// </summary>
        void SendSocket(string msg);
    }

    /// <summary>
    /// Reads the orders waiting to be received.
    /// </summary>
    public interface IOrderReader
    {
        /// <summary>
        /// Starts reading.
        /// </summary>
        void Start();

        /// <summary>
        /// Number of orders waiting to be received.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Called with the reader and the order when an order is received; with a null order when
        /// only the count changed.
        /// </summary>
        Action<IOrderReader, SettleOfOrder> ReceivedCallback { get; set; }
    }

    /// <summary>
    /// Reads the weight from the scale.
    /// </summary>
    public interface IScalesReader
    {
        /// <summary>
        /// Starts reading.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops reading.
        /// </summary>
        void Stop();

        /// <summary>
        /// The last weight read.
        /// </summary>
        double Weight { get; }

        /// <summary>
        /// Reading status, see <see cref="Enum.ReadingStatus"/>.
        /// </summary>
        int Status { get; }
    }

    /// <summary>
    /// Prints to network printers.
    /// </summary>
    public interface INetPrinter
    {
        /// <summary>
        /// OfflineIds of the print records being printed.
        /// </summary>
        List<long> RecordsInPrint { get; }
    }
}
