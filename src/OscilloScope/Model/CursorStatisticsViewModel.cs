/*
 * Mirrors the chart's T1/T2 and V1/V2 cursors as bindable properties and computes INPTime from two
 * analog channels between the T cursors. Position setters push new values to the chart only while
 * IsUIChanged is true, so values copied out of the chart are not written straight back. Brush and
 * visibility setters always push. UpdateCursorProperty pulls brushes, limits and positions from
 * the chart. CalculateINPTime turns the T cursor values into sample indexes, slices the velocity
 * and error channel data and passes it to an interop routine, then scales the result by
 * SampleCycle.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyleMex.Controls.Chart;
using CyleMex.Data.Dll;
using System.Windows.Media;

namespace CyleMex.OscilloScope.Model {
    public class CursorStatisticsViewModel : ModelBase {
        #region Constructors
        /// <summary>
        /// A chart is required, since every handler and calculation reads or drives it.
        /// UpdateCursorProperty runs before IsUIChanged is set, while the field still holds its
        /// default false, so the copied positions are not sent back to the chart; the copied
        /// brushes are, because brush setters do not check that flag. The two enable flags are
        /// already false, so those assignments return early and make no chart call.
        /// </summary>
        public CursorStatisticsViewModel(ChartControl chart) {
            if(chart == null) {
                throw new ArgumentNullException("chart");
            }
            this.Chart = chart;
            this.UpdateCursorProperty();
            this.IsVerticalEnable = false;
            this.IsHorizontalEnable = false;
            this.IsUIChanged = true;
            this.AnalogData = new ObservableCollection<AnalogStatisticsViewModel>();
            this.DigitalData = new ObservableCollection<DigitalStatisticsViewModel>();
        }
        #endregion
        #region Public Properties

        /// <summary>
        /// Every position setter follows the same pattern: an equal value returns at once, and the
        /// chart hook runs only when SetProperty reports a change. The hook then still checks
        /// IsUIChanged.
        /// </summary>
        public double T1Position {
            get {
                return this._t1Position;
            }
            set {
                if(this._t1Position == value) {
                    return;
                }
                if(this.SetProperty(ref this._t1Position,value,"T1Position")) {
                    this.OnT1PositionChanged();
                }
            }
        }

        public double T2Position {
            get {
                return this._t2Position;
            }
            set {
                if(this._t2Position == value) {
                    return;
                }
                if(this.SetProperty(ref this._t2Position,value,"T2Position")) {
                    this.OnT2PositionChanged();
                }
            }
        }
        /// <summary>
        /// TMaximum, TMinimum, VMaximum and VMinimum are filled from the chart by
        /// UpdateCursorProperty. Setting them here makes no chart call.
        /// </summary>
        public double TMaximum {
            get {
                return this._tMaximum;
            }
            set {
                if(this._tMaximum == value) {
                    return;
                }
                this.SetProperty(ref this._tMaximum,value,"TMaximum");
            }
        }
        public double TMinimum {
            get {
                return this._tMinimum;
            }
            set {
                if(this._tMinimum == value) {
                    return;
                }
                this.SetProperty(ref this._tMinimum,value,"TMinimum");
            }
        }
        public double V1Position {
            get {
                return this._v1Position;
            }
            set {
                if(this._v1Position == value) {
                    return;
                }
                if(this.SetProperty(ref this._v1Position,value,"V1Position")) {
                    this.OnV1PositionChanged();
                }
            }
        }

        public double V2Position {
            get {
                return this._v2Position;
            }
            set {
                if(this._v2Position == value) {
                    return;
                }
                if(this.SetProperty(ref this._v2Position,value,"V2Position")) {
                    this.OnV2PositionChanged();
                }
            }
        }
        public double VMaximum {
            get {
                return this._vMaximum;
            }
            set {
                if(this._vMaximum == value) {
                    return;
                }
                this.SetProperty(ref this._vMaximum,value,"VMaximum");
            }
        }
        public double VMinimum {
            get {
                return this._vMinimum;
            }
            set {
                if(this._vMinimum == value) {
                    return;
                }
                this.SetProperty(ref this._vMinimum,value,"VMinimum");
            }
        }
        /// <summary>
        /// Brushes are compared with Equals, so a brush that compares equal skips the update. A
        /// real change is sent to the chart whatever IsUIChanged holds.
        /// </summary>
        public Brush T1Brush {
            get {
                return this._t1Brush;
            }
            set {
                if(Equals(this._t1Brush,value)) {
                    return;
                }
                if(this.SetProperty(ref this._t1Brush,value,"T1Brush")) {
                    this.OnT1BrushChanged();
                }
            }
        }
        public Brush T2Brush {
            get {
                return this._t2Brush;
            }
            set {
                if(Equals(this._t2Brush,value)) {
                    return;
                }
                if(this.SetProperty(ref this._t2Brush,value,"T2Brush")) {
                    this.OnT2BrushChanged();
                }
            }
        }
        public Brush V1Brush {
            get {
                return this._v1Brush;
            }
            set {
                if(Equals(this._v1Brush,value)) {
                    return;
                }
                if(this.SetProperty(ref this._v1Brush,value,"V1Brush")) {
                    this.OnV1BrushChanged();
                }
            }
        }
        public Brush V2Brush {
            get {
                return this._v2Brush;
            }
            set {
                if(Equals(this._v2Brush,value)) {
                    return;
                }
                if(this.SetProperty(ref this._v2Brush,value,"V2Brush")) {
                    this.OnV2BrushChanged();
                }
            }
        }
        /// <summary>
        /// Toggles the chart's value cursors through SetValueCursorVisible. IsHorizontalEnable does
        /// the same for the time cursors.
        /// </summary>
        public bool IsVerticalEnable {
            get {
                return this._isVerticalEnable;
            }
            set {
                if(this._isVerticalEnable == value) {
                    return;
                }
                if(this.SetProperty(ref this._isVerticalEnable,value,"IsVerticalEnable")) {
                    this.OnIsVerticalEnableChanged();
                }
            }
        }
        public bool IsHorizontalEnable {
            get {
                return this._isHorizontalEnable;
            }
            set {
                if(this._isHorizontalEnable == value) {
                    return;
                }
                if(this.SetProperty(ref this._isHorizontalEnable,value,"IsHorizontalEnable")) {
                    this.OnIsHorizontalEnableChanged();
                }
            }
        }
        /// <summary>
        /// DependentInterval and DependentFrequency are only stored and announced; nothing in this
        /// class computes them.
        /// </summary>
        public double DependentInterval {
            get {
                return this._dependentInterval;
            }
            set {
                if(this._dependentInterval == value) {
                    return;
                }
                this.SetProperty(ref this._dependentInterval,value,"DependentInterval");
            }
        }
        public double DependentFrequency {
            get {
                return this._dependentFrequency;
            }
            set {
                if(this._dependentFrequency == value) {
                    return;
                }
                this.SetProperty(ref this._dependentFrequency,value,"DependentFrequency");
            }
        }

        /// <summary>
        /// VelocityChannelIndex and ErrorChannelIndex are the analog channel indexes that
        /// CalculateINPTime reads from the chart. The parameterless overload runs only when both
        /// are zero or more.
        /// </summary>
        public int VelocityChannelIndex {
            get {
                return this._velocityChannelIndex;
            }
            set {
                if(this._velocityChannelIndex == value) {
                    return;
                }
                this.SetProperty(ref this._velocityChannelIndex,value,"VelocityChannelIndex");
            }
        }
        public int ErrorChannelIndex {
            get {
                return this._errorChannelIndex;
            }
            set {
                if(this._errorChannelIndex == value) {
                    return;
                }
                this.SetProperty(ref this._errorChannelIndex,value,"ErrorChannelIndex");
            }
        }
        public bool IsINPTimeCalcEnable {
            get {
                return this._isINPTimeCalcEnable;
            }
            set {
                if(this._isINPTimeCalcEnable == value) {
                    return;
                }
                this.SetProperty(ref this._isINPTimeCalcEnable,value,"IsINPTimeCalcEnable");
            }
        }
        /// <summary>
        /// Passed unchanged to the interop routine. It starts at 20 from its field initializer.
        /// </summary>
        public uint INPPosition {
            get {
                return this._iNPPosition;
            }
            set {
                if(this._iNPPosition == value) {
                    return;
                }
                this.SetProperty(ref this._iNPPosition,value,"INPPosition");
            }
        }
        /// <summary>
        /// Multiplier that turns the interop result into INPTime. At its default 0, any result
        /// becomes 0 or -0.0, neither of which is below zero, so INPMessage ends up empty.
        /// </summary>
        public double SampleCycle {
            get {
                return this._sampleCycle;
            }
            set {
                if(this._sampleCycle == value) {
                    return;
                }
                this.SetProperty(ref this._sampleCycle,value,"SampleCycle");
            }
        }
        /// <summary>
        /// A negative value makes CalculateINPTime set a fixed non-empty INPMessage; any other
        /// value clears the message.
        /// </summary>
        public double INPTime {
            get {
                return this._iNPTime;
            }
            set {
                if(this._iNPTime == value) {
                    return;
                }
                this.SetProperty(ref this._iNPTime,value,"INPTime");
            }
        }
        public string INPMessage {
            get {
                return this._iNPMessage;
            }
            set {
                if(string.Equals(this._iNPMessage,value,StringComparison.Ordinal)) {
                    return;
                }
                this.SetProperty(ref this._iNPMessage,value,"INPMessage");
            }
        }
        /// <summary>
        /// Replacing the collection raises a change for AnalogData; additions and removals are
        /// reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<AnalogStatisticsViewModel> AnalogData {
            get {
                return this._analogData;
            }
            set {
                if(Equals(this.AnalogData,value)) {
                    return;
                }
                this._analogData = value;
                this.OnPropertyChanged("AnalogData");
            }
        }
        public ObservableCollection<DigitalStatisticsViewModel> DigitalData {
            get {
                return this._digitalData;
            }
            set {
                if(Equals(this.DigitalData,value)) {
                    return;
                }
                this._digitalData = value;
                this.OnPropertyChanged("DigitalData");
            }
        }
        /// <summary>
        /// Fixed at construction. The constructor rejects null.
        /// </summary>
        public ChartControl Chart { get; }
        public bool Pin {
            get {
                return this._pin;
            }
            set {
                if(this._pin == value) {
                    return;
                }
                this.SetProperty(ref this._pin,value,"Pin");
            }
        }

        /// <summary>
        /// Gate for the position setters: while it is false, T1/T2/V1/V2 changes are stored and
        /// announced but not sent to the chart. It raises its own change notice without going
        /// through SetProperty.
        /// </summary>
        public bool IsUIChanged {
            get {
                return this._isUIChanged;
            }
            set {
                if(this._isUIChanged == value) {
                    return;
                }
                this._isUIChanged = value;
                this.OnPropertyChanged("IsUIChanged");
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Sends the stored T1 position to the chart only when IsUIChanged allows it; T2, V1 and V2
        /// below do the same.
        /// </summary>
        private void OnT1PositionChanged() {
            if(this.IsUIChanged) {
                this.Chart?.SetT1(this.T1Position,true);
            }
        }

        private void OnT2PositionChanged() {
            if(this.IsUIChanged) {
                this.Chart?.SetT2(this.T2Position,true);
            }
        }
        private void OnV1PositionChanged() {
            if(this.IsUIChanged) {
                this.Chart?.SetV1(this.V1Position,true);
            }
        }
        private void OnV2PositionChanged() {
            if(this.IsUIChanged) {
                this.Chart?.SetV2(this.V2Position,true);
            }
        }
        /// <summary>
        /// Brush hooks have no IsUIChanged check, so every real brush change reaches the chart.
        /// </summary>
        private void OnT1BrushChanged() {
            this.Chart?.SetT1Brush(this.T1Brush);
        }
        private void OnT2BrushChanged() {
            this.Chart?.SetT2Brush(this.T2Brush);
        }
        private void OnV1BrushChanged() {
            this.Chart?.SetV1Brush(this.V1Brush);
        }
        private void OnV2BrushChanged() {
            this.Chart?.SetV2Brush(this.V2Brush);
        }
        private void OnIsVerticalEnableChanged() {
            this.Chart?.SetValueCursorVisible(this.IsVerticalEnable);
        }
        private void OnIsHorizontalEnableChanged() {
            this.Chart?.SetTimeCursorVisible(this.IsHorizontalEnable);
        }
        /// <summary>
        /// Computes INPTime from the samples between indexes t1 and t2, in either order. For
        /// example, t1 = 300 and t2 = 100 give start 100 and count 200, so samples 100 to 299 of
        /// both channels are copied.
        /// </summary>
        public void CalculateINPTime(int t1,int t2) {
            // A negative index ends the call and leaves INPTime and INPMessage unchanged.
            if(t1 < 0 || t2 < 0) {
                return;
            }
            // Both channels are read with the same second argument, 0. A null list from either
            // channel ends the call.
            List<int> velocityList = this.Chart.GetAnalogData(this.VelocityChannelIndex,0);
            List<int> errorList = this.Chart.GetAnalogData(this.ErrorChannelIndex,0);
            if(velocityList == null || errorList == null) {
                return;
            }
            // Bounds come from the shorter channel. start + count equals the larger index, which
            // is at most this count, so both CopyTo calls stay in range. Equal indexes give count
            // 0 and empty arrays.
            var resolution = Math.Min(velocityList.Count,errorList.Count);
            if(t1 > resolution || t2 > resolution) {
                return;
            }
            var start = Math.Min(t1,t2);
            var count = Math.Abs(t2-t1);
            int[] velocityArray = new int[count];
            int[] errorArray = new int[count];
            velocityList.CopyTo(start,velocityArray,0,count);
            errorList.CopyTo(start,errorArray,0,count);
            // Error samples are made non-negative before the interop call; velocity samples are
            // passed as read. Math.Abs throws OverflowException for int.MinValue.
            for(int i = 0;i < errorArray.Length;i++) {
                errorArray[i] = Math.Abs(errorArray[i]);
            }
            // The interop result is multiplied by SampleCycle; for example, 40 × 0.5 gives an
            // INPTime of 20. The sample count is cast to ushort.
            this.INPTime = Interop.CalculateINPTime(velocityArray,errorArray,this.INPPosition,(ushort)count) * this.SampleCycle;
            if(this.INPTime < 0) {
                this.INPMessage = "没有检测到\"到位信号\"，请重新调整游标位置或到位范围";
            } else {
                this.INPMessage = "";
            }
        }
        /// <summary>
        /// Turns the chart's T1 and T2 values into sample indexes by dividing by the chart's time
        /// interval and truncating toward zero. For example, 0.25 / 0.001 gives index 250.
        /// </summary>
        public void CalculateINPTime() {
            if(this.VelocityChannelIndex >= 0 && this.ErrorChannelIndex >= 0) {
                double t1 = this.Chart.GetT1Value() / this.Chart.GetTimeInterval();
                double t2 = this.Chart.GetT2Value() / this.Chart.GetTimeInterval();
                this.CalculateINPTime((int)t1,(int)t2);
            }
        }
        /// <summary>
        /// Pulls all cursor state from the chart in this order: brushes, then limits, then
        /// positions. Each value goes through its setter, so brushes are echoed back to the chart,
        /// and positions are too whenever IsUIChanged is true.
        /// </summary>
        public void UpdateCursorProperty() {
            this.T1Brush = this.Chart.GetT1Brush();
            this.T2Brush = this.Chart.GetT2Brush();
            this.V1Brush = this.Chart.GetV1Brush();
            this.V2Brush = this.Chart.GetV2Brush();
            this.TMaximum = this.Chart.GetTMax();
            this.TMinimum = this.Chart.GetTMin();
            this.VMaximum = this.Chart.GetVMax();
            this.VMinimum = this.Chart.GetVMin();
            this.T1Position = this.Chart.GetT1();
            this.T2Position = this.Chart.GetT2();
            this.V1Position = this.Chart.GetV1();
            this.V2Position = this.Chart.GetV2();
        }
        #endregion
        #region Fields
        private double _t1Position;
        private double _t2Position;
        private double _tMaximum;
        private double _tMinimum;
        private double _v1Position;
        private double _v2Position;
        private double _vMaximum;
        private double _vMinimum;
        private ObservableCollection<AnalogStatisticsViewModel> _analogData;
        private ObservableCollection<DigitalStatisticsViewModel> _digitalData;
        private Brush _t1Brush;
        private Brush _t2Brush;
        private Brush _v1Brush;
        private Brush _v2Brush;
        /// <summary>
        /// Stays false until the constructor sets it after the first UpdateCursorProperty.
        /// </summary>
        private bool _isUIChanged;
        private bool _isVerticalEnable;
        private bool _isHorizontalEnable;
        private double _dependentInterval;
        private double _dependentFrequency;
        private int _velocityChannelIndex;
        private int _errorChannelIndex;
        private uint _iNPPosition = 20;
        private bool _isINPTimeCalcEnable;
        private double _sampleCycle;
        private double _iNPTime;
        private string _iNPMessage;
        private bool _pin;


        #endregion
    }
}
