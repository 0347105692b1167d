/*
 * Describes one function an analog channel can sample: its number, names, display class, function
 * type, decimal scale, hex flag and group. Copy makes a shallow member-wise clone, and
 * UpdateODIndex then sets that clone's Axis, so each copy can carry its own axis while sharing the
 * other values.
 */
using System.ComponentModel;

namespace CyleMex.OscilloScope.Model
{
    public class AnalogChannelFunction : INotifyPropertyChanged
    {
        public AnalogChannelFunction()
        {
        }

        public AnalogChannelFunction(ushort number, string name, string showClass, FunctionType functionType, int scale = 0)
        {
            Number = number;
            Name = name;
            // FullName starts equal to Name; OscilloScopeHost.ShowDbModel matches analog functions
            // on Number and FullName.
            FullName = name;
            ShowClass = showClass;
            FunctionType = functionType;
            Scale = scale;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ushort Number { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public string ShowClass { get; set; }
        public FunctionType FunctionType { get; set; }
        public int Scale { get; set; }
        public bool IsHex { get; set; }
        public int GroupIndex { get; set; }

        /// <summary>
        /// The axis this copy of the function serves.
        /// </summary>
        public int Axis { get; private set; }

        public AnalogChannelFunction Copy()
        {
            return (AnalogChannelFunction)MemberwiseClone();
        }

        public void UpdateODIndex(int axis)
        {
            Axis = axis;
        }
    }
}
