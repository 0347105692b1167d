/*
 * Turns an integer axis number into the localized axis label followed by that number, so 3 shows
 * as the label text then "3"; converting back is not supported.
 */
using CyleMex.Resource;
using System;
using System.Windows.Data;

namespace CyleMex.Controls
{
    public class AxisConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int axis;
            // Text that doesn't parse as an integer is returned as it stands.
            if (!Int32.TryParse(value.ToString(), out axis))
            {
                return value.ToString();
            }

            return $"{StringResource.AxisText} {axis}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
