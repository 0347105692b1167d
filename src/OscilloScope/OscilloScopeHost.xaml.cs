/*
 * Hosts the oscilloscope for one drive client. Setting DriverInfo clears the chart and makes a new
 * MainViewModel the DataContext; setting DbModel rebuilds it from a saved file in read-only mode.
 * StartSample hands this host to the view model's ScopeService. Single values arriving through
 * AddPoint are buffered in two ChannelCache instances, which a 50 ms background timer drains onto
 * the chart. Whole frames from AddPoints are marshalled to the UI thread and added as a new
 * history. Histories shift to higher indexes as new ones arrive, up to
 * ChartChannel.HistoryCountMax.
 */
using CyleMex.Controls;
using CyleMex.Controls.Chart;
using CyleMex.Input;
using CyleMex.OscilloScope.Common;
using CyleMex.OscilloScope.DataBase;
using CyleMex.OscilloScope.Model;
using CyleMex.Resource;
using CyleMex.Wave;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CyleMex.OscilloScope
{
    /// <summary>
    /// The scope's view: builds the scope for a drive and samples through its client.
    /// </summary>
    public partial class OscilloScopeHost : UserControl, IOscilloScopeHost
    {
        private readonly IOscilloScopeClient client;
        /// <summary>
        /// Holds values from AddPoint per channel index until DrainCache moves them to the chart.
        /// Analog and digital values are kept apart because chart.AddPoint takes that flag.
        /// </summary>
        private readonly ChannelCache analogCache = new ChannelCache();
        private readonly ChannelCache digitalCache = new ChannelCache();
        private readonly DispatcherTimer drainTimer;
        /// <summary>
        /// Replaced on every StartSample; StopSample cancels the most recent one and does nothing
        /// when none was made.
        /// </summary>
        private CancellationTokenSource cancellation;
        private DriverInfo driverInfo;
        private DbModel dbModel;
        private MainViewModel viewModel;
        /// <summary>
        /// Null until the chart raises Loaded.
        /// </summary>
        private CursorStatisticsViewModel cursorViewModel;

        public OscilloScopeHost(IOscilloScopeClient client)
        {
            // Command texts are set before InitializeComponent builds the controls that show them.
            InitializeLanguage();
            InitializeComponent();
            this.client = client;
            // IsRamLocked opens the mutex by this name, so the name must be set before any sample
            // starts.
            MainViewModel.MutexName = MainViewModel.MUTEX_Ramlock4000;
            drainTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Background, (s, e) => DrainCache(), Dispatcher);
            // This DispatcherTimer constructor starts the timer, so it is stopped at once; it is
            // started by StartSample and stopped by StopSample.
            drainTimer.Stop();
            // Setting DriverInfo builds the first MainViewModel, so viewModel is set before any
            // command or chart handler below can run.
            DriverInfo = new DriverInfo();

            // Toggles between stopping and starting, and is disabled while a file is shown
            // read-only.
            CommandBindings.Add(new CommandBinding(Command.Sample, (s, e) => { if (viewModel.IsRunning) StopSample(); else StartSample(); }, (s, e) => e.CanExecute = !viewModel.IsReadOnly));
            CommandBindings.Add(new CommandBinding(Command.Reset, (s, e) => viewModel.ResetSampleCondition(), CanEdit));
            CommandBindings.Add(new CommandBinding(Command.Clear, (s, e) => { viewModel.ClearHistoryItem(); viewModel.IsCSVExportEnable = false; }, (s, e) => e.CanExecute = viewModel.CanEdit));
            CommandBindings.Add(new CommandBinding(Command.Adapt, (s, e) => Adapt()));
            CommandBindings.Add(new CommandBinding(Command.UpdateSampleConfig, (s, e) => viewModel.UpdateSampleConfig(), CanEditSampleConfig));
            CommandBindings.Add(new CommandBinding(Command.CreateSampleConfig, OnCreateSampleConfig, CanEdit));
            // The config at index 0 cannot be deleted, and deletion falls back to it.
            CommandBindings.Add(new CommandBinding(Command.DeleteSampleConfig, OnDeleteSampleConfig, (s, e) => e.CanExecute = viewModel.CanEdit && viewModel.SelectedSampleConfigIndex > 0));
            CommandBindings.Add(new CommandBinding(Command.RefreshSampleConfig, (s, e) => viewModel.RefreshSampleConfigNames()));
            CommandBindings.Add(new CommandBinding(Command.ResetSampleConfig, (s, e) => viewModel.RefreshSampleConfigViewModel(), CanEditSampleConfig));
            CommandBindings.Add(new CommandBinding(Command.ExportCSVFile, OnExportCSVFile, (s, e) => e.CanExecute = viewModel.IsCSVExportEnable));
            CommandBindings.Add(new CommandBinding(Command.PickColor, OnPickColor, CanEdit));
            CommandBindings.Add(new CommandBinding(Command.Cursor, OnCursor));
            chart.Loaded += OnChartLoaded;
            chart.CursorChanged += OnCursorChanged;
            // Keeps the current analog channel when none has the chart's selected index.
            chart.SelectionChanged += (s, e) => viewModel.AnalogChannel = viewModel.AnalogChannels.FirstOrDefault(c => c.Index == chart.GetSelectedChannelIndex()) ?? viewModel.AnalogChannel;
            PreviewKeyDown += OnPreviewKeyDown;
        }

        public IntPtr ParentWindow { get; set; }

        public string ConnectString { get; set; }

        public string MultiLangDbPostfix { get; set; }

        public DriverInfo DriverInfo
        {
            get { return driverInfo; }
            set
            {
                // The old view model's channels are removed from the chart before the new view
                // model is built, so a drive with fewer channels leaves none behind. On the first
                // call there is no view model and nothing to clear.
                driverInfo = value;
                if (viewModel != null)
                {
                    foreach (var channel in viewModel.DigitalChannels)
                    {
                        chart.RemoveDigitalChannel(channel.Index);
                    }
                    chart.ClearAnalogChannel();
                    chart.Clear();
                }
                // Each set makes a fresh OscilloScopeInternal and SampleConfigManager for the new
                // driver info, and the previous view model and its state are dropped.
                viewModel = new MainViewModel(chart, new OscilloScopeInternal(value, client), new SampleConfigManager(), value);
                viewModel.Initialize();
                viewModel.EnableRefreshHistory = true;
                DataContext = viewModel;
            }
        }

        public DbModel DbModel
        {
            get { return dbModel; }
            set
            {
                dbModel = value;
                ShowDbModel(value);
            }
        }

        public void InitializeLanguage()
        {
            Command.Sample.Text = StringResource.SampleText;
            Command.Cursor.Text = StringResource.CursorText;
            Command.Adapt.Text = StringResource.AutoAdaptText;
            Command.Reset.Text = StringResource.ResetSampleSetupText;
            Command.Clear.Text = StringResource.ClearText;
            Command.UpdateSampleConfig.Text = StringResource.UpdateConfig;
            Command.ResetSampleConfig.Text = StringResource.ResetConfig;
            Command.CreateSampleConfig.Text = StringResource.New;
            Command.DeleteSampleConfig.Text = StringResource.DeleteText;
            Command.ExportCSVFile.Text = StringResource.ExportCSVFile;
        }

        public void StartSample()
        {
            // When another holder owns the RAM mutex, sampling is refused with a warning and
            // nothing else changes.
            if (IsRamLocked())
            {
                ShowWarning(StringResource.RamMutexTip);
                return;
            }

            // A new token per run means cancelling one run does not affect the next.
            cancellation = new CancellationTokenSource();
            viewModel.IsRunning = true;
            viewModel.SampleProgress = 0;
            viewModel.ProgressVisible = true;
            var progress = new Progress<double>(p => viewModel.SampleProgress = p);
            // Every mode but SingleFrameWithHighPrecision streams points. The caches are keyed to
            // the current channels, and an empty history is opened at index 0 for DrainCache to
            // append to. Point tracing is switched on and the drain timer started.
            if (viewModel.SampleModel.SelectedSampleMode != SampleMode.SingleFrameWithHighPrecision)
            {
                analogCache.SetChannels(viewModel.AnalogChannels.Select(c => c.Index));
                digitalCache.SetChannels(viewModel.DigitalChannels.Select(c => c.Index));
                AddHistory(viewModel.AnalogChannels.ToDictionary(c => c.Index, c => new List<int>()),
                    viewModel.DigitalChannels.ToDictionary(c => c.Index, c => new List<int>()));
                chart.SetPointTrace(true);
                drainTimer.Start();
            }
            viewModel.ScopeService.Sample(this, viewModel.AnalogChannels, viewModel.DigitalChannels, viewModel.TriggerSetup,
                viewModel.SampleModel, progress, cancellation.Token);
        }

        public void StopSample()
        {
            // The UI work is queued on the dispatcher, so StopSample can be called from any
            // thread. The final DrainCache moves any points still in the caches before tracing
            // stops, and export is enabled only when a history exists.
            cancellation?.Cancel();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                drainTimer.Stop();
                DrainCache();
                chart.SetPointTrace(false);
                viewModel.IsCSVExportEnable = viewModel.SampleHistory.Count > 0;
                viewModel.ProgressVisible = false;
                viewModel.IsRunning = false;
            }));
        }

        public void AddPoints(Dictionary<int, List<int>> analogDatas, Dictionary<int, List<int>> digitalDatas)
        {
            // Each call adds the frame as a new history at index 0 on the UI thread. It then
            // either just refreshes or fits the time axis, depending on DisableAutoAdapt.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                AddHistory(analogDatas, digitalDatas);
                if (viewModel.DisableAutoAdapt)
                {
                    chart.Refresh(ChartRefreshOperation.Refresh);
                }
                else
                {
                    Adapt();
                }
                viewModel.IsCSVExportEnable = true;
                viewModel.ProgressVisible = false;
                // Running stays set only when continuous sampling is both chosen and enabled;
                // otherwise one frame ends the run.
                if (!(viewModel.SampleModel.Continuous && viewModel.SampleModel.IsContinuousEnable))
                {
                    viewModel.IsRunning = false;
                }
            }));
        }

        /// <summary>
        /// Only buffers the value; it reaches the chart at the next DrainCache, from the timer or
        /// from StopSample.
        /// </summary>
        public void AddPoint(int index, int value, bool isAnalog = true)
        {
            (isAnalog ? analogCache : digitalCache).Add(index, value);
        }

        public void ShowWarning(string message)
        {
            Win32MessageBox.Show(ParentWindow, message, StringResource.WarningText, MessageBoxButton.OK, MessageBoxImage.Warning, StringResource.LangId);
        }

        private static bool IsRamLocked()
        {
            Mutex mutex;
            // No mutex by that name means nothing holds the RAM lock. Otherwise WaitOne(0) tries
            // to take the mutex without waiting, and failure means another owner holds it.
            // Success, including taking over an abandoned mutex, is released at once and reported
            // as free.
            if (!Mutex.TryOpenExisting(MainViewModel.MutexName, out mutex))
            {
                return false;
            }
            using (mutex)
            {
                try
                {
                    if (!mutex.WaitOne(0))
                    {
                        return true;
                    }
                }
                catch (AbandonedMutexException)
                {
                }
                mutex.ReleaseMutex();
                return false;
            }
        }

        private void DrainCache()
        {
            // Empties each current channel's queue in full, then refreshes the chart once rather
            // than per point. Values cached for other channel indexes stay in the caches.
            int value;
            foreach (var channel in viewModel.AnalogChannels)
            {
                while (analogCache.Remove(channel.Index, out value))
                {
                    chart.AddPoint(channel.Index, value, true);
                }
            }
            foreach (var channel in viewModel.DigitalChannels)
            {
                while (digitalCache.Remove(channel.Index, out value))
                {
                    chart.AddPoint(channel.Index, value, false);
                }
            }
            chart.Refresh();
        }

        /// <summary>
        /// Adds a history to the chart at index 0 and shifts the older ones, as ChartChannel does.
        /// </summary>
        private void AddHistory(Dictionary<int, List<int>> analogDatas, Dictionary<int, List<int>> digitalDatas)
        {
            // The data goes to the chart first; the history list is then brought into line with
            // the chart's shifted indexes.
            foreach (var item in analogDatas)
            {
                chart.AddPoints(item.Key, item.Value, true);
            }
            foreach (var item in digitalDatas)
            {
                chart.AddPoints(item.Key, item.Value, false);
            }

            // Walks backwards so RemoveAt does not skip items. Each index moves up by one, and any
            // entry that would reach HistoryCountMax is dropped: with a maximum of 5, index 4
            // would become 5 and is removed.
            for (int i = viewModel.SampleHistory.Count - 1; i >= 0; i--)
            {
                if (viewModel.SampleHistory[i].Index + 1 >= ChartChannel.HistoryCountMax)
                {
                    viewModel.SampleHistory.RemoveAt(i);
                }
                else
                {
                    viewModel.SampleHistory[i].Index++;
                }
            }
            viewModel.EnableRefreshHistory = false;
            // The new history is shown alongside the others. SetHistoryVisible then pushes every
            // entry's visibility to the chart while EnableRefreshHistory is off.
            viewModel.SampleHistory.Insert(0, new SampleHistoryViewModel(viewModel, true, 0, DateTime.Now, string.Empty));
            SetHistoryVisible();
            viewModel.EnableRefreshHistory = true;
        }

        private void SetHistoryVisible()
        {
            foreach (var history in viewModel.SampleHistory)
            {
                chart.SetHistoryVisible(history.Index, history.Visible);
            }
        }

        private void Adapt()
        {
            chart.FitX();
            chart.Refresh(ChartRefreshOperation.Refresh);
        }

        private void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            // Edit commands are disabled while a file is shown read-only.
            e.CanExecute = viewModel.CanEdit && !viewModel.IsReadOnly;
        }

        private void CanEditSampleConfig(object sender, CanExecuteRoutedEventArgs e)
        {
            // Requires a selected config, that is, an index of 0 or more.
            e.CanExecute = viewModel.CanEdit && viewModel.SelectedSampleConfigIndex >= 0;
        }

        private void OnCreateSampleConfig(object sender, ExecutedRoutedEventArgs e)
        {
            // The name comes as the command parameter and is trimmed. A missing or blank name is
            // ignored silently, and a name equal to an existing one, compared exactly, shows a
            // warning.
            var name = (e.Parameter as string)?.Trim();
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (viewModel.SampleConfigNames.Any(n => n.Name == name))
            {
                Win32MessageBox.Show(ParentWindow, StringResource.NameRepeatTips, StringResource.Tips, MessageBoxButton.OK, MessageBoxImage.Warning, StringResource.LangId);
                return;
            }
            // The new config is sized from the quick config's channel counts and filled with the
            // current editor values. It is appended, saved with the whole list for this drive
            // series and bus type, then selected as the last entry.
            var config = new SampleConfig(name, SampleConfig.QuickConfig.AnalogConfig.Count, SampleConfig.QuickConfig.DigitalConfig.Count);
            viewModel.SaveSampleConfigViewModel(config);
            viewModel.AddSampleConfig(config);
            viewModel.ConfigManager.Save(viewModel.SampleConfigList, driverInfo.DriverSeries, driverInfo.BusType);
            viewModel.SelectedSampleConfigIndex = viewModel.SampleConfigList.Count - 1;
        }

        private void OnDeleteSampleConfig(object sender, ExecutedRoutedEventArgs e)
        {
            // Deletes the selected config, saves the list and selects index 0, which the command's
            // CanExecute keeps from being deleted.
            viewModel.DeleteSampleConfig(viewModel.SampleConfigList[viewModel.SelectedSampleConfigIndex]);
            viewModel.ConfigManager.Save(viewModel.SampleConfigList, driverInfo.DriverSeries, driverInfo.BusType);
            viewModel.SelectedSampleConfigIndex = 0;
        }

        private void OnExportCSVFile(object sender, ExecutedRoutedEventArgs e)
        {
            // The file format follows the current sample mode.
            var adapter = DbAdapterFactory.Create(viewModel.SampleModel.SelectedSampleMode);
            var dialog = new SaveFileDialog { Title = StringResource.SaveFile, Filter = adapter.Description + "|*." + adapter.Extension, DefaultExt = adapter.Extension };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var db = new DbModel
            {
                DriverName = driverInfo.DriverName,
                DriverCode = driverInfo.DriverCode,
                MainVersion = driverInfo.MainVersion,
                FirmwareVersion = driverInfo.FirmwareVersion,
                CoprocessorVersion = driverInfo.CoprocessorVersion,
                CpldFpgaVersion = driverInfo.CpldFpgaVersion,
                HardwareVersion = driverInfo.HardwareVersion,
                SampleMode = viewModel.SampleModel.SelectedSampleMode,
                SampleInterval = viewModel.SampleModel.SelectedSampleRating,
                TriggerInfo = viewModel.TriggerSetup.ToTriggerInfo(),
                SupportPositionTrigger = driverInfo.SupportPositionTrigger,
                AnalogSampleInfos = viewModel.AnalogChannels.Select(c => c.ToSampleInfo()).ToList(),
                DigitalSampleInfos = viewModel.DigitalChannels.Select(c => c.ToSampleInfo()).ToList(),
                HistoryInfos = viewModel.SampleHistory.Select(h => new Tuple<int, DateTime>(h.Index, h.Time)).ToList(),
            };
            // Each channel gets one DataInfo mapping every history index to that channel's data
            // for that history, the shape ShowDbModel reads back through AddFileHistory.
            foreach (var channel in viewModel.AnalogChannels)
            {
                db.AnalogDataInfos[channel.Index] = new DataInfo(channel.Index, viewModel.SampleHistory.ToDictionary(h => h.Index, h => chart.GetAnalogData(channel.Index, h.Index)));
            }
            foreach (var channel in viewModel.DigitalChannels)
            {
                db.DigitalDataInfos[channel.Index] = new DataInfo(channel.Index, viewModel.SampleHistory.ToDictionary(h => h.Index, h => chart.GetDigitalData(channel.Index, h.Index)));
            }
            adapter.Path = dialog.FileName;
            adapter.Save(db);
        }

        private void OnPickColor(object sender, ExecutedRoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.ColorDialog())
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                // The colour is written as #RRGGBB in hex, dropping alpha: red 255, green 128,
                // blue 0 gives #FF8000. A parameter that is neither channel view model is ignored.
                var color = string.Format("#{0:X2}{1:X2}{2:X2}", dialog.Color.R, dialog.Color.G, dialog.Color.B);
                var analog = e.Parameter as AnalogChannelViewModel;
                if (analog != null)
                {
                    analog.Color = color;
                }
                var digital = e.Parameter as DigitalChannelViewModel;
                if (digital != null)
                {
                    digital.Color = color;
                }
            }
        }

        private void OnChartLoaded(object sender, RoutedEventArgs e)
        {
            cursorViewModel = new CursorStatisticsViewModel(chart);
            cursorPanel.DataContext = cursorViewModel;
            chart.SetZoomEnable(true);
        }

        private void OnCursorChanged(object sender, EventArgs e)
        {
            if (cursorViewModel != null)
            {
                CursorStatistics.Fill(cursorViewModel, viewModel);
            }
        }

        private void OnCursor(object sender, ExecutedRoutedEventArgs e)
        {
            bool visible = cursorPanel.Visibility != Visibility.Visible;
            cursorPanel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            cursorViewModel.IsHorizontalEnable = visible;
            cursorViewModel.IsVerticalEnable = visible;
            chart.SetZoomModifier(visible ? ModifierKeys.Alt : ModifierKeys.None);
            OnCursorChanged(chart, EventArgs.Empty);
        }

        private void OnDeleteHistoryClick(object sender, RoutedEventArgs e)
        {
            viewModel.DeleteHistoryItem();
            viewModel.IsCSVExportEnable = viewModel.SampleHistory.Count > 0;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ScrollKeys.Handle(e, viewModel.ScrollAnalogRange, viewModel.ScrollPointRange, viewModel.ScrollAnalogChannel);
        }

        private void ShowDbModel(DbModel db)
        {
            // The driver info is rebuilt from the file. The axis count is the highest axis number
            // among the samples, and at least 1: axes 1, 2 and 2 give 2, and no samples give 1.
            // Channel counts and functions come from the sample lists, and trigger support comes
            // from the saved trigger.
            var info = new DriverInfo
            {
                DriverName = db.DriverName,
                DriverCode = db.DriverCode,
                MainVersion = db.MainVersion,
                FirmwareVersion = db.FirmwareVersion,
                CoprocessorVersion = db.CoprocessorVersion,
                CpldFpgaVersion = db.CpldFpgaVersion,
                HardwareVersion = db.HardwareVersion,
                AxisCount = Math.Max(1, db.AnalogSampleInfos.Concat(db.DigitalSampleInfos).Select(s => s.Axis).DefaultIfEmpty(1).Max()),
                SupportAnalogChannelCount = db.AnalogSampleInfos.Count,
                SupportDigitalChannelCount = db.DigitalSampleInfos.Count,
                SupportPositionTrigger = db.SupportPositionTrigger,
                SupportChannelTrigger = db.TriggerInfo.TriggerSource0.Value == TriggerViewModel.ChannelTriggerSource.Value,
                AnalogChannelFunctions = db.AnalogSampleInfos.Select(s => new AnalogChannelFunction((ushort)s.FunctionNumber, s.FunctionName, s.FunctionClass, s.FunctionType, s.Scale)).ToList(),
                DigitalChannelFunctions = db.DigitalSampleInfos.Select(s => new DigitalChannelFunction((ushort)s.FunctionNumber, s.FunctionName, s.FunctionType)).ToList(),
                TriggerSources = new List<TriggerSource> { db.TriggerInfo.TriggerSource1 },
                TriggerModes = new List<TriggerMode> { db.TriggerInfo.TriggerMode },
                AxisGroups = new List<Tuple<int, int>>(),
            };
            for (int axis = 0; axis < info.AxisCount; axis++)
            {
                info.AxisGroups.Add(new Tuple<int, int>(0, axis));
            }
            // Setting DriverInfo builds a new view model from this info, so vm below is that new
            // one.
            DriverInfo = info;

            var vm = viewModel;
            vm.IsReadOnly = true;
            vm.IsSampleConfigVisible = false;
            vm.SampleModel.SelectedSampleMode = db.SampleMode;
            vm.SampleModel.SelectedSampleRating = db.SampleInterval;

            var trigger = vm.TriggerSetup;
            // Each saved choice is taken only if the new view model offers it; otherwise its
            // default stays.
            trigger.SelectedTriggerSource0 = trigger.TriggerSources0.FirstOrDefault(s => s.Value == db.TriggerInfo.TriggerSource0.Value) ?? trigger.SelectedTriggerSource0;
            trigger.SelectedTriggerSource1 = trigger.TriggerSources1.FirstOrDefault(s => s.Value == db.TriggerInfo.TriggerSource1.Value) ?? trigger.SelectedTriggerSource1;
            trigger.SelectedTriggerMode = trigger.TriggerModes.FirstOrDefault(m => m.Value == db.TriggerInfo.TriggerMode.Value) ?? trigger.SelectedTriggerMode;
            trigger.TriggerThreshold = db.TriggerInfo.TriggerThreshold;
            trigger.Position = db.TriggerInfo.Position;

            // Chart refresh is off while the file's channels and histories load and comes back on
            // at the end. Adapt is then queued at ContextIdle, so it runs after work of higher
            // priority such as layout and rendering.
            chart.SetEnableRefresh(false);
            for (int i = 0; i < db.AnalogSampleInfos.Count; i++)
            {
                var sample = db.AnalogSampleInfos[i];
                // Channels are paired with the file's sample infos by position. The saved axis is
                // 1-based, and SelectedAxisIndex is 0-based.
                var channel = vm.AnalogChannels[i];
                channel.SelectedAxisIndex = sample.Axis - 1;
                channel.Is32Bit = sample.Is32Bit;
                channel.SelectedChannelFunction = channel.ChannelFunctions.FirstOrDefault(f => f.Number == sample.FunctionNumber && f.FullName == sample.FunctionName) ?? channel.SelectedChannelFunction;
                chart.SetAnalogScale(channel.Index, sample.Scale);
            }
            for (int i = 0; i < db.DigitalSampleInfos.Count; i++)
            {
                var sample = db.DigitalSampleInfos[i];
                var channel = vm.DigitalChannels[i];
                channel.SelectedAxisIndex = sample.Axis - 1;
                channel.SelectedChannelFunction = channel.ChannelFunctions.FirstOrDefault(f => f.Number == sample.FunctionNumber && f.Name == sample.FunctionName) ?? channel.SelectedChannelFunction;
            }

            // Histories are added from the last to the first because each chart.AddPoints call
            // places data at history 0 and shifts the rest. With three histories, the one at list
            // index 2 goes in first, and the one at index 0 ends up at chart history 0.
            for (int h = db.HistoryInfos.Count - 1; h >= 0; h--)
            {
                var key = db.HistoryInfos[h].Item1;
                AddFileHistory(db.AnalogSampleInfos, db.AnalogDataInfos, vm.AnalogChannels.Select(c => c.Index).ToList(), key, true);
                AddFileHistory(db.DigitalSampleInfos, db.DigitalDataInfos, vm.DigitalChannels.Select(c => c.Index).ToList(), key, false);
            }
            vm.EnableRefreshHistory = false;
            for (int h = 0; h < db.HistoryInfos.Count; h++)
            {
                // Only the first history starts visible. Entries are numbered by their position in
                // the file's list, matching the order the chart received them in.
                vm.SampleHistory.Add(new SampleHistoryViewModel(vm, h == 0, h, db.HistoryInfos[h].Item2, string.Empty));
            }
            SetHistoryVisible();
            vm.EnableRefreshHistory = true;
            vm.IsCSVExportEnable = db.HistoryInfos.Count > 0;
            chart.SetEnableRefresh(true);
            Dispatcher.BeginInvoke(new Action(Adapt), DispatcherPriority.ContextIdle);
        }

        private void AddFileHistory(List<SampleInfo> samples, Dictionary<int, DataInfo> datas, List<int> channelIndexes, int historyKey, bool isAnalog)
        {
            for (int i = 0; i < samples.Count; i++)
            {
                DataInfo data;
                List<int> values = null;
                // A channel with no saved data, or none for this history, still gets an empty
                // list, so every channel gains a history and the indexes stay aligned across
                // channels.
                if (datas.TryGetValue(samples[i].Index, out data))
                {
                    data.Data.TryGetValue(historyKey, out values);
                }
                chart.AddPoints(channelIndexes[i], values ?? new List<int>(), isAnalog);
            }
        }
    }
}
