/*
 * Deep-copies an observable collection by cloning each item, in order, through ICloneable.
 */
using System;
using System.Collections.ObjectModel;

namespace CyleMex.OscilloScope.Model {
    public static class ObservableCollectionExtensions {
        /// <summary>
        /// Throws InvalidOperationException at the first item that is not ICloneable, a null item
        /// included, and returns nothing then. A null source throws when enumerated.
        /// </summary>
        public static ObservableCollection<T> Copy<T>(this ObservableCollection<T> src) {
            var target = new ObservableCollection<T>();
            foreach(var item in src) {
                var cloneItem = item as ICloneable;
                if(cloneItem != null) {
                    target.Add((T)cloneItem.Clone());
                }
                else {
                    throw new InvalidOperationException("Item convert to ICloneable object.");
                }
            }
            return target;
        }
    }
}
