/*
 * Translates between the three named SampleMode values and their localized display texts, in both
 * directions. Anything that isn't a SampleMode, or a mode without a case, shows as an empty
 * string.
 */
using CyleMex.OscilloScope.Model;
using CyleMex.Resource;
using System;
using System.Windows.Data;

namespace CyleMex.Controls
{
    public class SampleModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = string.Empty;
            // This type test also turns a null value into the empty string.
            if (value is SampleMode)
            {
                switch ((SampleMode)value)
                {
                    case SampleMode.SingleFrameWithHighPrecision:
                        str = StringResource.SingleFrameHighPrecisionText;
                        break;

                    case SampleMode.MultipleFrameWithLowPrecision:
                        str = StringResource.MultiFrameLowPrecisionText;
                        break;

                    case SampleMode.MultipleFrameWithHighPrecision:
                        str = StringResource.MultiFrameHighPrecisionText;
                        break;

                    default:
                        str = string.Empty;
                        break;
                }
            }
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Texts are compared exactly and in order. Text that equals none of the current
            // resource strings yields null, and if two resource strings were equal the earlier
            // mode would win.
            var mode = value as string;
            if (mode == StringResource.SingleFrameHighPrecisionText)
            {
                return SampleMode.SingleFrameWithHighPrecision;
            }
            else if (mode == StringResource.MultiFrameLowPrecisionText)
            {
                return SampleMode.MultipleFrameWithLowPrecision;
            }
            else if (mode == StringResource.MultiFrameHighPrecisionText)
            {
                return SampleMode.MultipleFrameWithHighPrecision;
            }
            return null;
        }
    }
}
