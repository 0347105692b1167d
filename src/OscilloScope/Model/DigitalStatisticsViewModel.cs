/*
 * Holds one digital channel's row of cursor statistics for binding: index, axis, name, T1 and T2
 * values, and the brush it is drawn with. Each setter stores a new value and raises
 * PropertyChanged with the property's name. An unchanged value does nothing: numbers are compared
 * with ==, Name ordinally and Brush with Equals.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace CyleMex.OscilloScope.Model {
    public class DigitalStatisticsViewModel:INotifyPropertyChanged {
        #region Property
        public int Index {
            get {
                return this._index;
            }
            set {
                if(this._index == value) {
                    return;
                }
                this._index = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Index"));
            }
        }
        public int Axis {
            get {
                return this._axis;
            }
            set {
                if(this._axis == value) {
                    return;
                }
                this._axis = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Axis"));
            }
        }
        public string  Name{
            get {
                return this._name;
            }
            set {
                if(string.Equals(this._name, value,System.StringComparison.Ordinal)) {
                    return;
                }
                this._name = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }
        /// <summary>
        /// T1 and T2 use ==, so assigning NaN again always counts as a change and raises a notice,
        /// since NaN never equals itself.
        /// </summary>
        public double T1 {
            get { return this._t1; }
            set {
                if(this._t1 == value) {
                    return;
                }
                this._t1 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("T1"));
            }
        }
        public double T2 {
            get {
                return this._t2;
            }
            set {
                if(this._t2 == value) {
                    return;
                }
                this._t2 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("T2"));
            }
        }
        /// <summary>
        /// Equals lets a brush that compares equal to the current one skip the notice.
        /// </summary>
        public Brush Brush {
            get {
                return this._brush;
            }
            set {
                if(Equals(this._brush,value)) {
                    return;
                }
                this._brush = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Brush"));
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            this.PropertyChanged?.Invoke(this,eventArgs);
        }

        #endregion

        private int _index;
        private int _axis;
        private string _name;
        private double _t1;
        private double _t2;
        private Brush _brush;
    }
}
