/*
 * Holds five version strings, for main, software, hardware, protocol and Cpld, as plain settable
 * properties.
 */
using System.ComponentModel;

namespace CyleMex.OscilloScope.Model
{
    public class SampleVersionViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string MainVersionString { get; set; }
        public string SoftwareVersionString { get; set; }
        public string HardwareVersionString { get; set; }
        public string ProtocolVersionString { get; set; }
        public string CpldVersionString { get; set; }
    }
}
