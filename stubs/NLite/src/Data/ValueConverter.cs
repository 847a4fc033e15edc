// Stand-in for the NLite ORM (replaces the NLite assembly); see DbConfiguration.cs.
namespace NLite.Data
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Converts member values to what is stored and back: bool as integer 0/1, enums as integers,
    /// DateTime as text in DateFormat, decimal as real, byte[] as blob, null as NULL.
    /// </summary>
    internal static class ValueConverter
    {
        /// <summary>Sortable, so text comparison orders dates; read back exactly, other text through DateTime.Parse.</summary>
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        internal static object ToDb(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is bool)
                return (bool)value ? 1L : 0L;
            if (value is DateTime)
                return ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (value is decimal)
                return (double)(decimal)value;
            if (value is Enum)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>value is as SQLite stores it: long, double, string, byte[] or DBNull.</summary>
        internal static object FromDb(object value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null || value is DBNull)
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (underlying != null)
                type = underlying;

            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
            {
                var bytes = value as byte[];
                return bytes != null ? Encoding.UTF8.GetString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(byte[]))
                return value is string ? Encoding.UTF8.GetBytes((string)value) : value;
            if (type == typeof(DateTime))
                return ToDateTime(value);
            if (type == typeof(bool))
            {
                var text = value as string;
                if (text != null)
                    return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
            }
            if (type.IsEnum)
            {
                var text = value as string;
                if (text != null)
                    return Enum.Parse(type, text, true);
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static DateTime ToDateTime(object value)
        {
            var text = value as string;
            if (text == null)
                return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            DateTime result;
            if (DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return DateTime.Parse(text, CultureInfo.CurrentCulture);
        }
    }
}
