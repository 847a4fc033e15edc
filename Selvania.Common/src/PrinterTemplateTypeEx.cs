/*
 * Maps each printer template type to a fixed display string for showing template names to users,
 * using one switch with no lookup table or stored state.
 */
using Selvania.Model;

namespace Selvania.Common
{
    /// <summary>
    /// 打印机模板类型扩展类
    /// </summary>
    public static class PrinterTemplateTypeEx
    {
        /// <summary>
        /// 获取类型名称
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetName(this PrinterTemplateType type)
        {
            // The switch names twenty-two members, one string each. Any other value, including an
            // integer cast to the enum with no matching member, returns null, so callers that
            // display the result must allow for a missing name.
            switch (type)
            {
                case PrinterTemplateType.PaymentReceipt:
                    return "结账单";
                case PrinterTemplateType.TakeawayReceipt:
                    return "外卖单";
                // ProductLabel1 and ProductLabel are separate templates and get separate strings,
                // so they can be told apart when listed together.
                case PrinterTemplateType.ProductLabel1:
                    return "商品标签一";
                case PrinterTemplateType.Catering:
                    return "餐饮标签";
                case PrinterTemplateType.TotalReceipt:
                    return "小票总单";
                case PrinterTemplateType.ExectuBill:
                    return "加菜单";
                case PrinterTemplateType.ChangeFoodAndDrink:
                    return "换台单";
                case PrinterTemplateType.MilkTeaLabel:
                    return "奶茶标签";
                case PrinterTemplateType.Distribution:
                    return "配送单";
                case PrinterTemplateType.OrderRoom:
                    return "宾客单";
                case PrinterTemplateType.RepartReceipt:
                    return "预结单";
                case PrinterTemplateType.Recharge:
                    return "充值小票";
                case PrinterTemplateType.ProductLabel:
                    return "商品标签二";
                case PrinterTemplateType.SalesReport:
                    return "日报表";
                case PrinterTemplateType.KitchenSheet:
                    return "厨打分单";
                case PrinterTemplateType.KitchenBill:
                    return "厨打总单";
                case PrinterTemplateType.NewReturnFood:
                    return "退菜单";
                case PrinterTemplateType.NewOrderReturnFood:
                    return "退菜总单";
                case PrinterTemplateType.UrgeReceipt:
                    return "催菜单";
                case PrinterTemplateType.OrderUrgeReceipt:
                    return "催菜总单";
                case PrinterTemplateType.CalledList:
                    return "叫起单";
                case PrinterTemplateType.OrderCalledList:
                    return "叫起总单";
                // Null rather than an empty string marks an unlisted type, so a plain null check
                // tells a known name from an unknown one.
                default:
                    return null;
            }
        }
    }
}
