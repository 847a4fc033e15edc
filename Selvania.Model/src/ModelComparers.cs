/*
 * Compares synced model records by their content. A shared generic base collects each model type's
 * simple public properties once, by reflection, and Equals checks them one value at a time. Byte
 * arrays are compared element by element. The sealed subclasses only close the generic over one
 * model type each. GetHashCode does not look at content: it keys on OnlineId when the object is an
 * IDatabaseModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Selvania.Model
{
    /// <summary>
    /// 同步用的内容比较：两者都为空或同一对象时相等；否则比较所有简单类型的公共属性
    /// （字符串、数值、布尔、时间、枚举、byte[]），OfflineId 是本地主键，不参与比较。
    /// 列表等复杂属性不比较，它们由对应的 *Json 列代表。
    /// </summary>
    public abstract class ModelComparer<T> : IEqualityComparer<T> where T : class
    {
        /// <summary>
        /// The field is static per closed type, so ModelComparer&lt;Shop&gt; and
        /// ModelComparer&lt;User&gt; each build their own list once, on first use. CanRead drops
        /// write-only properties, and the index check drops indexers. The list also leaves out the
        /// property named exactly OfflineId and any list or other complex type.
        /// </summary>
        private static readonly PropertyInfo[] properties = typeof(T)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(q => q.CanRead && q.GetIndexParameters().Length == 0 && q.Name != "OfflineId" && IsSimple(q.PropertyType))
            .ToArray();

        private static bool IsSimple(Type type)
        {
            // Unwrapping Nullable makes int? or DateTime? count as simple, just like int or
            // DateTime.
            type = Nullable.GetUnderlyingType(type) ?? type;
            // decimal and DateTime are not primitive types in .NET, so they are listed by hand
            // next to string and byte[].
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(byte[]);
        }

        public bool Equals(T x, T y)
        {
            // Two references to the same object, or two nulls, are equal without reading any
            // property.
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            foreach (var property in properties)
            {
                var a = property.GetValue(x, null);
                var b = property.GetValue(y, null);
                // object.Equals would compare byte[] by reference, so arrays are matched by
                // content here: a new {1,2} equals another new {1,2}.
                var bytesA = a as byte[];
                var bytesB = b as byte[];
                if (bytesA != null || bytesB != null)
                {
                    // A null array against a non-null one is unequal, and so are arrays of
                    // different length.
                    if (bytesA == null || bytesB == null || !bytesA.SequenceEqual(bytesB)) return false;
                }
                else if (!object.Equals(a, b)) return false;
            }
            // This is reached only when every listed property matches. For a type with no simple
            // properties, any two non-null objects are equal.
            return true;
        }

        /// <summary>
        /// The hash comes from one identifier, not from the compared contents.
        /// </summary>
        public int GetHashCode(T obj)
        {
            var model = obj as IDatabaseModel;
            // Null and any object that is not an IDatabaseModel all hash to 0, so in a hashed set
            // such objects share one bucket and fall back to Equals.
            return model == null ? 0 : model.OnlineId.GetHashCode();
        }
    }

    /// <summary>
    /// CateringTable 的内容比较
    /// </summary>
    public sealed class CateringTableComparer : ModelComparer<CateringTable>
    {
    }

    /// <summary>
    /// EveryDaySerialNumber 的内容比较
    /// </summary>
    public sealed class EveryDaySerialNumberComparer : ModelComparer<EveryDaySerialNumber>
    {
    }

    /// <summary>
    /// Region 的内容比较
    /// </summary>
    public sealed class RegionComparer : ModelComparer<Region>
    {
    }

    /// <summary>
    /// SerialNumber 的内容比较
    /// </summary>
    public sealed class SerialNumberComparer : ModelComparer<SerialNumber>
    {
    }

    /// <summary>
    /// Shop 的内容比较
    /// </summary>
    public sealed class ShopComparer : ModelComparer<Shop>
    {
    }

    /// <summary>
    /// User 的内容比较
    /// </summary>
    public sealed class UserComparer : ModelComparer<User>
    {
    }

    /// <summary>
    /// Member 的内容比较
    /// </summary>
    public sealed class MemberComparer : ModelComparer<Member>
    {
    }

    /// <summary>
    /// PrinterAssociation 的内容比较
    /// </summary>
    public sealed class PrinterAssociationComparer : ModelComparer<PrinterAssociation>
    {
    }

    /// <summary>
    /// PrinterConfig 的内容比较
    /// </summary>
    public sealed class PrinterConfigComparer : ModelComparer<PrinterConfig>
    {
    }

    /// <summary>
    /// Product 的内容比较
    /// </summary>
    public sealed class ProductComparer : ModelComparer<Product>
    {
    }

    /// <summary>
    /// ProductCategory 的内容比较
    /// </summary>
    public sealed class ProductCategoryComparer : ModelComparer<ProductCategory>
    {
    }

    /// <summary>
    /// SettleOfOrder 的内容比较
    /// </summary>
    public sealed class SettleOfOrderComparer : ModelComparer<SettleOfOrder>
    {
    }

    /// <summary>
    /// Taste 的内容比较
    /// </summary>
    public sealed class TasteComparer : ModelComparer<Taste>
    {
    }

    /// <summary>
    /// Employee 的内容比较
    /// </summary>
    public sealed class EmployeeComparer : ModelComparer<Employee>
    {
    }

    /// <summary>
    /// Salesclerk 的内容比较
    /// </summary>
    public sealed class SalesclerkComparer : ModelComparer<Salesclerk>
    {
    }

    /// <summary>
    /// UserConfig 的内容比较
    /// </summary>
    public sealed class UserConfigComparer : ModelComparer<UserConfig>
    {
    }

    /// <summary>
    /// UserModuleConfig 的内容比较
    /// </summary>
    public sealed class UserModuleConfigComparer : ModelComparer<UserModuleConfig>
    {
    }

    /// <summary>
    /// UserModuleConfigOnline 的内容比较
    /// </summary>
    public sealed class UserModuleConfigOnlineComparer : ModelComparer<UserModuleConfigOnline>
    {
    }

    /// <summary>
    /// HotKey 的内容比较
    /// </summary>
    public sealed class HotKeyComparer : ModelComparer<HotKey>
    {
    }
}
