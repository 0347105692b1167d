/*
 * Describes a drive's identity, channel, trigger and sampling capabilities. The parameterless
 * constructor fills it with a virtual device's values: two analog and two digital channels, two
 * trigger sources and two trigger modes, a 0 to 100 threshold range and one axis group. Every list
 * therefore starts non-empty.
 */
using System.Collections.Generic;

namespace CyleMex.OscilloScope.Model {
    public class DriverInfo {
        /// <summary>
        /// Property initializers run before this body, so the lists already exist for the Add
        /// calls. SupportDigitalChannelCount's initializer value of 4 is overwritten with 2 here.
        /// </summary>
        public DriverInfo() {
            this.SerialPort = "Virtual Port";
            this.DriverName = "Virtual Device";
            this.DriverCode = 1;
            this.DriverSeries = 0;
            this.BusType = 0;
            this.MainVersion = "V2.3.2";
            this.AxisCount = 1;
            this.FirmwareVersion = 1;
            this.CoprocessorVersion = 1;
            this.CpldFpgaVersion = 1;
            this.HardwareVersion = 1;
            this.SupportAnalogChannelCount = 2;
            this.SupportDigitalChannelCount = 2;
            this.Support32Bit = true;
            this.AnalogChannelFunctions.Add(new AnalogChannelFunction(1,"Channel1","CLASS",FunctionType.Standard));
            this.AnalogChannelFunctions.Add(new AnalogChannelFunction(2,"Channel2","CLASS",FunctionType.Standard));

            this.DigitalChannelFunctions.Add(new DigitalChannelFunction(1,"Channel1",FunctionType.Digital));
            this.DigitalChannelFunctions.Add(new DigitalChannelFunction(2,"Channel2",FunctionType.Digital));

            this.TriggerSources.Add(new TriggerSource(1,"Trigger1"));
            this.TriggerSources.Add(new TriggerSource(2,"Trigger2"));
            this.TriggerModes.Add(new TriggerMode(1,"Mode1"));
            this.TriggerModes.Add(new TriggerMode(2,"Mode2"));
            this.MinimumTriggerThreshold = 0;
            this.MaximumTriggerThreshold = 100;
            this.SupportContinueSample = true;
            this.SingleSamplingRate = 125;
            this.MultiSamplingRate = 2;
            this.SupportChannelTrigger = true;
            this.SupportPositionTrigger = true;
            this.AxisGroups.Add(new System.Tuple<int,int>(0,0));
        }
        #region Basic Information      
        public string SerialPort { get; set; }
        public string DriverName { get; set; }
        public int DriverCode { get; set; }
        public int DriverSeries { get; set; }
        public int BusType { get; set; }
        public string MainVersion { get; set; }
        public int AxisCount { get; set; }
        public int FirmwareVersion { get; set; }
        public short CoprocessorVersion { get; set; }
        public short CpldFpgaVersion { get; set; }
        public short HardwareVersion { get; set; }
        #endregion
        #region Channel Information
        public int SupportAnalogChannelCount { get; set; }
        public int SupportDigitalChannelCount { get; set; } = 4;
        public bool Support32Bit { get; set; }
        /// <summary>
        /// The lists are settable; assigning a new one discards the defaults this constructor
        /// added.
        /// </summary>
        public IList<AnalogChannelFunction> AnalogChannelFunctions { get; set; } = new List<AnalogChannelFunction>();
        public IList<DigitalChannelFunction> DigitalChannelFunctions { get; set; } = new List<DigitalChannelFunction>();
        #endregion
        #region Trigger Information 
        /// <summary>
        /// TriggerThreshold is the only trigger value the constructor leaves at its default of 0.
        /// </summary>
        public double TriggerThreshold { get; set; }
        public double MinimumTriggerThreshold { get; set; }
        public double MaximumTriggerThreshold { get; set; }
        public IList<TriggerSource> TriggerSources { get; set; } = new List<TriggerSource>();
        public IList<TriggerMode> TriggerModes { get; set; } = new List<TriggerMode>();
        #endregion

        #region SamplePara
        public bool SupportContinueSample { get; set; }
        public double SingleSamplingRate { get; set; }
        public double MultiSamplingRate { get; set; }
        public bool SupportChannelTrigger { get; set; }
        public bool SupportPositionTrigger { get; set; }
        /// <summary>
        /// Pairs of ints; the constructor adds a single (0,0).
        /// </summary>
        public List<System.Tuple<int,int>> AxisGroups { get; set; } = new List<System.Tuple<int,int>>();
        #endregion
    }
}
