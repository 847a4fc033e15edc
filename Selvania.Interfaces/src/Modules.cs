namespace Selvania.Interfaces
{
    /// <summary>
    /// The member page. Shown as page content; no members are called.
    /// </summary>
    public interface IMemberModule
    {
    }

    /// <summary>
    /// The bill page. Shown as page content; no members are called.
    /// </summary>
    public interface IBillModule
    {
    }

    /// <summary>
    /// The order page. Shown as page content; no members are called.
    /// </summary>
    public interface IOrderModule
    {
    }

    /// <summary>
    /// The shift handover page. Shown as page content; no members are called.
    /// </summary>
    public interface IHandoverModule
    {
    }

    /// <summary>
    /// The print settings page. Shown as page content; no members are called.
    /// </summary>
    public interface IPrintModule
    {
    }

    /// <summary>
    /// The system settings page. Shown as page content; no members are called.
    /// </summary>
    public interface ISettingModule
    {
    }

    /// <summary>
    /// The "more" page. Shown as page content; no members are called.
    /// </summary>
    public interface IMoreModule
    {
    }

    /// <summary>
    /// The shop information page. Shown as page content; no members are called.
    /// </summary>
    public interface IShopInfoModule
    {
    }

    /// <summary>
    /// The software update page. Shown as page content; no members are called.
    /// </summary>
    public interface IUpdateModule
    {
    }

    /// <summary>
    /// The hot key settings page. Shown as page content; no members are called.
    /// </summary>
    public interface IHotKeyModule
    {
    }

    /// <summary>
    /// The error log page. Shown as page content; no members are called.
    /// </summary>
    public interface IErrorModule
    {
    }

    /// <summary>
    /// The label printing page. Shown as page content; no members are called.
    /// </summary>
    public interface IPrintLabelModule
    {
    }

    /// <summary>
    /// The page of received order notices. Shown as page content; no members are called.
    /// </summary>
    public interface IOrderNoticeRecardModule
    {
    }

    /// <summary>
    /// The print record page. Shown as page content; no members are called.
    /// </summary>
    public interface IPrintRecordModule
    {
    }

    /// <summary>
    /// The Obvevik page. Shown as page content; no members are called.
    /// </summary>
    public interface IObvevikModule
    {
    }

    /// <summary>
    /// The sales page. Shown as page content; no members are called.
    /// </summary>
    public interface ISaleModule
    {
    }

    /// <summary>
    /// The return page. Shown as page content; no members are called.
    /// </summary>
    public interface IReturnModule
    {
    }

    /// <summary>
    /// The renewal fee dialog.
    /// </summary>
    public interface IRenewalFeeModule
    {
        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// The view model of the "more" page.
    /// </summary>
    public interface IMorePageViewModel
    {
    }
}
