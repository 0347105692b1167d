/*
 * Holds the display settings of one chart channel and applies each change to the parent's chart at
 * once. Every property setter does nothing when the value is unchanged. Otherwise it stores the
 * value, runs an On…Changed hook that calls the matching parent.Chart method and refreshes the
 * chart, and then raises PropertyChanged, so listeners hear of a change only after the chart has
 * it. The hooks branch on IsAnalog to pick analog or digital chart calls. Source changes also
 * reload the channel's samples from parent.DataSet.
 */
using CyleMex.Blackbox.Models;
using CyleMex.Controls.Chart;
using CyleMex.Resource;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace CyleMex.Blackbox.ViewModel
{
    public class ChannelViewModel : INotifyPropertyChanged
    {
        #region Construction
        /// <summary>
        /// Leaves parent unassigned and every field at its default value; the hooks below all read
        /// parent.Chart.
        /// </summary>
        public ChannelViewModel()
        {
        }

        /// <summary>
        /// The setters below run their hooks as they are assigned, so the assignment order matters:
        /// parent first, then IsAnalog, then Index, and only then the properties whose hooks call
        /// the chart.
        /// </summary>
        public ChannelViewModel(
            BlackboxViewModel parent, int index, bool isSelected, ChannelSource source,
            double range, double offset, Brush color, bool isAnalog)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            // Must come before any setter, since the hooks dereference parent.
            this.parent = parent;

            // Assigned first so the hooks run by the later setters take the right analog or
            // digital branch.
            this.IsAnalog = isAnalog;
            this.Index      = index;
            // A value equal to the field default returns early in its setter, and its hook does
            // not run. For example, isSelected false makes no SetAnalogVisible or
            // SetDigitalVisible call, and range 0 skips the clamp to 1 in OnRangeChanged.
            this.IsSelected = isSelected;
            this.Source     = source;
            this.Range      = range;
            this.Offset     = offset;
            this.Color      = color;

            // Label texts come from the string resources and are not pushed to the chart.
            this.ScaleText = global::CyleMex.Resource.StringResource.ScaleText;
            this.OffsetText = global::CyleMex.Resource.StringResource.OffsetText;
        }
        #endregion

        #region Index property

        private int index;

        /// <summary>
        /// Gets or sets the channel index.
        /// </summary>
        public int Index
        {
            get { return this.index; }
            set
            {
                if (this.index == value)
                {
                    return;
                }

                this.index = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Index)));
            }
        }
        #endregion

        #region IsSelected property

        private bool isSelected;

        /// <summary>
        /// Gets or sets a value whether this channel is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected == value)
                {
                    return;
                }

                this.isSelected = value;
                this.OnIsSelectedChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsSelected)));
            }
        }

        /// <summary>
        /// Shows or hides this channel's trace at Index on the analog or digital side, then
        /// refreshes the chart.
        /// </summary>
        protected virtual void OnIsSelectedChanged()
        {
            if (IsAnalog)
                parent.Chart.SetAnalogVisible(Index, IsSelected);
            else
                parent.Chart.SetDigitalVisible(Index, IsSelected);
            parent.Chart.Refresh(ChartRefreshOperation.Refresh);
        }
        #endregion

        #region Source property

        private ChannelSource source;

        /// <summary>
        /// Gets or sets the <see cref="ChannelSource"/> of this channel.
        /// </summary>
        public ChannelSource Source
        {
            get { return this.source; }
            set
            {
                if (Equals(this.source, value))
                {
                    return;
                }

                this.source = value;
                this.OnSourceChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Source)));
            }
        }

        /// <summary>
        /// Rebuilds the channel's legend and points from the new Source. The Null source removes
        /// the legend and points. Any other source adds a legend and removes points before adding
        /// the new sample list. Every path that reaches the chart ends with one Refresh.
        /// </summary>
        protected virtual void OnSourceChanged()
        {

            // Leaves the chart untouched when DataSet has fewer entries than Index.
            if (parent.DataSet.Length < Index)
            {
                return;
            }

            if (IsAnalog)
            {
              // Analog channels take the raw samples at DataSet[Source.Number] and label the
              // legend with Source.Name.
              if(Source==ChannelSource.Null)
                {

                    parent.Chart.RemoveLegend(Index,true);
                    parent.Chart.RemovePoints(Index, 0,IsAnalog);
                }
              else
                {
                    // The row is chosen by Source.Number, not by this channel's Index.
                    int[] sourceData = parent.DataSet[Source.Number];
                    parent.Chart.AddLegend(Index, "", Source.Name, IsAnalog, false);
                    parent.Chart.RemovePoints(Index, 0,IsAnalog);

                    parent.Chart.AddPoints(Index, sourceData.ToList(), IsAnalog);
                }
            }
            else
            {
                // A source that is not a BitChannelSource becomes null here and is then compared
                // against BitChannelSource.Null.
                BitChannelSource realSource = Source as BitChannelSource;
                if (realSource == BitChannelSource.Null)
                {
                    parent.Chart.RemoveLegend(Index, IsAnalog);
                    parent.Chart.RemovePoints(Index, 0,IsAnalog);
                }
                else
                {
                    // Turns each sample into 0 or 1 by testing one bit. For BitIndex 3 the mask is
                    // 8, so sample 13 (binary 1101) yields 1 and sample 5 (0101) yields 0. C# uses
                    // only the low five bits of an int shift count, so BitIndex 33 gives mask 2.
                    int mask = 1 << realSource.BitIndex;
                    IEnumerable<int> data = parent.DataSet[realSource.Number].Select(s=> ((s & mask) != 0 ? 1 : 0));
                    // Digital legends use Source.ToString(), while analog legends use Source.Name.
                    parent.Chart.AddLegend(Index, "", Source.ToString(), IsAnalog, false);
                    parent.Chart.RemovePoints(Index, 0,IsAnalog);

                    parent.Chart.AddPoints(Index, data.ToList(), IsAnalog);
                }
            }
            parent.Chart.Refresh(ChartRefreshOperation.Refresh);
        }
        #endregion

        #region Range property

        private double range;

        /// <summary>
        /// Gets or sets the range of this channel.
        /// </summary>
        public double Range
        {
            get { return this.range; }
            set
            {
                if (this.range == value)
                {
                    return;
                }

                this.range = value;
                this.OnRangeChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Range)));
            }
        }

        /// <summary>
        /// Digital channels keep the stored range but send nothing to the chart.
        /// </summary>
        protected virtual void OnRangeChanged()
        {
            if (IsAnalog == false)
            {
                return;
            }

            // Clamping assigns through the setter, which runs this hook again. For Range = -5, the
            // inner call stores 1, sends SetAnalogRange(Index, 1) with a refresh and raises
            // PropertyChanged. The outer call then sends 1 and refreshes again, and its setter
            // raises PropertyChanged a second time.
            if (Range > int.MaxValue)
            {
                Range = int.MaxValue;
            }

            else if (Range <= 0)
            {
                // Zero and negative ranges become 1. NaN fails both comparisons and is passed
                // through unchanged.
                Range = 1;
            }

            parent.Chart.SetAnalogRange(Index, Range);
            parent.Chart.Refresh(ChartRefreshOperation.Refresh);
        }

        #endregion

        #region Offset property

        private double offset;

        /// <summary>
        /// Gets or sets the offset of this channel.
        /// </summary>
        public double Offset
        {
            get { return this.offset; }
            set
            {
                if (this.offset == value)
                {
                    return;
                }

                this.offset = value;
                this.OnOffsetChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Offset)));
            }
        }

        protected virtual void OnOffsetChanged()
        {
            if (IsAnalog == false)
            {
                return;
            }

            // Keeps the offset within int bounds through the same re-entrant setter path as Range.
            // Zero and negative offsets are allowed.
            if (Offset > int.MaxValue)
            {
                Offset = int.MaxValue;
            }

            else if (Offset < int.MinValue)
            {
                Offset = int.MinValue;
            }

            parent.Chart.SetAnalogOffset(Index, Offset);
            parent.Chart.Refresh(ChartRefreshOperation.Refresh);
        }
        #endregion

        #region Color property

        private Brush color;

        /// <summary>
        /// Gets or sets the color of this channel.
        /// </summary>
        public Brush Color
        {
            get { return this.color; }
            set
            {
                if (Equals(this.color, value))
                {
                    return;
                }

                this.color = value;
                this.OnColorChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Color)));
            }
        }

        /// <summary>
        /// Sends the brush to the analog or digital side of the chart by IsAnalog. The static
        /// Equals in the setter treats two nulls as equal.
        /// </summary>
        protected virtual void OnColorChanged()
        {
            if (IsAnalog)
            {
                parent.Chart.SetAnalogBrush(Index, Color);
            }
            else
            {
                parent.Chart.SetDigitalBrush(Index, Color);
            }

            parent.Chart.Refresh(ChartRefreshOperation.Refresh);
         }
        #endregion

        #region IsAnalog property

        private bool isAnalog;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ChannelViewModel"/> is analog.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is analog; otherwise, <c>false</c>.
        /// </value>
        public bool IsAnalog
        {
            get { return this.isAnalog; }
            // Has no hook, so changing it after construction sends nothing to the chart; only
            // later hooks take the other branch.
            set
            {
                if (this.isAnalog == value)
                {
                    return;
                }

                this.isAnalog = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsAnalog)));
            }
        }
        #endregion

        #region ScaleText property

        private string scaleText;

        /// <summary>
        /// Gets or sets the label text of the scale.
        /// </summary>
        public string ScaleText
        {
            get { return this.scaleText; }
            set
            {
                if (string.Equals(this.scaleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.scaleText = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ScaleText)));
            }
        }
        #endregion

        #region OffsetText property

        private string offsetText;

        /// <summary>
        /// Gets or sets the label text of the offset.
        /// </summary>
        public string OffsetText
        {
            get { return this.offsetText; }
            set
            {
                if (string.Equals(this.offsetText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.offsetText = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.OffsetText)));
            }
        }
        #endregion

        /// <summary>
        /// The owning view model; its Chart and DataSet are used by every hook.
        /// </summary>
        private readonly BlackboxViewModel parent;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by each setter after its hook, so handlers see the chart already updated.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
