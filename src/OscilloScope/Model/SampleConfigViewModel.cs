/*
 * Holds the editable form of a sample configuration: drive series and bus type, naming text,
 * sample mode and rate index, trigger settings, and one row per analog and digital channel. Each
 * channel row carries the function and axis lists it picks from, together with the chosen indexes.
 * Analog rows also keep a group index and a 32-bit flag.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CyleMex.OscilloScope.Model
{
    public class AnalogChannelConfigViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The function and axis collections are settable and stay null until assigned.
        /// </summary>
        public ObservableCollection<AnalogChannelFunction> AnalogFunctions { get; set; }
        public ObservableCollection<AxisViewModel> Axes { get; set; }
        public int AxisIndex { get; set; }
        public int FunctionIndex { get; set; }
        public int GroupIndex { get; set; }
        public int Index { get; set; }
        public bool Is32Bit { get; set; }
    }

    public class DigitalChannelConfigViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<DigitalChannelFunction> DigitalFunctions { get; set; }
        public ObservableCollection<AxisViewModel> Axes { get; set; }
        public int AxisIndex { get; set; }
        public int FunctionIndex { get; set; }
        public int Index { get; set; }
    }

    public class SampleConfigViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int DriverSeries { get; set; }
        public int BusType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Remark { get; set; }
        public SampleMode SampleMode { get; set; }
        public int SampleRateIndex { get; set; }
        public TriggerSource TriggerSource { get; set; }
        public TriggerSource TriggerCondition { get; set; }
        public TriggerMode TriggerMode { get; set; }
        public int TriggerThreshold { get; set; }
        /// <summary>
        /// TriggerPosition is a ushort, so it holds 0 to 65535.
        /// </summary>
        public ushort TriggerPosition { get; set; }
        public bool IsTriggerEnable { get; set; }
        public bool IsTriggerPositionEnable { get; set; }
        /// <summary>
        /// The channel collections are get-only and created with the object, so they are never null
        /// and are filled in place rather than replaced.
        /// </summary>
        public ObservableCollection<AnalogChannelConfigViewModel> AnalogChannels { get; } = new ObservableCollection<AnalogChannelConfigViewModel>();
        public ObservableCollection<DigitalChannelConfigViewModel> DigitalChannels { get; } = new ObservableCollection<DigitalChannelConfigViewModel>();
    }
}
