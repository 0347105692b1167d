/*
 * Builds and drives the oscilloscope's main view model. The constructor turns the driver's
 * capabilities into axes, analog and digital channel view models, trigger setup and version
 * strings. Channels added to the two channel collections are mirrored into the chart through
 * collection-changed handlers. The scroll methods step the current channel, range or time span by
 * a delta clamped to the list ends. Change hooks woven by PropertyChanged.Fody push selections
 * into the chart and spread editability and axis choices to the channels. Sample configurations
 * live in a list whose entry 0 is the quick config, and Initialize must run before any config
 * member.
 */
using CyleMex.Controls.Chart;
using CyleMex.Resource;
using CyleMex.Wave;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace CyleMex.OscilloScope.Model
{
    public partial class MainViewModel
    {
        /// <summary>
        /// Leaves Chart, the collections and the sub view models unset. OnSelectedTimeRangeItem
        /// returns early on a null Chart, but most other members dereference these directly.
        /// </summary>
        public MainViewModel() { }

        /// <summary>
        /// Forwards each capability of info to the full constructor. info's members are read before
        /// any null check runs, so info must not be null here.
        /// </summary>
        public MainViewModel(ChartControl chart, OscilloScopeInternal scopeService,
            SampleConfigManager sampleConfigManager,DriverInfo info):
            this(chart, scopeService,sampleConfigManager, info, info.AxisCount, info.SingleSamplingRate,
            info.SupportContinueSample,
            info.SupportChannelTrigger, info.SupportPositionTrigger, info.TriggerSources, info.TriggerModes,
            info.AnalogChannelFunctions, info.SupportAnalogChannelCount, info.DigitalChannelFunctions,
            info.SupportDigitalChannelCount,info.AxisGroups)
        {

        }

        /// <summary>
        /// Order matters here: the collection-changed handlers are attached before the channels are
        /// added, so each added channel is also created in the chart.
        /// </summary>
        public MainViewModel(ChartControl chart, OscilloScopeInternal scopeService,
            SampleConfigManager sampleConfigManager,
            DriverInfo info,
            int axisCount, double singleSampleRating, bool supportContinueSample,
            bool supportChannelTrigger, bool supportPositionTrigger,
            IEnumerable<TriggerSource> triggerSources, IEnumerable<TriggerMode> triggerModes,
            IEnumerable<AnalogChannelFunction> analogChannelFunctions, int supportAnalogChannelCount,
            IEnumerable<DigitalChannelFunction> digitalChannelFunctions, int supportDigitalChannelCount,List<Tuple<int,int>> groups)
        {
            // Only chart and scopeService are checked. info is dereferenced for the version
            // strings at the end and groups is enumerated, so both must also be non-null.
            if (chart == null)
                throw new ArgumentNullException("chart");

            if (scopeService == null)
                throw new ArgumentNullException("scopeService");

            Chart = chart;
            ScopeService = scopeService;
            this.sampleConfigManager = sampleConfigManager;
            Info = info;
            // Collects (group key, zero-based axis) pairs into key → axis list, keeping
            // duplicates. For example, (0,0),(0,1),(1,2) gives {0:[0,1], 1:[2]}, which
            // GetGroupIndex searches later.
            axisGroups = new Dictionary<int, List<int>>();
            foreach(Tuple<int,int> group in groups)
            {
                if (axisGroups.ContainsKey(group.Item1))
                {
                    axisGroups[group.Item1].Add(group.Item2);
                }
                else
                {
                    axisGroups.Add(group.Item1, new List<int>());
                    axisGroups[group.Item1].Add(group.Item2);
                }
            }
            AnalogChannels = new ObservableCollection<AnalogChannelViewModel>();
            DigitalChannels = new ObservableCollection<DigitalChannelViewModel>();
            SampleHistory = new ObservableCollection<SampleHistoryViewModel>();
            TimeRangeItems = new ObservableCollection<ValueNameViewModel<double>>();

            // The sample model gets a back reference to this view model.
            SampleModel = new SampleViewModel(this, supportContinueSample, singleSampleRating);
            // Axes are numbered from 1, and each colour is axisColors[t-1] written as "#" plus six
            // hex digits. axisCount therefore cannot exceed the length of axisColors without an
            // index error.
            var axes = new ObservableCollection<AxisViewModel>(
                Enumerable.Range(1, axisCount).Select(t => new AxisViewModel(t, String.Format("#{0:X6}",axisColors[t-1]), false)));

            // One instance is shared by every analog channel as its list of selectable ranges, and
            // ScrollAnalogRange and SetChannelRange step through it by index.
            var ranges = new ObservableCollection<double>
                             {.5, 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 100000, 1000000};

            // Kept as the full catalogue that GetGroupFunctions filters by axis group.
            functions = new ObservableCollection<AnalogChannelFunction>(analogChannelFunctions);
            Axes = axes;
            // With the handler attached first, each Add below calls Chart.AddAnalogChannel using
            // the Range, Offset and Color set in the initializer.
            AnalogChannels.CollectionChanged += AnalogChannelsChanged;
            // Channel i takes analogColors[i], so the supported count must stay within that
            // table's length.
            for (int i = 0; i < supportAnalogChannelCount; ++i)
            {
                AnalogChannels.Add(new AnalogChannelViewModel(this)
                                       {
                                           IsSelected = true,
                                           Is32Bit = true,
                                           Index = i + 1,
                                           Axes = axes,
                                           Color =
                                               "#" + analogColors[i].ToString("X6"),
                                           AvailableRanges = ranges
                                       });
                // The axis is chosen only after the channel is already in the collection and the
                // chart.
                AnalogChannels[i].SelectedAxisIndex = 0;
                AnalogChannels[i].RefreshChannelFunctions();
            }

            var dfuncs =
                new ObservableCollection<DigitalChannelFunction>(digitalChannelFunctions);
            // Besides creating each digital trace in the chart, this handler subscribes to the
            // channel's AxisChanged.
            DigitalChannels.CollectionChanged += DigitalChannelChanged;
            for (int i = 0; i < supportDigitalChannelCount; ++i)
            {
                DigitalChannels.Add(new DigitalChannelViewModel(this)
                                        {
                                            IsSelected = true,
                                            Index = i + 1,
                                            Axes = axes,
                                            ChannelFunctions = dfuncs,
                                            Color =
                                                "#" +
                                                digitalColors[i].ToString("X6"),
                                            Range = 2,
                                            Offset = (supportDigitalChannelCount -
                                                      1 - i)*2
                                        });
                DigitalChannels[i].SelectedAxisIndex = 0;
            }

            DigitalFunctions = dfuncs;

            // This is null when no analog channels are supported. OnAnalogChannelChanged and
            // ScrollAnalogRange dereference it without a check.
            AnalogChannel = AnalogChannels.FirstOrDefault();
            DisableAutoAdapt = false;
            TriggerSetup = new TriggerViewModel(this,
                                                axisCount, triggerSources, triggerModes,
                                                supportChannelTrigger,
                                                supportPositionTrigger);

            SampleSetupTabText = StringResource.SampleSetupTabText;
            SampleSetupText = StringResource.SampleSetupText;
            TriggerConditionText = StringResource.TriggerConditionText;
            AnalogChannelText = StringResource.AnalogChannelText;
            DigitalChannelText = StringResource.DigitalChannelText;
            ChannelSetupTabText = StringResource.ChannelSetupTabText;
            HistorySampleTabText = StringResource.HistorySampleText;
            OverlapHistoryText = StringResource.OverlapScopeText;
            ClearText = StringResource.ClearText;
            DeleteText = StringResource.DeleteText; 
            YScaleSelectionText = StringResource.ValueScaleChText;
            TimeScaleSelectionText = StringResource.TimeRangeText;
            SampleText = StringResource.SampleText;
            CursorText = StringResource.CursorText;
            ResetSampleSetupText = StringResource.ResetSampleSetupText;
            AutoAdaptText = StringResource.AutoAdaptText;
            KeepCurrentScaleText = StringResource.KeepChannelScaleText;

            SampleConfiguration = StringResource.SampleConfiguration;
            Settings = StringResource.Settings;
            Comment = StringResource.Comment;
            RemarkText = StringResource.RemarkText;
            // Starting at -1 means the first config selection does not save the quick config over
            // itself.
            _preSelectedSampleConfigIndex = -1;
            IsSampleConfigVisible = true;
            // The global axis selector is enabled only when there is more than one axis.
            IsGlobalSelectAxisEnable = axisCount > 1;

            SampleVersion = new SampleVersionViewModel();
            SampleVersion.MainVersionString = info.MainVersion;
            SampleVersion.SoftwareVersionString = VersionConverter.GetSoftwareVersionString(info.FirmwareVersion);
            SampleVersion.HardwareVersionString = VersionConverter.GetHardwareVersionString(info.HardwareVersion);
            SampleVersion.ProtocolVersionString = VersionConverter.GetProtocolVersionString(info.CoprocessorVersion);
            SampleVersion.CpldVersionString = VersionConverter.GetCpldVersionString(info.CpldFpgaVersion);
        }

        public event EventHandler<ChannelColorChangedEventArgs> ChannelColorChanged;

        public void RaiseChannelColorChanged(ChannelColorChangedEventArgs args)
        {
            // With no subscribers the event is skipped instead of invoking a null delegate.
            if (ChannelColorChanged == null)
                return;

            ChannelColorChanged(this, args);
        }

        /// <summary>
        /// channelIndex is zero-based, and only its upper bound is checked. A current range missing
        /// from the list snaps to the first entry. Otherwise the position moves by the delta and is
        /// clamped: range 5 (position 3) with delta -5 gives 0, i.e. 0.5.
        /// </summary>
        [Obsolete]
        public void SetChannelRange(int channelIndex, int rangeIndexDelta)
        {
            if (channelIndex >= AnalogChannels.Count)
                return;

            var channel = AnalogChannels[channelIndex];
            var rangeIndex = channel.AvailableRanges.IndexOf(channel.Range);
            if (rangeIndex == -1)
            {
                channel.Range = channel.AvailableRanges[0];
                return;
            }

            rangeIndex += rangeIndexDelta;
            if (rangeIndex < 0)
                rangeIndex = 0;
            else
                rangeIndex = Math.Min(rangeIndex, channel.AvailableRanges.Count - 1);
            channel.Range = channel.AvailableRanges[rangeIndex];
        }

        /// <summary>
        /// Needs at least six entries in TimeRangeItems, so InitTimeRanges must run first. Position
        /// 5 is the span 50 in the list InitTimeRanges builds.
        /// </summary>
        public void InitTimeRange()
        {
            SelectedTimeRangeItem = this.TimeRangeItems[5];
            this.Chart.SetPointRange(SelectedTimeRangeItem.Value);
            this.Chart.SetTimeInterval(SampleModel.SelectedSampleRating);
        }

        /// <summary>
        /// Sets the same range and offset on every analog channel and also pushes them straight to
        /// the chart, keyed by each channel's 1-based Index.
        /// </summary>
        public void InitChannelConfig(double range, double offset)
        {
            foreach (var channel in AnalogChannels)
            {
                channel.Range = range;
                channel.Offset = offset;
                Chart.SetAnalogRange(channel.Index, range);
                Chart.SetAnalogOffset(channel.Index, offset);
            }
        }

        /// <summary>
        /// Fody calls this after AnalogChannel changes. The chart's value scale follows the new
        /// channel, and a redraw is forced only while not sampling.
        /// </summary>
        protected virtual void OnAnalogChannelChanged()
        {
            Chart.SetScaleChannel(AnalogChannel.Index);
            AnalogChannel.EnableShowTick = true;

            if (!IsRunning)
                Chart.Refresh(ChartRefreshOperation.Refresh);
        }

        /// <summary>
        /// Called through the OnChangedMethod attribute on SelectedTimeRangeItem. The point range
        /// and sample interval are always set together so the time axis stays consistent.
        /// </summary>
        private void OnSelectedTimeRangeItem()
        {
            if (Chart == null)
                return;
            if (SelectedTimeRangeItem == null)
                return;
            Chart.SetPointRange(SelectedTimeRangeItem.Value);
            Chart.SetTimeInterval(SampleModel.SelectedSampleRating);

            if (!IsRunning)
                Chart.Refresh(ChartRefreshOperation.Refresh);
        }

        /// <summary>
        /// Moves the current channel's range along AvailableRanges and clamps at the ends. From 10
        /// (position 4), delta +20 gives position 17, the last entry. A range not in the list
        /// resets to the first entry.
        /// </summary>
        public void ScrollAnalogRange(int indexDelta)
        {
            var curIndex = AnalogChannel.AvailableRanges.IndexOf(AnalogChannel.Range);
            if (curIndex >= 0)
            {
                curIndex += indexDelta;
                if (curIndex < 0)
                    curIndex = 0;
                else
                    curIndex = Math.Min(curIndex, AnalogChannel.AvailableRanges.Count - 1);
            }
            else
            {
                curIndex = 0;
            }

            AnalogChannel.Range = AnalogChannel.AvailableRanges[curIndex];
        }

        /// <summary>
        /// Same clamped stepping over TimeRangeItems. Assigning SelectedTimeRangeItem then reaches
        /// the chart through OnSelectedTimeRangeItem.
        /// </summary>
        public void ScrollPointRange(int indexDelta)
        {
            var curIndex = TimeRangeItems.IndexOf(SelectedTimeRangeItem);
            if (curIndex >= 0)
            {
                curIndex += indexDelta;
                if (curIndex < 0)
                    curIndex = 0;
                else
                    curIndex = Math.Min(curIndex, TimeRangeItems.Count - 1);
            }
            else
            {
                curIndex = 0;
            }

            SelectedTimeRangeItem = TimeRangeItems[curIndex];
        }

        /// <summary>
        /// Clamped stepping over AnalogChannels. Assigning AnalogChannel triggers
        /// OnAnalogChannelChanged.
        /// </summary>
        public void ScrollAnalogChannel(int indexDelta)
        {
            var curIndex = AnalogChannels.IndexOf(AnalogChannel);
            if (curIndex >= 0)
            {
                curIndex += indexDelta;
                if (curIndex < 0)
                    curIndex = 0;
                else if (curIndex > AnalogChannels.Count - 1)
                    curIndex = AnalogChannels.Count - 1;
            }
            else
            {
                curIndex = 0;
            }

            AnalogChannel = AnalogChannels[curIndex];
        }

        /// <summary>
        /// Walks backwards so that removing an item does not skip the next one. Each visible
        /// history item's points are removed per channel using its current Index. Renumbering to
        /// 0..n-1 happens only after all chart removals, because the chart is addressed with the
        /// old indices.
        /// </summary>
        public void DeleteHistoryItem()
        {
            SampleHistoryViewModel shvm = null;
            for (int i = SampleHistory.Count - 1; i >= 0; i--)
            {
                shvm = SampleHistory[i];
                if (shvm.Visible)
                {
                    foreach (var ch in AnalogChannels)
                    {
                        this.Chart.RemovePoints(ch.Index, shvm.Index);
                    }
                    foreach (var ch in DigitalChannels)
                    {
                        // The extra false argument marks these points as belonging to a digital
                        // channel rather than an analog one.
                        this.Chart.RemovePoints(ch.Index, shvm.Index, false);
                    }
                    this.Chart.RemoveHistoryVisible(shvm.Index);
                    SampleHistory.Remove(shvm);
                }
            }
            for (int i = 0; i < SampleHistory.Count; i++)
            {
                SampleHistory[i].Index = i;
            }
            this.Chart.Refresh();
        }
        /// <summary>
        /// Drops every history entry and wipes the chart in one step.
        /// </summary>
        public void ClearHistoryItem()
        {
            this.SampleHistory.Clear();
            this.Chart.Clear();
            this.Chart.Refresh();
        }

        /// <summary>
        /// Restores the defaults: high-precision single frame at rating 1, the trigger mode whose
        /// Value is 0, and the first entry of each trigger source list. Both source lists must be
        /// non-empty. Each channel returns to axis 0 with a fixed function number; a number not
        /// offered by the channel leaves its function unchanged.
        /// </summary>
        public void ResetSampleCondition()
        {
            SampleModel.SelectedSampleMode = SampleMode.SingleFrameWithHighPrecision;
            SampleModel.SelectedSampleRating = 1;


            foreach (var triggerMode in TriggerSetup.TriggerModes)
            {
                if (triggerMode.Value == 0)
                {
                    TriggerSetup.SelectedTriggerMode = triggerMode;
                    break;
                }
            }
            TriggerSetup.SelectedTriggerSource0 = TriggerSetup.TriggerSources0[0];
            TriggerSetup.SelectedTriggerSource1 = TriggerSetup.TriggerSources1[0];
            TriggerSetup.TriggerThreshold = 30;
            TriggerSetup.Position = 20;

            foreach (var analogChannel in AnalogChannels)
            {
                analogChannel.SelectedAxisIndex = 0;
                analogChannel.Is32Bit = false;
                if (analogChannel.Index == 1)
                {
                    SetAnalogChannelFunction(analogChannel, 73);
                }
                if (analogChannel.Index == 2)
                {
                    SetAnalogChannelFunction(analogChannel, 3);
                }
                if (analogChannel.Index == 3)
                {
                    SetAnalogChannelFunction(analogChannel, 65);
                }
                if (analogChannel.Index == 4)
                {
                    SetAnalogChannelFunction(analogChannel, 129);
                }
                if (analogChannel.Index == 5)
                {
                    SetAnalogChannelFunction(analogChannel, 5);
                }
                if (analogChannel.Index == 6)
                {
                    SetAnalogChannelFunction(analogChannel, 128);
                }
            }

            foreach (var digitalChannel in DigitalChannels)
            {
                digitalChannel.SelectedAxisIndex = 0;
                SetDigitalChannelFunction(digitalChannel, 0);
            }
        }
        /// <summary>
        /// Rebuilds the nine span choices, labelling each span × sampleRate as a time, then selects
        /// the default span and applies it to the chart.
        /// </summary>
        public void InitTimeRanges(double sampleRate)
        {
            this.TimeRangeItems.Clear();
            int[] timeSpans = { 1, 2, 5, 10, 20, 50, 100, 200, 500 };
            for (int i = 0; i < timeSpans.Length; ++i)
            {
                this.TimeRangeItems.Add(new ValueNameViewModel<double>(timeSpans[i], this.GetStringWithUnit(timeSpans[i], sampleRate)));
            }

            this.ResetDefaultTimeRange();
        }

        /// <summary>
        /// Treats sampleRating as milliseconds per point. For example, 50 × 0.5 = 25 gives "25ms",
        /// and 500 × 4 = 2000 gives "2s".
        /// </summary>
        private string GetStringWithUnit(double rangePoint, double sampleRating)
        {
            double milliseconds = rangePoint * sampleRating;
            return milliseconds < 1000.0 ?
                    string.Format("{0}ms", milliseconds) : string.Format("{0}s", milliseconds / 1000.0);
        }

        /// <summary>
        /// Uses position 5 like InitTimeRange, and calls the hook directly so the chart is updated
        /// even if the same item was already selected.
        /// </summary>
        public void ResetDefaultTimeRange()
        {
            this.SelectedTimeRangeItem = this.TimeRangeItems[5];
            this.OnSelectedTimeRangeItem();
        }

        /// <summary>
        /// Picks the first function with the given number. If none matches, the current selection
        /// stays.
        /// </summary>
        private void SetAnalogChannelFunction(AnalogChannelViewModel vm, int functionNumber)
        {
            foreach (var function in vm.ChannelFunctions)
            {
                if (function.Number == functionNumber)
                {
                    vm.SelectedChannelFunction = function;
                    break;
                }
            }
        }

        private void SetDigitalChannelFunction(DigitalChannelViewModel vm, int functionNumber)
        {
            foreach (var function in vm.ChannelFunctions)
            {
                if (function.Number == functionNumber)
                {
                    vm.SelectedChannelFunction = function;
                    break;
                }
            }
        }

        /// <summary>
        /// ObservableCollection.Clear raises a Reset notification, which neither channel handler
        /// processes, so the chart itself is not touched here.
        /// </summary>
        public void Clear()
        {
            this.SampleModel.SampleModes.Clear();
            this.SampleModel.SampleRatings.Clear();
            this.TriggerSetup.TriggerSources0.Clear();
            this.TriggerSetup.TriggerSources1.Clear();
            this.AnalogChannels.Clear();
            this.DigitalChannels.Clear();
            this.SampleHistory.Clear();
        }

        /// <summary>
        /// Fody hook. Turning overlap off hides every history entry except the first; turning it on
        /// leaves the visibility flags as they are. Both cases redraw.
        /// </summary>
        private void OnHistoryOverlapChanged()
        {
            var value = this.HistoryOverlap;
            if (!value)
            {
                foreach (var item in SampleHistory)
                {
                    item.Visible = value;
                }
                if (SampleHistory.Count > 0)
                {
                    SampleHistory[0].Visible = true;
                }
            }

            Chart.Refresh(ChartRefreshOperation.Refresh);
        }

        /// <summary>
        /// Sampling locks editing. The resulting CanEdit change then runs OnCanEditChanged.
        /// </summary>
        private void OnIsRunningChanged()
        {
            this.CanEdit = !this.IsRunning;
        }

        /// <summary>
        /// Copies the flag to every channel so their controls follow the global state.
        /// </summary>
        private void OnCanEditChanged()
        {
            foreach (var channel in this.AnalogChannels)
                channel.CanEdit = this.CanEdit;

            foreach (var channel in this.DigitalChannels)
                channel.CanEdit = this.CanEdit;
        }

        /// <summary>
        /// Only Add and Remove reach the chart, keyed by the channel's 1-based Index. Reset,
        /// Replace and Move are ignored.
        /// </summary>
        private void AnalogChannelsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (AnalogChannelViewModel item in e.NewItems)
                        this.Chart.AddAnalogChannel(item.Index, item.Range, item.Offset, StringToBrush(item.Color), false);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (AnalogChannelViewModel item in e.OldItems)
                        this.Chart.RemoveAnalogChannel(item.Index);
                    break;
            }
        }

        /// <summary>
        /// Because SelectAxisIndex has DoNotCheckEquality, choosing the same axis again still
        /// reapplies it. The trigger source is taken at the same position, so TriggerSources0 needs
        /// at least as many entries as there are axes.
        /// </summary>
        private void OnSelectAxisIndexChanged()
        {
            var index = this.SelectAxisIndex;
            if (index < 0 || index >= Axes.Count)
                return;

            foreach (var channel in AnalogChannels)
                channel.SelectedAxisIndex = index;

            foreach (var channel in DigitalChannels)
                channel.SelectedAxisIndex = index;
            TriggerSetup.SelectedTriggerSource0 = TriggerSetup.TriggerSources0[index];

        }

        /// <summary>
        /// e.Axis is 1-based while SelectedAxisIndex is 0-based. The sender is skipped because it
        /// already holds the axis.
        /// </summary>
        private void HandleDigitalAxisChanged(object sender, AxisViewModel e)
        {
            if (e.CanSelectAll)
            {
                foreach (var channel in DigitalChannels)
                {
                    if (channel == sender)
                        continue;

                    channel.SelectedAxisIndex = e.Axis -1;
                }
            }
        }

        private void DigitalChannelChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (DigitalChannelViewModel digitalChannel in e.NewItems)
                    {
                        this.Chart.AddDigitalChannel(digitalChannel.Index, digitalChannel.Range, digitalChannel.Offset, StringToBrush(digitalChannel.Color));
                        digitalChannel.AxisChanged += HandleDigitalAxisChanged;
                    }
                    break;
            }
        }

        /// <summary>
        /// Parses the hex text after '#' and splits it with BitConverter. On a little-endian
        /// machine byte 0 is the lowest, so "#FF8000" yields bytes 00,80,FF and
        /// Color.FromRgb(FF,80,00). Text that is not hex throws a FormatException.
        /// </summary>
        public static Brush StringToBrush(string color)
        {
            var bytes = BitConverter.GetBytes(Convert.ToInt32(color.TrimStart('#'), 16));
            if (bytes.Length < 3)
                return Brushes.Black;
            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(bytes[2], bytes[1], bytes[0]));
        }

        /// <summary>
        /// axisIndex is 1-based. The query is deferred, so every enumeration produces fresh copies
        /// and the shared catalogue is never handed out.
        /// </summary>
        public IEnumerable<AnalogChannelFunction> GetGroupFunctions(int axisIndex)
        {
            int groupIndex = GetGroupIndex(axisIndex);
            return functions.Where(x => x.GroupIndex == groupIndex).Select(x => x.Copy());
        }

        /// <summary>
        /// Converts to the zero-based axis used in axisGroups and returns the key of the first
        /// group listing it, or -1. With {0:[0,1], 1:[2]}, axis 2 maps to group 0 and axis 4 maps
        /// to -1.
        /// </summary>
        public int GetGroupIndex(int axisIndex)
        {
            axisIndex--;
            int retValue = -1;
            foreach(KeyValuePair<int, List<int>> item in axisGroups)
            {
                if (item.Value.Contains(axisIndex))
                {
                    retValue = item.Key;
                    break;
                }
            }
            return retValue;
        }

        #region Sample Config

        /// <summary>
        /// Both bounds are inclusive. With an empty list, high is -1 and every value fails.
        /// </summary>
        private bool ValidateRange(int low, int high, int value)
        {
            return value >= low && value <= high;
        }

        /// <summary>
        /// Fody hook. Leaving the quick config (entry 0) first writes the current view state into
        /// it, so its edits survive the switch. Edits made under other entries are not written back
        /// unless UpdateSampleConfig runs. An out-of-range index is ignored.
        /// </summary>
        private void OnSelectedSampleConfigIndexChanged()
        {
            if (ValidateRange(0, this.SampleConfigList.Count - 1, SelectedSampleConfigIndex))
            {
                if (_preSelectedSampleConfigIndex == 0)
                {
                    SaveSampleConfigViewModel(SampleConfigList[0]);
                }
                this.RefreshSampleConfigViewModel();
                _preSelectedSampleConfigIndex = SelectedSampleConfigIndex;
            }
        }

        /// <summary>
        /// The quick config is always entry 0. Moving SelectedSampleConfigIndex from its initial -1
        /// to 0 is a real change, so the hook loads the quick config into the view models.
        /// </summary>
        public void Initialize()
        {
            SampleConfigList = new ObservableCollection<SampleConfig>();
            SampleConfigList.Add(SampleConfig.QuickConfig);
            foreach (var sc in sampleConfigManager.GetSampleConfig(this.Info.DriverSeries, this.Info.BusType))
                this.SampleConfigList.Add(sc);
            this.SampleConfigNames = new ObservableCollection<TextViewModel>(from s in this.SampleConfigList select new TextViewModel(s.Name));
            this.SelectedSampleConfigIndex = 0;
        }

        /// <summary>
        /// SampleConfigNames is kept parallel to SampleConfigList by position.
        /// </summary>
        public void AddSampleConfig(SampleConfig sc)
        {
            this.SampleConfigList.Add(sc);
            this.SampleConfigNames.Add(new TextViewModel(sc.Name));
        }

        /// <summary>
        /// Removes the same position from both lists. A config not in the list is ignored.
        /// </summary>
        public void DeleteSampleConfig(SampleConfig sc)
        {
            var index = this.SampleConfigList.IndexOf(sc);
            if (index < 0) return;
            this.SampleConfigList.RemoveAt(index);
            this.SampleConfigNames.RemoveAt(index);
        }

        /// <summary>
        /// Writes the current view state into the selected config and then persists the whole list
        /// for this driver series and bus type. The selected index must be valid.
        /// </summary>
        public void UpdateSampleConfig()
        {
            SaveSampleConfigViewModel(this.SampleConfigList[this.SelectedSampleConfigIndex]);
            ConfigManager.Save(this.SampleConfigList, this.Info.DriverSeries, this.Info.BusType);
        }

        /// <summary>
        /// Resyncs names by position and reuses the existing TextViewModel objects. For example, 5
        /// configs with 3 names renames 3 and adds 2, while 2 configs with 4 names renames 2 and
        /// removes positions 3 and 2 from the end.
        /// </summary>
        public void RefreshSampleConfigNames()
        {
            if(SampleConfigList.Count >= SampleConfigNames.Count)
            {
                for (int i = 0; i < SampleConfigNames.Count; i++)
                {
                    SampleConfigNames[i].Name = SampleConfigList[i].Name;
                }
                for (int i = SampleConfigNames.Count; i < SampleConfigList.Count; i++)
                {
                    SampleConfigNames.Add(new TextViewModel(SampleConfigList[i].Name));
                }
            }
            else
            {
                for (int i = 0; i < SampleConfigList.Count; i++)
                {
                    SampleConfigNames[i].Name = SampleConfigList[i].Name;
                }
                for (int i = SampleConfigNames.Count; i > SampleConfigList.Count; i--)
                {
                    SampleConfigNames.RemoveAt(i - 1);
                }
            }
        }

        /// <summary>
        /// The sample interval is stored as a position in SampleRatings, which is -1 if the rating
        /// is absent. Axes are stored 1-based, and channels beyond the config's arrays are skipped.
        /// </summary>
        public void SaveSampleConfigViewModel(SampleConfig config)
        {
            config.SampleMode = (int)SampleModel.SelectedSampleMode;
            config.SampleInteval = SampleModel.SampleRatings.IndexOf(SampleModel.SelectedSampleRating);
            config.TriggerSource = TriggerSetup.SelectedTriggerSource0.Value;
            config.TriggerCondition = TriggerSetup.SelectedTriggerSource1.Value;
            config.TriggerMode = TriggerSetup.SelectedTriggerMode.Value;
            config.TriggerThreshold = TriggerSetup.TriggerThreshold;
            config.TriggerPostion = TriggerSetup.Position;

            foreach (var vm in AnalogChannels)
            {
                var index = vm.Index - 1;
                if (config.AnalogConfig.Count > index)
                {
                    config.AnalogConfig[index].Axis = vm.SelectedAxisIndex + 1;
                    config.AnalogConfig[index].Is32Bit = vm.Is32Bit;
                    config.AnalogConfig[index].Function = vm.SelectedChannelFunction.Number;
                }
            }

            foreach (var vm in DigitalChannels)
            {
                var index = vm.Index - 1;
                if (config.DigitalConfig.Count > index)
                {
                    config.DigitalConfig[index].Axis = vm.SelectedAxisIndex + 1;
                    config.DigitalConfig[index].Function = vm.SelectedChannelFunction.Number;
                }
            }
        }

        /// <summary>
        /// The inverse of SaveSampleConfigViewModel, using the current SelectedSampleConfigIndex,
        /// which must be valid. A trigger value with no match leaves that selection unchanged.
        /// </summary>
        public void RefreshSampleConfigViewModel()
        {
            var sc = SampleConfigList[SelectedSampleConfigIndex];
            this.SampleModel.SelectedSampleMode = (SampleMode)sc.SampleMode;

            var rating = 0.0;
            // An interval outside SampleRatings falls back to the first rating, or 0 when the list
            // is empty.
            if (sc.SampleInteval < 0 || sc.SampleInteval >= SampleModel.SampleRatings.Count) rating = SampleModel.SampleRatings.FirstOrDefault();
            else
            {
                rating = this.SampleModel.SampleRatings[sc.SampleInteval];
            }
            this.SampleModel.SelectedSampleRating = rating;

            for (int i = 0; i < TriggerSetup.TriggerSources0.Count; i++)
            {
                if (TriggerSetup.TriggerSources0[i].Value == sc.TriggerSource)
                {
                    this.TriggerSetup.SelectedTriggerSource0 = TriggerSetup.TriggerSources0[i];
                    break;
                }
            }

            for (int i = 0; i < TriggerSetup.TriggerSources1.Count; i++)
            {
                if (TriggerSetup.TriggerSources1[i].Value == sc.TriggerCondition)
                {
                    this.TriggerSetup.SelectedTriggerSource1 = TriggerSetup.TriggerSources1[i];
                    break;
                }
            }

            for (int i = 0; i < TriggerSetup.TriggerModes.Count; i++)
            {
                if (TriggerSetup.TriggerModes[i].Value == sc.TriggerMode)
                {
                    this.TriggerSetup.SelectedTriggerMode = TriggerSetup.TriggerModes[i];
                    break;
                }
            }

            this.TriggerSetup.TriggerThreshold = sc.TriggerThreshold;
            // The stored position is narrowed to ushort, so values outside 0..65535 wrap.
            this.TriggerSetup.Position = (ushort)(sc.TriggerPostion);
            
            foreach (var vm in AnalogChannels)
            {
                var index = vm.Index - 1;
                if (sc.AnalogConfig.Count > index)
                {
                    vm.SelectedAxisIndex = sc.AnalogConfig[index].Axis - 1;
                    vm.Is32Bit = sc.AnalogConfig[index].Is32Bit;
                    // Starts from the first function so that a stored number the channel no longer
                    // offers still gives a defined selection. ChannelFunctions must be non-empty.
                    vm.SelectedChannelFunction = vm.ChannelFunctions[0];
                    for (int i = 0; i < vm.ChannelFunctions.Count; i++)
                    {
                        if (vm.ChannelFunctions[i].Number == sc.AnalogConfig[index].Function)
                        {
                            vm.SelectedChannelFunction = vm.ChannelFunctions[i];
                            break;
                        }
                    }
                }
                else
                {
                    // A channel without a stored entry gets its first function but keeps its
                    // current axis.
                    vm.SelectedChannelFunction = vm.ChannelFunctions[0];
                }
            }
            
            foreach (var vm in DigitalChannels)
            {
                var index = vm.Index - 1;
                if (sc.DigitalConfig.Count > index)
                {
                    vm.SelectedAxisIndex = sc.DigitalConfig[index].Axis - 1;
                    vm.SelectedChannelFunction = vm.ChannelFunctions[0];
                    for (int i = 0; i < vm.ChannelFunctions.Count; i++)
                    {
                        if (vm.ChannelFunctions[i].Number == sc.DigitalConfig[index].Function)
                        {
                            vm.SelectedChannelFunction = vm.ChannelFunctions[i];
                            break;
                        }
                    }
                }
                else
                {
                    vm.SelectedChannelFunction = vm.ChannelFunctions[0];
                }
            }
        }
       
        #endregion

    }
}
