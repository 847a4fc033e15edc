/*
 * Picks one of three cashier query kinds, numbered 0 to 2 in order.
 */
namespace Selvania.Model
{
    public enum EnumQueryCashierType
    {
        QueryOrderList = 0,
        QueryOrderListTotal = 1,
        QueryOrderProduct = 2,
    }
}
