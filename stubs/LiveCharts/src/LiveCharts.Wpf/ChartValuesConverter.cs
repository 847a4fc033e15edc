// Part of the LiveCharts.Wpf stand-in: lets XAML give a series fixed values as text.
using System;
using System.ComponentModel;
using System.Globalization;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Turns text such as "1" or "3, 1.5" into a <see cref="ChartValues{T}"/> of doubles.
    /// </summary>
    public class ChartValuesConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null)
                return base.ConvertFrom(context, culture, value);
            var values = new ChartValues<double>();
            foreach (var part in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                values.Add(double.Parse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture));
            return values;
        }
    }
}
