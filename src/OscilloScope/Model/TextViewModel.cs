/*
 * Wraps a single Name string, set by the constructor and writable afterwards.
 */
using System.ComponentModel;

namespace CyleMex.OscilloScope.Model
{
    public class TextViewModel : INotifyPropertyChanged
    {
        public TextViewModel(string name)
        {
            Name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
    }
}
