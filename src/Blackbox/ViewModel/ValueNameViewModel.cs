/*
 * Pairs a value of any type with a display name, both bindable through change notification woven
 * in by the PropertyChanged library.
 */
using PropertyChanged;
using System.ComponentModel;

namespace CyleMex.Blackbox.ViewModel
{
    public class ValueNameViewModel<T> : INotifyPropertyChanged
    {
        public T Value { get; set; }
        public string Name { get; set; }

        public ValueNameViewModel()
        {
        }

        public ValueNameViewModel(T value, string name)
        {
            Value = value;
            Name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
