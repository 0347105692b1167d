/*
 * Holds the view model's state: the sample-config bookkeeping, the axis groups, the colour tables
 * and the properties the UI binds to. With PropertyChanged.Fody's
 * [AddINotifyPropertyChangedInterface], auto-properties raise change notifications. Methods named
 * On<Property>Changed in the other part of the class run after the matching property changes.
 * Setting IsRunning, CanEdit, HistoryOverlap, AnalogChannel, SelectAxisIndex or
 * SelectedSampleConfigIndex therefore reaches the chart and channels without explicit calls.
 */
using CyleMex.Controls.Chart;
using CyleMex.Resource;
using CyleMex.Wave;
using PropertyChanged;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace CyleMex.OscilloScope.Model
{
    [AddINotifyPropertyChangedInterface]
    public partial class MainViewModel
    {
        public const string MUTEX_Ramlock4000 = @"{B2775502-23A7-468E-807D-C57119DC0711}";
        public static string MutexName { get; set; }
        #region Sample Config

        /// <summary>
        /// The config index selected before the current one. It is -1 until the first selection,
        /// and 0 means the quick config.
        /// </summary>
        private int _preSelectedSampleConfigIndex;
        private SampleConfigManager sampleConfigManager;

        /// <summary>
        /// Group key → zero-based axis indices, filled by the constructor and searched by
        /// GetGroupIndex.
        /// </summary>
        private Dictionary<int, List<int>> axisGroups;
        /// <summary>
        /// The full analog function catalogue; channels receive copies filtered by group.
        /// </summary>
        private ObservableCollection<AnalogChannelFunction> functions;

        #endregion

        /// <summary>
        /// Indexed by axis number − 1 and by zero-based channel position. Their lengths cap how
        /// many axes and channels the constructor can colour.
        /// </summary>
        private int[] axisColors = { 0, 255, 13382451, 16711731, 6697830, 13421721, 6710886, 13408665 };
        private int[] analogColors = { 16750848, 0, 3394611, 10027059, 3368601, 16711731, 10079334, 13382451, 13421772, 13158, 10040115, 13421568, 6697830, 13421721, 6710886, 13408665 };
        private int[] digitalColors = { 13056, 16711731, 3355545, 13421568, 3368601, 16711731, 10079334, 13382451, 13421772, 13158, 10040115, 13421568, 6697830, 13421721, 6710886, 13408665 };

        public ChartControl Chart { get; set; }

        public OscilloScopeInternal ScopeService { get; set; }

        public ObservableCollection<TextViewModel> SampleConfigNames { get; set; }

        public ObservableCollection<SampleConfig> SampleConfigList { get; set; }

        /// <summary>
        /// Starts at -1 so that Initialize's assignment of 0 counts as a change and fires the
        /// selection hook.
        /// </summary>
        public int SelectedSampleConfigIndex { get; set; } = -1;

        public SampleViewModel SampleModel { get; set; }

        public ObservableCollection<AxisViewModel> Axes { get; }

        /// <summary>
        /// DoNotCheckEquality makes assigning the same index still notify and rerun
        /// OnSelectAxisIndexChanged.
        /// </summary>
        [DoNotCheckEquality]
        public int SelectAxisIndex { get; set; }

        public ObservableCollection<DigitalChannelFunction> DigitalFunctions { get; }

        public ObservableCollection<AnalogChannelViewModel> AnalogChannels { get; set; }

        public ObservableCollection<DigitalChannelViewModel> DigitalChannels { get; set; }

        public TriggerViewModel TriggerSetup { get; set; }

        public ObservableCollection<SampleHistoryViewModel> SampleHistory { get; set; }

        public ObservableCollection<ValueNameViewModel<double>> TimeRangeItems { get; set; }

        /// <summary>
        /// The channel that drives the chart's value scale; changing it runs
        /// OnAnalogChannelChanged.
        /// </summary>
        public AnalogChannelViewModel AnalogChannel { get; set; }

        /// <summary>
        /// The name does not match Fody's On&lt;Property&gt;Changed convention, so the attribute
        /// names the hook explicitly.
        /// </summary>
        [OnChangedMethod(nameof(OnSelectedTimeRangeItem))]
        public ValueNameViewModel<double> SelectedTimeRangeItem { get; set; }

        public bool HistoryOverlap { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsRunning { get; set; }

        /// <summary>
        /// Starts editable and afterwards follows !IsRunning.
        /// </summary>
        public bool CanEdit { get; set; } = true;

        public bool IsGlobalSelectAxisEnable { get; set; }

        public bool IsSampleConfigVisible { get; set; }

        public bool IsParameterEnable { get; set; }

        public bool IsCSVExportEnable { get; set; }

        public bool EnableRefreshHistory { get; set; }

        public DriverInfo Info { get; set; }

        public double SampleProgress { get; set; }

        public bool ProgressVisible { get; set; }

        public string ProgressTips { get; set; }

        public bool TriggerSetupVisible { get; set; }

        public bool VersionVisible { get; set; }

        public bool IsSampleConditionChanged { get; set; }

        public bool DisableAutoAdapt { get; set; }

        /// <summary>
        /// Exposes the manager given to the constructor; UpdateSampleConfig saves through it.
        /// </summary>
        public SampleConfigManager ConfigManager
        {
            get { return sampleConfigManager; }
        }

        public string SampleSetupTabText { get; set; }

        public string SampleSetupText { get; set; }

        public string TriggerConditionText { get; set; }

        public string AnalogChannelText { get; set; }

        public string DigitalChannelText { get; set; }

        public string ChannelSetupTabText { get; set; }

        public string HistorySampleTabText { get; set; }

        public string OverlapHistoryText { get; set; }

        public string ClearText { get; set; }

        public string DeleteText { get; set; }

        public string YScaleSelectionText { get; set; }

        public string TimeScaleSelectionText { get; set; }

        public string SampleText { get; set; }

        public string CursorText { get; set; }

        public string ResetSampleSetupText { get; set; }

        public string AutoAdaptText { get; set; }

        public string KeepCurrentScaleText { get; set; }

        public string SampleConfiguration { get; set; }

        public string Settings { get; set; }

        public string Comment { get; set; }

        public string RemarkText { get; set; }

        public SampleVersionViewModel SampleVersion { get; set; }
    }
}
