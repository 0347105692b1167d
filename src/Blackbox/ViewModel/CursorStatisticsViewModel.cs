/*
 * Keeps the chart's four cursors (T1, T2, V1, V2) in sync with bindable properties, and holds
 * per-channel statistics. The constructor reads the cursor brushes, ranges and positions from the
 * ChartControl. Setters with a hook push the value back to the chart and then raise
 * PropertyChanged. Positions, brushes and the two visibility flags are pushed this way. The
 * min/max bounds, DependentInterval, DependentFrequency and the two statistics collections only
 * notify. AnalogData and DigitalData start empty, and this class never fills them.
 */
using CyleMex.Controls.Chart;
using System.Windows.Media;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using CyleMex.OscilloScope.Model;

namespace CyleMex.Blackbox.ViewModel
{
    public class CursorStatisticsViewModel: INotifyPropertyChanged
    {
        #region Construction
        /// <summary>
        /// Rejects a null chart before any property is set, so the hooks that run during
        /// construction always find Chart assigned.
        /// </summary>
        public CursorStatisticsViewModel(ChartControl chart)
        {
            if(chart == null)
            {
                throw new ArgumentNullException(nameof(chart));
            }

            // Chart has no setter and is assigned only here after the null check, so the Chart?.
            // calls in the hooks never meet null once construction has passed this line.
            this.Chart       = chart;

            // Each brush read from the chart differs from the null field default, so its setter
            // runs the hook and sends the same brush straight back with SetT1Brush and the others.
            this.T1Brush     = chart.GetT1Brush();
            this.T2Brush     = chart.GetT2Brush();
            this.V1Brush     = chart.GetV1Brush();
            this.V2Brush     = chart.GetV2Brush();

            // The cursor bounds have no hooks: they are only stored and announced, and this class
            // does not clamp positions against them.
            this.TMaximum    = chart.GetTMax();
            this.TMinimum    = chart.GetTMin();
            this.VMaximum    = chart.GetVMax();
            this.VMinimum    = chart.GetVMin();
            // A position that is not 0 triggers its hook, which calls SetT1, SetT2, SetV1 or SetV2
            // with the value just read and true. A position of exactly 0 equals the default and is
            // not sent back.
            this.T1Position  = chart.GetT1();
            this.T2Position  = chart.GetT2();
            this.V1Position  = chart.GetV1();

            this.V2Position  = chart.GetV2();

            // False equals the field default, so these setters return early and neither
            // SetValueCursorVisible nor SetTimeCursorVisible is called here. The chart keeps
            // whatever cursor visibility it had.
            this.IsVerticalEnable    = false;
            this.IsHorizontalEnable = false;
            // New collections are not equal to the null fields, so both are assigned and
            // announced. Callers add statistics rows to these collections.
            this.AnalogData         = new ObservableCollection<AnalogStatisticsViewModel>();
            this.DigitalData        = new ObservableCollection<DigitalStatisticsViewModel>();
        }
        #endregion

        #region T1Position property

        private double t1Position;

        /// <summary>
        /// Gets or sets value of show T1 position.
        /// </summary>
        public double T1Position
        {
            get { return this.t1Position; }
            set
            {
                // Compared with exact double equality; any different value, however small the
                // difference, reaches the chart.
                if(this.t1Position == value)
                {
                    return;
                }

                this.t1Position = value;
                this.OnT1PositionChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.T1Position)));
            }
        }

        /// <summary>
        /// Moves the chart's T1 cursor to the new position. Positions set by callers are pushed the
        /// same way as those read in the constructor.
        /// </summary>
        private void OnT1PositionChanged()
        {
            Chart?.SetT1(T1Position, true);
        }

        #endregion

        #region T2Position property

        private double t2Position;

        /// <summary>
        /// Gets or sets value of show T2 position.
        /// </summary>
        public double T2Position
        {
            get { return this.t2Position; }
            set
            {
                if(this.t2Position == value)
                {
                    return;
                }

                this.t2Position = value;
                this.OnT2PositionChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.T2Position)));
            }
        }

        private void OnT2PositionChanged()
        {
            Chart?.SetT2(T2Position, true);
        }
        #endregion

        #region TMaximum property

        private double tMaximum;

        /// <summary>
        /// Gets or sets the maximum of the time cursors.
        /// </summary>
        public double TMaximum
        {
            get { return this.tMaximum; }
            set
            {
                // Only stored and announced; nothing in this class sends the bound to the chart.
                if(this.tMaximum == value)
                {
                    return;
                }

                this.tMaximum = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.TMaximum)));
            }
        }
        #endregion

        #region TMinimum property

        private double tMinimum;

        /// <summary>
        /// Gets or sets the minimum of the time cursors.
        /// </summary>
        public double TMinimum
        {
            get { return this.tMinimum; }
            set
            {
                if(this.tMinimum == value)
                {
                    return;
                }

                this.tMinimum = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.TMinimum)));
            }
        }
        #endregion

        #region V1Position property

        private double v1Position;

        /// <summary>
        /// Gets or sets value of show V1 position.
        /// </summary>
        public double V1Position
        {
            get { return this.v1Position; }
            set
            {
                if(this.v1Position == value)
                {
                    return;
                }

                this.v1Position = value;
                this.OnV1PositionChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.V1Position)));
            }
        }
        /// <summary>
        /// Moves the V1 value cursor on the chart; V2 is handled the same way by
        /// OnV2PositionChanged.
        /// </summary>
        private void OnV1PositionChanged()
        {
            Chart?.SetV1(V1Position, true);
        }
        #endregion

        #region V2Position property

        private double v2Position;

        /// <summary>
        /// Gets or sets value of show V2 position.
        /// </summary>
        public double V2Position
        {
            get { return this.v2Position; }
            set
            {
                if(this.v2Position == value)
                {
                    return;
                }

                this.v2Position = value;
                this.OnV2PositionChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.V2Position)));
            }
        }

        private void OnV2PositionChanged()
        {
            Chart?.SetV2(V2Position, true);
        }
        #endregion

        #region VMaximum property

        private double vMaximum;

        /// <summary>
        /// Gets or sets the maximum of the value cursors.
        /// </summary>
        public double VMaximum
        {
            get { return this.vMaximum; }
            set
            {
                if(this.vMaximum == value)
                {
                    return;
                }

                this.vMaximum = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.VMaximum)));
            }
        }
        #endregion

        #region VMinimum property

        private double vMinimum;

        /// <summary>
        /// Gets or sets the minimum of the value cursors.
        /// </summary>
        public double VMinimum
        {
            get { return this.vMinimum; }
            set
            {
                if(this.vMinimum == value)
                {
                    return;
                }

                this.vMinimum = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.VMinimum)));
            }
        }
        #endregion

        #region T1Brush property

        private Brush t1Brush;

        /// <summary>
        /// Gets or sets the brush of the T1 cursor.
        /// </summary>
        public Brush T1Brush
        {
            get { return this.t1Brush; }
            set
            {
                if(Equals(this.t1Brush, value))
                {
                    return;
                }

                this.t1Brush = value;
                this.OnT1BrushChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.T1Brush)));
            }
        }

        /// <summary>
        /// Recolours the T1 cursor on the chart. The other three brush hooks call SetT2Brush,
        /// SetV1Brush and SetV2Brush in the same way.
        /// </summary>
        private void OnT1BrushChanged()
        {
            Chart?.SetT1Brush(T1Brush);
        }
        #endregion

        #region T2Brush property

        private Brush t2Brush;

        /// <summary>
        /// Gets or sets the brush of the T2 cursor.
        /// </summary>
        public Brush T2Brush
        {
            get { return this.t2Brush; }
            set
            {
                if(Equals(this.t2Brush, value))
                {
                    return;
                }

                this.t2Brush = value;
                this.OnT2BrushChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.T2Brush)));
            }
        }

        private void OnT2BrushChanged()
        {
            Chart?.SetT2Brush(T2Brush);
        }

        #endregion

        #region V1Brush property

        private Brush v1Brush;

        /// <summary>
        /// Gets or sets the brush of the V1 cursor.
        /// </summary>
        public Brush V1Brush
        {
            get { return this.v1Brush; }
            set
            {
                if(Equals(this.v1Brush, value))
                {
                    return;
                }

                this.v1Brush = value;
                this.OnV1BrushChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.V1Brush)));
            }
        }

        private void OnV1BrushChanged()
        {
            Chart?.SetV1Brush(V1Brush);
        }
        #endregion

        #region V2Brush property

        private Brush v2Brush;

        /// <summary>
        /// Gets or sets the brush of the V2 cursor.
        /// </summary>
        public Brush V2Brush
        {
            get { return this.v2Brush; }
            set
            {
                if(Equals(this.v2Brush, value))
                {
                    return;
                }

                this.v2Brush = value;
                this.OnV2BrushChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.V2Brush)));
            }
        }

        private void OnV2BrushChanged()
        {
            Chart?.SetV2Brush(V2Brush);
        }
        #endregion

        #region IsVerticalEnable property

        private bool isVerticalEnable;

        /// <summary>
        /// Gets or sets a value indicating whether the value cursors are shown.
        /// </summary>
        public bool IsVerticalEnable
        {
            get { return this.isVerticalEnable; }
            set
            {
                if(this.isVerticalEnable == value)
                {
                    return;
                }

                // The hook runs after the field is stored, so SetValueCursorVisible receives the
                // new value.
                this.isVerticalEnable = value;
                this.OnIsVerticalEnableChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsVerticalEnable)));
            }
        }

        /// <summary>
        /// Shows or hides the V1/V2 value cursors together through a single chart call.
        /// </summary>
        private void OnIsVerticalEnableChanged()
        {
            Chart?.SetValueCursorVisible(IsVerticalEnable);
        }
        #endregion

        #region IsHorizontalEnable property

        private bool isHorizontalEnable;

        /// <summary>
        /// Gets or sets a value indicating whether the time cursors are shown.
        /// </summary>
        public bool IsHorizontalEnable
        {
            get { return this.isHorizontalEnable; }
            set
            {
                if(this.isHorizontalEnable == value)
                {
                    return;
                }

                this.isHorizontalEnable = value;
                this.OnIsHorizontalEnableChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsHorizontalEnable)));
            }
        }

        /// <summary>
        /// Shows or hides the T1/T2 time cursors together through a single chart call.
        /// </summary>
        private void OnIsHorizontalEnableChanged()
        {
            Chart?.SetTimeCursorVisible(IsHorizontalEnable);
        }
        #endregion

        #region DependentInterval property

        /// <summary>
        /// Only stored and announced; this class neither computes the value nor reads it from the
        /// chart.
        /// </summary>
        private double dependentInterval;

        /// <summary>
        /// Gets or sets value of show Interval between value or time cursor.
        /// </summary>
        public double DependentInterval
        {
            get { return this.dependentInterval; }
            set
            {
                if(this.dependentInterval == value)
                {
                    return;
                }

                this.dependentInterval = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.DependentInterval)));
            }
        }
        #endregion

        #region DependentFrequency property

        /// <summary>
        /// Only stored and announced, like DependentInterval; it is not derived from
        /// DependentInterval here.
        /// </summary>
        private double dependentFrequency;

        /// <summary>
        /// Gets or sets value of show frequency between value or time cursor.
        /// </summary>
        public double DependentFrequency
        {
            get { return this.dependentFrequency; }
            set
            {
                if(this.dependentFrequency == value)
                {
                    return;
                }

                this.dependentFrequency = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.DependentFrequency)));
            }
        }
        #endregion

        #region AnalogData property

        private ObservableCollection<AnalogStatisticsViewModel> analogData;

        /// <summary>
        /// Gets or sets the statistics of the analog channels.
        /// </summary>
        public ObservableCollection<AnalogStatisticsViewModel> AnalogData
        {
            get { return this.analogData; }
            set
            {
                // Compares through the getter, which returns the same field. Replacing the
                // collection raises PropertyChanged, but changes inside it are reported only by
                // the ObservableCollection itself.
                if(Equals(this.AnalogData, value))
                {
                    return;
                }

                this.analogData = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.AnalogData)));
            }
        }
        #endregion

        #region DigitalData property

        private ObservableCollection<DigitalStatisticsViewModel> digitalData;

        /// <summary>
        /// Gets or sets the statistics of the digital channels.
        /// </summary>
        public ObservableCollection<DigitalStatisticsViewModel> DigitalData
        {
            get { return this.digitalData; }
            set
            {
                if(Equals(this.DigitalData, value))
                {
                    return;
                }

                this.digitalData = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.DigitalData)));
            }
        }
        #endregion

        #region Chart property

        /// <summary>
        /// Gets corresponding instance of <see cref="ChartControl"/>.
        /// </summary>
        public ChartControl Chart { get; }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called by each setter after its hook, so handlers see positions and brushes already sent
        /// to the chart.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
