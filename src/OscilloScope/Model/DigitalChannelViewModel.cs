/*
 * Holds one digital channel's settings for binding and forwards changes to the owning
 * MainViewModel. Visibility and color go to its chart, a new channel function goes to its
 * ScopeService, and a new axis selection is raised through AxisChanged. Each setter ignores an
 * equal value, runs its side effect, then raises PropertyChanged. Setters that change Axes or
 * SelectedAxisIndex also announce CurrentAxis and AxisText, which are computed from them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CyleMex.Controls.Chart;
using CyleMex.Resource;
using System.Windows.Media;

namespace CyleMex.OscilloScope.Model {
    public class DigitalChannelViewModel:INotifyPropertyChanged {
        #region Events
        /// <summary>
        /// Raised with the newly selected axis entry, but only when the parent is not read-only and
        /// the selection resolves to an axis, meaning CurrentAxis is not negative.
        /// </summary>
        public event EventHandler<AxisViewModel> AxisChanged;
        #endregion
        #region Constructors

        /// <summary>
        /// The parent is required because every change handler reaches the chart, the scope service
        /// or the sampling state through it.
        /// </summary>
        public DigitalChannelViewModel(MainViewModel parent) {
            if(parent == null) {
                throw new ArgumentNullException("parent");
            }
            this.parent = parent;
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Replacing the list changes what SelectedAxisIndex points at, so the derived CurrentAxis
        /// and AxisText are announced too. No AxisChanged is raised here.
        /// </summary>
        public ObservableCollection<AxisViewModel> Axes {
            get {
                return this._axes;
            }
            set {
                if(Equals(this.Axes,value)) {
                    return;
                }
                this._axes = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("CurrentAxis"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("AxisText"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("Axes"));
            }
        }
        public ObservableCollection<DigitalChannelFunction> ChannelFunctions {
            get {
                return this._channelFunctions;
            }
            set {
                if(Equals(this.ChannelFunctions,value)) {
                    return;
                }
                this._channelFunctions = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("ChannelFunctions"));
            }
        }
        /// <summary>
        /// The chart is updated before PropertyChanged is raised.
        /// </summary>
        public bool IsSelected {
            get {
                return this._isSelected;
            }
            set {
                if(this._isSelected == value) {
                    return;
                }
                this._isSelected = value;
                this.OnIsSelectedChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
            }
        }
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
        /// <summary>
        /// Announces the derived values first, then raises AxisChanged, and raises its own change
        /// notice last.
        /// </summary>
        public int SelectedAxisIndex {
            get {
                return this._selectedAxisIndex;
            }
            set {
                if(this._selectedAxisIndex == value) {
                    return;
                }
                this._selectedAxisIndex = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("CurrentAxis"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("AxisText"));
                this.OnSelectedAxisChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs("SelectedAxisIndex"));
            }
        }
        /// <summary>
        /// Compared with Equals. DigitalChannelFunction defines no Equals of its own, so a separate
        /// instance with identical fields still counts as a change.
        /// </summary>
        public DigitalChannelFunction SelectedChannelFunction {
            get {
                return this._selectedChannelFunction;
            }
            set {
                if(Equals(this._selectedChannelFunction,value)) {
                    return;
                }
                this._selectedChannelFunction = value;
                this.OnSelectedChannelFunctionChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs("SelectedChannelFunction"));
            }
        }
        public double Range {
            get {
                return this._range;
            }
            set {
                if(this._range == value) {
                    return;
                }
                this._range = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Range"));
            }
        }
        public double Offset {
            get {
                return this._offset;
            }
            set {
                if(this._offset == value) {
                    return;
                }
                this._offset = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Offset"));
            }
        }

        /// <summary>
        /// Color is held as a string and converted by MainViewModel.StringToBrush. The ordinal
        /// comparison means a different case or spelling of the same color still counts as a
        /// change.
        /// </summary>
        public string Color {
            get {
                return this._color;
            }
            set {
                if(string.Equals(this._color,value,StringComparison.Ordinal)) {
                    return;
                }
                this._color = value;
                this.OnColorChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs("Color"));
            }
        }

        /// <summary>
        /// Starts true from its field initializer.
        /// </summary>
        public bool CanEdit {
            get {
                return this._canEdit;
            }
            set {
                if(this._canEdit == value) {
                    return;
                }
                this._canEdit = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("CanEdit"));
            }
        }
        /// <summary>
        /// Returns -1 when Axes is null or SelectedAxisIndex lies outside it. For example, index 2
        /// with two axes gives -1.
        /// </summary>
        public int CurrentAxis {
            get {
                if(this.Axes == null || this.SelectedAxisIndex < 0 || this.SelectedAxisIndex >= this.Axes.Count) {
                    return -1;
                }
                return this.Axes[this.SelectedAxisIndex].Axis;
            }
        }
        /// <summary>
        /// Resource text followed by CurrentAxis, so a selection that does not resolve shows -1.
        /// </summary>
        public string AxisText => $"{StringResource.AxisText} {this.CurrentAxis}";
        #endregion
        #region Private Methods
        /// <summary>
        /// Skipped when the scope client is disconnected or the parent is read-only. Otherwise it
        /// marks the sample condition changed and passes this whole view model to
        /// ScopeService.SetChannel.
        /// </summary>
        private void OnSelectedChannelFunctionChanged() {
            if(!this.parent.ScopeService.Client.IsConnected || this.parent.IsReadOnly) {
                return;
            }
            this.parent.IsSampleConditionChanged = true;
            this.parent.ScopeService.SetChannel(this);
        }
        /// <summary>
        /// Visibility always reaches the chart. An explicit refresh is issued only while the parent
        /// is not running.
        /// </summary>
        private void OnIsSelectedChanged() {
            this.parent.Chart.SetDigitalVisible(this.Index,this.IsSelected);
            if(!this.parent.IsRunning) {
                this.parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }
        /// <summary>
        /// IsSampleConditionChanged is set before the CurrentAxis check, so a selection that
        /// resolves to no axis still marks the condition changed. The event fires only for a valid
        /// selection.
        /// </summary>
        private void OnSelectedAxisChanged() {
            if(this.parent.IsReadOnly) {
                return;
            }
            this.parent.IsSampleConditionChanged = true;
            if(this.CurrentAxis < 0) {
                return;
            }
            this.AxisChanged?.Invoke(this,this.Axes[this.SelectedAxisIndex]);
        }
        /// <summary>
        /// Tells parent listeners about the new color, marked as digital, before applying it to the
        /// chart. The string is converted to a brush separately for each use.
        /// </summary>
        private void OnColorChanged() {
            this.parent.RaiseChannelColorChanged(new ChannelColorChangedEventArgs(this.Index,MainViewModel.StringToBrush(this.Color),true));
            this.parent.Chart.SetDigitalBrush(this.Index,MainViewModel.StringToBrush(this.Color));
            if(!this.parent.IsRunning) {
                this.parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }
        #endregion
        #region Fields
        private ObservableCollection<AxisViewModel> _axes;
        private ObservableCollection<DigitalChannelFunction> _channelFunctions;
        private bool _isSelected;
        private int _index;
        private int _selectedAxisIndex;
        private DigitalChannelFunction _selectedChannelFunction;
        private double _range;
        private double _offset;
        private string _color;
        private bool _canEdit = true;
        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            this.PropertyChanged?.Invoke(this,eventArgs);
        }

        #endregion

        private readonly MainViewModel parent;
    }
}
