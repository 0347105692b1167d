/*
 * Holds one axis entry: its number, a colour string and whether select-all is allowed, all set by
 * the constructor.
 */
using System.ComponentModel;

namespace CyleMex.OscilloScope.Model
{
    public class AxisViewModel : INotifyPropertyChanged
    {
        public AxisViewModel(int axis, string color, bool canSelectAll)
        {
            Axis = axis;
            Color = color;
            CanSelectAll = canSelectAll;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Axis { get; set; }
        public string Color { get; set; }
        public bool CanSelectAll { get; set; }
    }
}
