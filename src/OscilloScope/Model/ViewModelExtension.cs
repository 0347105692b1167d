/*
 * Copy extension methods overwrite a destination view model's settings with those of a source of
 * the same type, property by property. The SampleConfigViewModel overload builds on the others. It
 * fills newly created TriggerSource and TriggerMode instances through their Copy overloads, and it
 * rebuilds both channel lists from new per-channel copies instead of assigning the source's
 * objects. Each overload reads src and writes dest directly, so both must be non-null.
 */
namespace CyleMex.OscilloScope.Model
{
    /// <summary>
    /// view model extension
    /// </summary>
    public static class ViewModelExtension
    {
        /// <summary>
        /// Copies the specified destination.
        /// </summary>
        /// <param name="dest">The destination.</param>
        /// <param name="src">The source.</param>
        public static void Copy(this TriggerSource dest, TriggerSource src)
        {
            // Only Name and Value are transferred.
            dest.Name = src.Name;
            dest.Value = src.Value;
        }

        /// <summary>
        /// Copies the specified destination.
        /// </summary>
        /// <param name="dest">The destination.</param>
        /// <param name="src">The source.</param>
        public static void Copy(this TriggerMode dest, TriggerMode src)
        {
            dest.Name = src.Name;
            dest.Value = src.Value;
        }

        /// <summary>
        /// Copies the specified destination.
        /// </summary>
        /// <param name="dest">The destination.</param>
        /// <param name="src">The source.</param>
        public static void Copy(this AnalogChannelConfigViewModel dest, AnalogChannelConfigViewModel src)
        {
            // The function list, axes, selected indices, index and bit width are assigned straight
            // from src.
            dest.AnalogFunctions = src.AnalogFunctions;
            dest.Axes = src.Axes;
            dest.AxisIndex = src.AxisIndex;
            dest.FunctionIndex = src.FunctionIndex;
            dest.GroupIndex = src.GroupIndex;
            dest.Index = src.Index;
            dest.Is32Bit = src.Is32Bit;
        }

        /// <summary>
        /// Copies the specified destination.
        /// </summary>
        /// <param name="dest">The destination.</param>
        /// <param name="src">The source.</param>
        public static void Copy(this DigitalChannelConfigViewModel dest, DigitalChannelConfigViewModel src)
        {
            // Works like the analog overload, but there is no GroupIndex or Is32Bit to copy.
            dest.DigitalFunctions = src.DigitalFunctions;
            dest.Axes = src.Axes;
            dest.AxisIndex = src.AxisIndex;
            dest.FunctionIndex = src.FunctionIndex;
            dest.Index = src.Index;
        }

        /// <summary>
        /// Copies the specified destination.
        /// </summary>
        /// <param name="dest">The destination.</param>
        /// <param name="src">The source.</param>
        public static void Copy(this SampleConfigViewModel dest, SampleConfigViewModel src)
        {
            dest.DriverSeries = src.DriverSeries;
            dest.BusType = src.BusType;
            dest.Name = src.Name;
            dest.Description = src.Description;
            dest.Remark = src.Remark;
            dest.SampleMode = src.SampleMode;

            dest.SampleRateIndex = src.SampleRateIndex;
            // A new TriggerSource is created before Copy because Copy writes into an existing
            // target; TriggerCondition uses the same TriggerSource type.
            dest.TriggerSource = new TriggerSource();
            dest.TriggerSource.Copy(src.TriggerSource);
            dest.TriggerCondition = new TriggerSource();
            dest.TriggerCondition.Copy(src.TriggerCondition);
            // TriggerMode follows the same pattern with its own Copy overload.
            dest.TriggerMode = new TriggerMode();
            dest.TriggerMode.Copy(src.TriggerMode);
            dest.TriggerThreshold = src.TriggerThreshold;
            dest.TriggerPosition = src.TriggerPosition;
            dest.IsTriggerEnable = src.IsTriggerEnable;
            dest.IsTriggerPositionEnable = src.IsTriggerPositionEnable;

            // Both lists are emptied before refilling. If dest and src are the same object, this
            // also empties src, and the loops below then add nothing.
            dest.AnalogChannels.Clear();
            dest.DigitalChannels.Clear();

            foreach (var channel in src.AnalogChannels)
            {
                // Each channel is copied into a new view model, so dest's list holds its own
                // channel objects.
                var config = new AnalogChannelConfigViewModel();
                config.Copy(channel);
                dest.AnalogChannels.Add(config);
            }

            foreach (var channel in src.DigitalChannels)
            {
                // Digital channels are copied the same way through their own overload.
                var config = new DigitalChannelConfigViewModel();
                config.Copy(channel);
                dest.DigitalChannels.Add(config);
            }
        }
    }
}
