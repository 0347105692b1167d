using System;
using System.Windows.Media;
using System.ComponentModel;

using CyleMex.Controls.Chart;
using CyleMex.OscilloScope.Model;
using PropertyChanged;

namespace CyleMex.OscilloScope.Model
{
    /// <summary>
    /// Represents the statistics of an analog channel.
    /// </summary>
    public class AnalogStatisticsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// CursorStatistics fills these values. T1, T2, Max, Min, Mean and EffectiveValue come from
        /// SpanStatistics over the samples between the time cursors, with EffectiveValue taking its
        /// Rms. V1 and V2 are the chart's value-cursor readings for this channel, and VDifference
        /// is V2 minus V1. Brush is taken from the chart channel.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the axis.
        /// </summary>
        /// <value>
        /// The axis.
        /// </value>
        public int Axis { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the t1.
        /// </summary>
        /// <value>
        /// The t1.
        /// </value>
        public double T1 { get; set; }

        /// <summary>
        /// Gets or sets the t2.
        /// </summary>
        /// <value>
        /// The t2.
        /// </value>
        public double T2 { get; set; }

        /// <summary>
        /// Gets or sets the max.
        /// </summary>
        /// <value>
        /// The max.
        /// </value>
        public double Max { get; set; }

        /// <summary>
        /// Gets or sets the min.
        /// </summary>
        /// <value>
        /// The min.
        /// </value>
        public double Min { get; set; }

        /// <summary>
        /// Gets or sets the mean.
        /// </summary>
        /// <value>
        /// The mean.
        /// </value>
        public double Mean { get; set; }

        /// <summary>
        /// Gets or sets the valid value.
        /// </summary>
        /// <value>
        /// The valid value.
        /// </value>
        public double EffectiveValue { get; set; }

        /// <summary>
        /// Gets or sets the v1.
        /// </summary>
        /// <value>
        /// The v1.
        /// </value>
        public double V1 { get; set; }

        /// <summary>
        /// Gets or sets the v2.
        /// </summary>
        /// <value>
        /// The v2.
        /// </value>
        public double V2 { get; set; }

        /// <summary>
        /// Gets or sets the v difference.
        /// </summary>
        /// <value>
        /// The v difference.
        /// </value>
        public double VDifference { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets the brush.
        /// </summary>
        /// <value>
        /// The brush.
        /// </value>
        public Brush Brush { get; set; }
    }
}
