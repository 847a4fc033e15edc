/*
 * Maps each PrinterTemplateType to the display label used for that print template. Any value
 * without a case falls back to the enum's own text.
 */
using Selvania.Model;

namespace Selvania.Common.Extension
{
    public static class PrinterTemplateTypeEx
    {
        /// <summary>
        /// No branch throws, so every input, defined or not, yields a string.
        /// </summary>
        public static string GetName(this PrinterTemplateType type)
        {
            string result;
            // Each case assigns one fixed label and breaks, so the method has a single return at
            // the end.
            switch (type)
            {
                case PrinterTemplateType.Bill:
                    result = "结账单";
                    break;
                case PrinterTemplateType.OutsourcingBill:
                    result = "外卖单";
                    break;
                case PrinterTemplateType.TagA:
                    result = "标签A";
                    break;
                case PrinterTemplateType.TagInStore:
                    result = "店内标签";
                    break;
                case PrinterTemplateType.SerialTotal:
                    result = "小票总单";
                    break;
                case PrinterTemplateType.AddFood:
                    result = "加菜单";
                    break;
                case PrinterTemplateType.ReplaceDesk:
                    result = "换台单";
                    break;
                case PrinterTemplateType.TagOutsourcing:
                    result = "外卖标签";
                    break;
                case PrinterTemplateType.Ditribution:
                    result = "配送单";
                    break;
                case PrinterTemplateType.Customer:
                    result = "宾客单";
                    break;
                case PrinterTemplateType.Advance:
                    result = "预结单";
                    break;
                case PrinterTemplateType.Recharge:
                    result = "充值小票";
                    break;
                case PrinterTemplateType.TagB:
                    result = "标签B";
                    break;
                case PrinterTemplateType.Daily:
                    result = "日报表";
                    break;
                case PrinterTemplateType.KitchenSum:
                    result = "厨打总单";
                    break;
                case PrinterTemplateType.KitchenSingle:
                    result = "厨打分单";
                    break;
                case PrinterTemplateType.ReturnFood:
                    result = "退菜单";
                    break;
                case PrinterTemplateType.ReturnTotal:
                    result = "退菜总单";
                    break;
                case PrinterTemplateType.Hurry:
                    result = "催菜单";
                    break;
                case PrinterTemplateType.CallUpTotal:
                    result = "催菜总单";
                    break;
                case PrinterTemplateType.CallUp:
                    result = "叫起单";
                    break;
                case PrinterTemplateType.SelfCallUpTotal:
                    result = "叫起总单";
                    break;
                case PrinterTemplateType.SplitTotal:
                    result = "分单总单";
                    break;
                case PrinterTemplateType.TagC:
                    result = "标签C";
                    break;
                case PrinterTemplateType.TagD:
                    result = "标签D";
                    break;
                // For an unlisted member, ToString gives the member name. For a number not defined
                // in the enum, it gives the number's digits.
                default:
                    result = type.ToString();
                    break;
            }
            return result;
        }
    }
}
