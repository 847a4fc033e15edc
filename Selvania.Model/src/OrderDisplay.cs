/*
 * Pairs a settled order with the receipt data used to reprint it.
 */
namespace Selvania.Model
{
    /// <summary>
    /// 会员消费记录的一行：订单及其补打用的打印数据
    /// </summary>
    public class OrderDisplay
    {
        public SettleOfOrder Order { get; set; }

        public PrinterTemplateData PrinterTemplateData { get; set; }
    }
}
