using System;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CyleMex.Blackbox.Models;
using CyleMex.Controls.Chart;
using CyleMex.Resource;
using System.Collections.Specialized;

namespace CyleMex.Blackbox.ViewModel
{
    /// <summary>
    /// Represents a viewmodel for blackbox.
    /// </summary>
    public class BlackboxViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Palette indexed by channel position in the constructor. With eight entries,
        /// analogChannelCount and digitalChannelCount must each be at most 8.
        /// </summary>
        private readonly Color[] channelColors = new Color[]
        {
            Color.FromRgb(231, 76, 60),
            Color.FromRgb(142, 68, 173),
            Color.FromRgb(52, 152, 219),
            Color.FromRgb(22, 160, 133),
            Color.FromRgb(243, 156, 18),
            Colors.Blue,
            Colors.Red,
            Colors.Yellow
        };
        /// <summary>
        /// Initializes a new instance of the <see cref="BlackboxViewModel"/> class.
        /// </summary>
        public BlackboxViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BlackboxViewModel" /> class with specified chart control and data.
        /// </summary>
        /// <param name="chart">Chart control.</param>
        /// <param name="data">Blackbox data.</param>
        /// <param name="analogChannelCount">The count of analog channel of data.</param>
        /// <param name="analogChannels">Analog channels.</param>
        /// <param name="digitalChannelCount">The count of digital channel of data.</param>
        /// <param name="digitalChannels">Digital channels.</param>
        public BlackboxViewModel(ChartControl chart, BlackboxItem data, int analogChannelCount, IEnumerable<ChannelSource> analogChannels, int digitalChannelCount, IEnumerable<ChannelSource> digitalChannels)
            : this(
                chart,
                data.DataSet,
                data.Cycle,
                data.DataCoverMode,
                data.DataCoverModeRemark,
                data.TriggerMode,
                data.TriggerModeRemark,
                data.ErrorCode,
                data.Source,
                data.SourceRemark,
                data.Level,
                data.Edge,
                data.EdgeRemark,
                data.Position,
                analogChannelCount,
                analogChannels,
                digitalChannelCount,
                digitalChannels)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BlackboxViewModel" /> class with specified chart control and data.
        /// </summary>
        /// <param name="chart">Chart control.</param>
        /// <param name="dataSet">Data set.</param>
        /// <param name="cycle">Sample cycle.</param>
        /// <param name="dataCoverMode">timing of sample completion.</param>
        /// <param name="dataCoverModeRemark">Description of <see cref="dataCoverMode"/>.</param>
        /// <param name="triggerMode">Trigger mode.</param>
        /// <param name="errorCode">Obj number of error code.</param>
        /// <param name="triggerModeRemark">Description of <see cref="triggerMode"/>.</param>
        /// <param name="source">Trigger source.</param>
        /// <param name="sourceRemark">Description of <see cref="source"/>.</param>
        /// <param name="level">Trigger level.</param>
        /// <param name="edge">Detecting edge.</param>
        /// <param name="edgeRemark">Description of <see cref="edge"/>.</param>
        /// <param name="position">trigger position.</param>
        /// <param name="analogChannelCount">The count of analog channel of data.</param>
        /// <param name="analogChannels">Analog channels.</param>
        /// <param name="digitalChannelCount">The count of digital channel of data.</param>
        /// <param name="digitalChannels">Digital channels.</param>
        public BlackboxViewModel(
            ChartControl chart,
            int[][] dataSet,
            double cycle,
            int dataCoverMode,
            string dataCoverModeRemark,
            int triggerMode,
            string triggerModeRemark,
            int errorCode,
            int source,
            string sourceRemark,
            int level,
            int edge,
            string edgeRemark,
            int position,
            int analogChannelCount,
            IEnumerable<ChannelSource> analogChannels,
            int digitalChannelCount,
            IEnumerable<ChannelSource> digitalChannels)
        {
            // Only chart and dataSet are checked. The other arguments are taken as given.
            if (chart == null)
            {
                throw new ArgumentNullException("chart");
            }

            if (dataSet == null)
            {
                throw new ArgumentNullException("dataSet");
            }

            this.Chart = chart;
            this.DataSet = dataSet;

            // The trigger mode decides which condition gets the flag. Mode 2 sets it for the
            // sample condition, mode 3 for the trigger condition, and any other mode sets neither.
            this.SampleCondition = new SampleConditionViewModel(
                this,
                cycle,
                dataCoverMode,
                triggerMode,
                errorCode,
                dataCoverModeRemark,
                triggerModeRemark,
                triggerMode == 2,
                position);

            this.TriggerCondition = new TriggerConditionViewModel(
                source,
                level,
                edge,
                triggerMode == 3,
                sourceRemark,
                edgeRemark);

            // The sources are copied into a new collection, and the Null source goes at index 0 so
            // that "no source" is the first choice.
            this.AnalogChannelSources = new ObservableCollection<ChannelSource>(analogChannels);
            this.AnalogChannelSources.Insert(0, ChannelSource.Null);
            this.AnalogChannels = new ObservableCollection<ChannelViewModel>();
            // Hooked before any channel is added, so each Add below also registers the channel
            // with the chart.
            this.AnalogChannels.CollectionChanged += this.AnalogChannelsChanged;

            this.DigitalChannelSources = new ObservableCollection<BitChannelSource>();
            this.DigitalChannelSources.Insert(0, BitChannelSource.Null);

            // Each digital source becomes one bit entry per bit. Names containing DI or DO, in any
            // letter case, give 16 entries and others give 32. For example, sources "DI1" and "X"
            // give 16 + 32 = 48 entries after Null.
            foreach (ChannelSource src in digitalChannels)
            {
                int count = 32;
                if (src.Name.ToUpper().Contains("DI") || src.Name.ToUpper().Contains("DO"))
                {
                    count = 16;
                    for (int i = 0; i < count; i++)
                    {
                        // For DI/DO entries the last argument is one-based (1 to 16). In the loop
                        // below it is zero-based (0 to 31).
                        this.DigitalChannelSources.Add(new BitChannelSource(
                                                           src.Number,
                                                           src.Name,
                                                           src.DigitalBitSupport,
                                                           src.NeedObjDicSupport,
                                                           i,
                                                           i + 1));
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        this.DigitalChannelSources.Add(new BitChannelSource(
                                                           src.Number,
                                                           src.Name,
                                                           src.DigitalBitSupport,
                                                           src.NeedObjDicSupport,
                                                           i,
                                                           i));
                    }
                }
            }

            // Only Add is mirrored for digital channels. Removing one does not remove it from the
            // chart.
            this.DigitalChannels = new ObservableCollection<ChannelViewModel>();
            this.DigitalChannels.CollectionChanged += this.DigitalChannelsChanged;

            // Chart refresh is held off while channels are added and re-enabled afterwards,
            // followed by a single Refresh.
            this.Chart.SetEnableRefresh(false);
            for (int i = 0; i < analogChannelCount; i++)
            {
                // Channel indexes are one-based, and channel i takes palette colour i. The
                // starting range of 50 is one of the ValueRangeCollection steps, so scrolling
                // starts from it.
                this.AnalogChannels.Add(new ChannelViewModel(
                    this,
                    index: i + 1,
                    isSelected: true,
                    source: null,
                    range: 50,
                    offset: 0,
                    color: new SolidColorBrush(this.channelColors[i]),
                    isAnalog: true));
            }

            for (int i = 0; i < digitalChannelCount; i++)
            {
                // Digital traces are stacked in bands of 1.6, with the first channel on top. For a
                // count of 3, the offsets are 3.2, 1.6 and 0.
                this.DigitalChannels.Add(new ChannelViewModel(
                    this,
                    index: i + 1,
                    isSelected: true,
                    source: null,
                    range: 1.6,
                    offset: (digitalChannelCount - i - 1) * 1.6,
                    color: new SolidColorBrush(this.channelColors[i]),
                    isAnalog: false));
            }

            // Requires analogChannelCount of at least 1. AnalogChannel is an auto-property, so
            // this assignment calls no change hook and raises no PropertyChanged.
            this.AnalogChannels[0].Source = this.AnalogChannelSources[0];
            this.AnalogChannel = this.AnalogChannels[0];
            this.Chart.SetHistoryVisible(0, true);
            this.Chart.SetEnableRefresh(true);
            this.Chart.SetLegendVisible(true);
            this.Chart.Refresh();

            this.PointRangeCollection = new ObservableCollection<ValueNameViewModel<double>>();
            // Each entry's label is the point count times cycle. For example, 50 points at a cycle
            // of 0.5 gives "25ms".
            int[] rangePointCollection = new int[] { 1, 2, 5, 10, 20, 50, 100, 200, 500 };
            for (int i = 0; i < rangePointCollection.Length; i++)
            {
                this.PointRangeCollection.Add(new ValueNameViewModel<double>(
                    rangePointCollection[i],
                    this.GetStringWithUnit(rangePointCollection[i], cycle)));
            }

            // Index 5 is the 50-point entry.
            this.PointRange = this.PointRangeCollection[5];

            this.ValueRangeCollection = new ObservableCollection<double>();
            // Values 1, 2 and 5 times each power of ten from 10^0 to 10^8. That is 27 ascending
            // steps, from 1 to 500000000, for ScrollAnalogRange.
            for (int i = 0; i < 9; i++)
            {
                this.ValueRangeCollection.Add(1.0 * Math.Pow(10, i));
                this.ValueRangeCollection.Add(2.0 * Math.Pow(10, i));
                this.ValueRangeCollection.Add(5.0 * Math.Pow(10, i));
            }

            this.PointRange = this.PointRangeCollection[5];
            this.Chart.SetTimeInterval(cycle);
            this.SampleSetupTabText = StringResource.SampleSetupTabText;
            this.SampleSetupText = StringResource.SampleSetupText;
            this.TriggerConditionText = StringResource.TriggerConditionText;
            this.AnalogChannelText = StringResource.AnalogChannelText;
            this.DigitalChannelText = StringResource.DigitalChannelText;
            this.ChannelSetupText = StringResource.ChannelSetupTabText;
            this.ValueScaleChText = StringResource.ValueScaleChText;
            this.TimeRangeText = StringResource.TimeRangeText;
            this.CursorText = StringResource.CursorText;
            this.AutoAdaptText = StringResource.AutoAdaptText;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the Chart with this blackbox data.
        /// </summary>
        public ChartControl Chart { get; set; }

        /// <summary>
        /// Gets or sets the data set.
        /// </summary>
        public int[][] DataSet { get; set; }

        /// <summary>
        /// Gets or sets the sample parameters.
        /// </summary>
        public SampleConditionViewModel SampleCondition { get; set; }

        /// <summary>
        /// Gets or sets the trigger parameters.
        /// </summary>
        public TriggerConditionViewModel TriggerCondition { get; set; }

        /// <summary>
        /// Gets or sets analog channel sources.
        /// </summary>
        public ObservableCollection<ChannelSource> AnalogChannelSources { get; set; }

        /// <summary>
        /// Gets or sets analog channels.
        /// </summary>
        public ObservableCollection<ChannelViewModel> AnalogChannels { get; set; }

        /// <summary>
        /// Gets or sets bit channel sources.
        /// </summary>
        public ObservableCollection<BitChannelSource> DigitalChannelSources { get; set; }

        /// <summary>
        /// Gets or sets digital channels.
        /// </summary>
        public ObservableCollection<ChannelViewModel> DigitalChannels { get; set; }

        /// <summary>
        /// Gets or sets a collection point range that the chart displays.
        /// </summary>
        public ObservableCollection<ValueNameViewModel<double>> PointRangeCollection { get; set; }

        /// <summary>
        /// Gets or sets a collection value range that the chart displays.
        /// </summary>
        public ObservableCollection<double> ValueRangeCollection { get; set; }

        /// <summary>
        /// Gets or sets analog channel.
        /// </summary>
        public ChannelViewModel AnalogChannel { get; set; }

        /// <summary>
        /// Gets or sets point range.
        /// </summary>
        public ValueNameViewModel<double> PointRange { get; set; }

        /// <summary>
        /// Gets or sets the text of sample setup tab.
        /// </summary>
        public string SampleSetupTabText { get; set; }

        /// <summary>
        /// Gets or sets the text of sample setup.
        /// </summary>
        public string SampleSetupText { get; set; }

        /// <summary>
        /// Gets or sets the text of trigger condition.
        /// </summary>
        public string TriggerConditionText { get; set; }

        /// <summary>
        /// Gets or sets the text of analog channel.
        /// </summary>
        public string AnalogChannelText { get; set; }

        /// <summary>
        /// Gets or sets the text of digital channel.
        /// </summary>
        public string DigitalChannelText { get; set; }

        /// <summary>
        /// Gets or sets the text of channel setup.
        /// </summary>
        public string ChannelSetupText { get; set; }

        /// <summary>
        /// Gets or sets the text of value scale.
        /// </summary>
        public string ValueScaleChText { get; set; }

        /// <summary>
        /// Gets or sets the text of time range.
        /// </summary>
        public string TimeRangeText { get; set; }

        /// <summary>
        /// Gets or sets the text of cursor.
        /// </summary>
        public string CursorText { get; set; }

        /// <summary>
        /// Gets or sets the text of Auto-Adapt command.
        /// </summary>
        public string AutoAdaptText { get; set; }

        /// <summary>
        /// Raises when analog channel changed.
        /// </summary>
        protected virtual void OnAnalogChannelChanged()
        {
            // The scale shown follows the selected channel's Index.
            this.Chart.SetScaleChannel(this.AnalogChannel.Index);
            this.Chart.Refresh(ChartRefreshOperation.Refresh);
        }

        /// <summary>
        /// Raises when point change rang changed.
        /// </summary>
        protected virtual void OnPointRangeChanged()
        {
            this.Chart.SetPointRange(this.PointRange.Value);
            this.Chart.Refresh(ChartRefreshOperation.Refresh);
        }

        /// <summary>
        /// Only Add and Remove reach the chart. Replace, Move and Reset leave the chart's channels
        /// unchanged.
        /// </summary>
        private void AnalogChannelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ChannelViewModel item in e.NewItems)
                    {
                        this.Chart.AddAnalogChannel(item.Index, item.Range, item.Offset, item.Color, false);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ChannelViewModel item in e.OldItems)
                    {
                        this.Chart.RemoveAnalogChannel(item.Index);
                    }

                    break;
            }
        }

        private void DigitalChannelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ChannelViewModel item in e.NewItems)
                    {
                        this.Chart.AddDigitalChannel(item.Index, item.Range, item.Offset, item.Color);
                    }

                    break;
            }
        }

        /// <summary>
        /// Moves current analog range.
        /// </summary>
        /// <param name="indexDelta">The amount to move index.</param>
        public void ScrollAnalogRange(int indexDelta)
        {
            // Exact double match. A range not in the list, such as a typed 30, gives -1, and the
            // range then jumps to the first step, 1, whatever the delta. Otherwise the index is
            // clamped to the list, so 50 with +1 gives 100, and 500000000 with +1 stays put.
            int index = this.ValueRangeCollection.IndexOf(this.AnalogChannel.Range);
            if (index >= 0)
            {
                index += indexDelta;
                if (index < 0)
                {
                    index = 0;
                }
                else
                {
                    index = Math.Min(index, this.ValueRangeCollection.Count - 1);
                }
            }
            else
            {
                index = 0;
            }

            this.AnalogChannel.Range = this.ValueRangeCollection[index];
        }

        /// <summary>
        /// Moves current point range.
        /// </summary>
        /// <param name="indexDelta">The amount to move index.</param>
        public void ScrollPointRange(int indexDelta)
        {
            // Same rule for the point range: an entry not in the collection resets it to the first
            // entry, 1 point.
            int index = this.PointRangeCollection.IndexOf(this.PointRange);
            if (index >= 0)
            {
                index += indexDelta;
                if (index < 0)
                {
                    index = 0;
                }
                else
                {
                    index = Math.Min(index, this.PointRangeCollection.Count - 1);
                }
            }
            else
            {
                index = 0;
            }

            this.PointRange = this.PointRangeCollection[index];
        }

        /// <summary>
        /// Moves current analog channel.
        /// </summary>
        /// <param name="indexDelta">The amount to move index.</param>
        public void ScrollAnalogChannel(int indexDelta)
        {
            // Same rule for channels: a current channel not in AnalogChannels resets it to the
            // first one.
            int index = this.AnalogChannels.IndexOf(this.AnalogChannel);
            if (index >= 0)
            {
                index += indexDelta;
                if (index < 0)
                {
                    index = 0;
                }
                else
                {
                    index = Math.Min(index, this.AnalogChannels.Count - 1);
                }
            }
            else
            {
                index = 0;
            }

            this.AnalogChannel = this.AnalogChannels[index];
        }
        
        /// <summary>
        /// The product is formatted as milliseconds, so cycle is taken as milliseconds per point.
        /// 200 × 2 gives "400ms", and 500 × 2 gives 1000, shown as "1s". Numbers use the current
        /// culture.
        /// </summary>
        private string GetStringWithUnit(double rangePoint, double sampleRating)
        {
            double value = rangePoint * sampleRating;
            if (value < 1000.0)
            {
                return string.Format("{0}ms", value);
            }
            else
            {
                return string.Format("{0}s", value / 1000.0);
            }
        }
    }
}
