/*
 * Describes one named sample setup: integer sampling and trigger settings plus per-channel analog
 * and digital lists. The parameterless constructor lets XmlSerializer rebuild instances. The
 * name-and-count constructor fills both lists with default entries on axis 1 with function 0.
 * QuickConfig is one shared instance, and SampleConfigManager drops it by reference when saving.
 */
using CyleMex.Resource;
using System.Collections.Generic;

namespace CyleMex.Wave
{
    /// <summary>
    /// A saved sample setup.
    /// </summary>
    public class SampleConfig
    {
        /// <summary>
        /// Created once, when the type is first used, so every caller shares the same object and
        /// sees any changes made to its lists.
        /// </summary>
        public static SampleConfig QuickConfig { get; } = new SampleConfig(StringResource.QuickConfig, 16, 16);

        public SampleConfig()
        {
        }

        public SampleConfig(string name, int analogCount, int digitalCount)
        {
            Name = name;
            for (int i = 0; i < analogCount; i++)
            {
                // Is32Bit is left at false for each generated analog entry.
                AnalogConfig.Add(new AnalogChannelConfig { Axis = 1, Function = 0 });
            }
            for (int i = 0; i < digitalCount; i++)
            {
                DigitalConfig.Add(new DigitalChannelConfig { Axis = 1, Function = 0 });
            }
        }

        public string Name { get; set; }
        public int SampleMode { get; set; }
        public int SampleInteval { get; set; }
        public int TriggerSource { get; set; }
        public int TriggerCondition { get; set; }
        public int TriggerMode { get; set; }
        public int TriggerThreshold { get; set; }
        public int TriggerPostion { get; set; }
        /// <summary>
        /// The initializers run before the constructor body, so the loops can add to the lists
        /// without null checks.
        /// </summary>
        public List<AnalogChannelConfig> AnalogConfig { get; set; } = new List<AnalogChannelConfig>();
        public List<DigitalChannelConfig> DigitalConfig { get; set; } = new List<DigitalChannelConfig>();
    }

    public class AnalogChannelConfig
    {
        public int Axis { get; set; }
        public bool Is32Bit { get; set; }
        public int Function { get; set; }
    }

    public class DigitalChannelConfig
    {
        public int Axis { get; set; }
        public int Function { get; set; }
    }
}
