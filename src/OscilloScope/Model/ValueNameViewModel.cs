using System;
using System.ComponentModel;
using PropertyChanged;

namespace CyleMex.OscilloScope.Model
{
    /// <summary>
    /// value and name pair item
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ValueNameViewModel<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueNameViewModel{T}"/> class.
        /// </summary>
        public ValueNameViewModel()
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueNameViewModel{T}"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="name">The name.</param>
        public ValueNameViewModel(T value, string name)
        {
            // Assigned through the properties while no handler can yet be attached, so
            // construction raises no visible change notification; value may be null or default.
            Value = value;
            Name = name;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }
    }
}
