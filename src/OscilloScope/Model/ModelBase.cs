/*
 * Serves as a base for models that notify bindings. SetProperty writes a backing field and raises
 * PropertyChanged only when the new value differs under the type's default equality.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace CyleMex.OscilloScope.Model
{
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising safe when nothing has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, string propertyName)
        {
            // For example, setting 5 over 5 returns false with no event, while 6 over 5 stores 6,
            // raises the event and returns true.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
