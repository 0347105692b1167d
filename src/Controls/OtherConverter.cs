/*
 * Converters between doubles and int, ushort or text. Going back, numbers are clamped to the
 * target type's range so Convert doesn't overflow.
 */
using System;
using System.Windows.Data;

namespace CyleMex.Controls
{
    public class IntToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToDouble(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Clamps first because Convert.ToInt32 throws OverflowException outside the int range.
            // Inside the range it rounds to nearest with ties to even, so 2.5 gives 2 and 3.5
            // gives 4. The value must be a boxed double, or the cast throws.
            double val = (double)value;
            if (val > int.MaxValue)
            {
                return int.MaxValue;
            }

            if (val < int.MinValue)
            {
                return int.MinValue;
            }

            return System.Convert.ToInt32(val);
        }
    }

    public class UShortToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToDouble(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same clamping for ushort: negatives give 0 and anything above 65535 gives 65535.
            double val = (double)value;
            if (val > ushort.MaxValue)
            {
                return ushort.MaxValue;
            }

            if (val < 0)
            {
                return (ushort)0;
            }

            return System.Convert.ToUInt16(val);
        }
    }

    public class DoubleToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double res;
            // Parses with the current culture rather than the culture argument; text that doesn't
            // parse yields 0.
            if (Double.TryParse(value.ToString(), out res))
            {
                return res;
            }
            else
            {
                return 0;
            }
        }
    }
}
