using Selvania.Model;

namespace Selvania.Interfaces
{
    /// <summary>
    /// Builds and prints one print job. Set the data and the template type, then call Print.
    /// </summary>
    public interface IPrintBuilder
    {
        /// <summary>
        /// Data of a receipt template.
        /// </summary>
        PrinterTemplateData PrinterTemplateData { get; set; }

        /// <summary>
        /// The template to print with.
        /// </summary>
        PrinterTemplateType PrinterTemplateType { get; set; }

        /// <summary>
        /// Data of a label template.
        /// </summary>
        LabelTemplateData LabelTemplateData { get; set; }

        /// <summary>
        /// Data of a member template.
        /// </summary>
        MemberTemplateData MemberTemplateData { get; set; }

        /// <summary>
        /// Data of a change-table template.
        /// </summary>
        ChangeTableTemplateData ChangeTableTemplateData { get; set; }

        /// <summary>
        /// A receipt template page to print as is (template preview).
        /// </summary>
        PageInfo PageInfo { get; set; }

        /// <summary>
        /// A label template page to print as is (template preview).
        /// </summary>
        PageInfoOfLabel PageInfoOfLabel { get; set; }

        /// <summary>
        /// Number of copies.
        /// </summary>
        int Copies { get; set; }

        /// <summary>
        /// Whether to print to the printer IP given in the data.
        /// </summary>
        bool ByIp { get; set; }

        /// <summary>
        /// Whether a print record is kept.
        /// </summary>
        bool CanRecord { get; set; }

        /// <summary>
        /// Prints.
        /// </summary>
        void Print();

        /// <summary>
        /// Prints a print record again.
        /// </summary>
        void Print(PrintRecord record);

        /// <summary>
        /// Prints a test text to a network printer; true on success.
        /// </summary>
        bool Test(string printerIp, int port, string text);
    }

    /// <summary>
    /// A flyout that shows an order.
    /// </summary>
    public interface IOrderFlyout
    {
        /// <summary>
        /// The order data shown.
        /// </summary>
        PrinterTemplateData PrinterTemplateData { get; set; }

        /// <summary>
        /// Shows the flyout.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// A flyout that shows a bill.
    /// </summary>
    public interface IBillFlyout
    {
    }
}
