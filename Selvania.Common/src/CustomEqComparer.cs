/*
 * Picks an equality comparer for T when constructed, by matching T against a fixed set of model
 * types. Equals forwards to it, falling back to EqualityComparer<T>.Default for any other type.
 */
using Selvania.Model;

namespace Selvania.Common
{
    /// <summary>
    /// The type lookup runs once per instance, so reusing one instance across many comparisons
    /// avoids repeating the chain of checks.
    /// </summary>
    public sealed class CustomEqComparer<T>
    {
        /// <summary>
        /// Held as dynamic so the Equals call on it is bound at run time to whichever comparer was
        /// chosen.
        /// </summary>
        private dynamic eq;

        public CustomEqComparer()
        {
            var type = typeof(T);
            // Types are compared exactly, so a subclass of a listed type matches none of them and
            // gets the default comparer.
            if (type == typeof(CateringTable)) eq = new CateringTableComparer();
            else if (type == typeof(EveryDaySerialNumber)) eq = new EveryDaySerialNumberComparer();
            else if (type == typeof(Region)) eq = new RegionComparer();
            else if (type == typeof(SerialNumber)) eq = new SerialNumberComparer();
            else if (type == typeof(Shop)) eq = new ShopComparer();
            else if (type == typeof(User)) eq = new UserComparer();
            else if (type == typeof(Member)) eq = new MemberComparer();
            else if (type == typeof(PrinterAssociation)) eq = new PrinterAssociationComparer();
            else if (type == typeof(PrinterConfig)) eq = new PrinterConfigComparer();
            else if (type == typeof(Product)) eq = new ProductComparer();
            else if (type == typeof(ProductCategory)) eq = new ProductCategoryComparer();
            else if (type == typeof(SettleOfOrder)) eq = new SettleOfOrderComparer();
            else if (type == typeof(Taste)) eq = new TasteComparer();
            else if (type == typeof(Employee)) eq = new EmployeeComparer();
            else if (type == typeof(Salesclerk)) eq = new SalesclerkComparer();
            else if (type == typeof(UserConfig)) eq = new UserConfigComparer();
            else if (type == typeof(UserModuleConfig)) eq = new UserModuleConfigComparer();
            else if (type == typeof(UserModuleConfigOnline)) eq = new UserModuleConfigOnlineComparer();
            else if (type == typeof(HotKey)) eq = new HotKeyComparer();
        }

        public bool Equals(T x, T y)
        {
            // A null eq means T matched none of the listed types.
            if (eq == null) return System.Collections.Generic.EqualityComparer<T>.Default.Equals(x,y);
            return eq.Equals(x, y);
        }
    }
}
