/*
 * Connects the blackbox chart to the BlackboxViewModel in DataContext and to the cursor panel.
 * After the chart loads, a cursor statistics view model is built on it. Each cursor move then
 * refills the panel through the blackbox overload of CursorStatistics.Fill, a chart selection
 * picks the matching analog channel, and key presses go through ScrollKeys to the view model's
 * three scroll methods.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyleMex.Blackbox.ViewModel;
using CyleMex.Controls;
using CyleMex.Controls.Chart;
using CyleMex.Input;

namespace CyleMex.Blackbox
{
    /// <summary>
    /// The blackbox's view: the chart, the panel of its BlackboxViewModel and the cursor panel.
    /// </summary>
    public partial class BlackboxView : UserControl
    {
        /// <summary>
        /// Null until the chart raises Loaded, which is why OnCursorChanged checks it before
        /// filling the panel.
        /// </summary>
        private CursorStatisticsViewModel cursorViewModel;

        public BlackboxView()
        {
            InitializeComponent();
            chart.Loaded += OnChartLoaded;
            chart.CursorChanged += OnCursorChanged;
            chart.SelectionChanged += OnSelectionChanged;
            CommandBindings.Add(new CommandBinding(Command.Cursor, OnCursor));
            CommandBindings.Add(new CommandBinding(Command.Adapt, (s, e) => { chart.FitX(); chart.Refresh(ChartRefreshOperation.Refresh); }));
            PreviewKeyDown += OnPreviewKeyDown;
        }

        private void OnChartLoaded(object sender, RoutedEventArgs e)
        {
            cursorViewModel = new CursorStatisticsViewModel(chart);
            cursorPanel.DataContext = cursorViewModel;
            chart.SetZoomEnable(true);
        }

        private void OnCursorChanged(object sender, EventArgs e)
        {
            var viewModel = DataContext as BlackboxViewModel;
            if (cursorViewModel != null && viewModel != null)
            {
                OscilloScope.Model.CursorStatistics.Fill(cursorViewModel, viewModel);
            }
        }

        private void OnCursor(object sender, ExecutedRoutedEventArgs e)
        {
            // The panel toggles: any state but Visible becomes Visible and Visible becomes
            // Collapsed. While the panel is shown, zoom only responds with Alt held.
            bool visible = cursorPanel.Visibility != Visibility.Visible;
            cursorPanel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            cursorViewModel.IsHorizontalEnable = visible;
            cursorViewModel.IsVerticalEnable = visible;
            chart.SetZoomModifier(visible ? ModifierKeys.Alt : ModifierKeys.None);
            // Refills the statistics at once, so a newly shown panel has current values before any
            // cursor moves.
            OnCursorChanged(chart, EventArgs.Empty);
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            var viewModel = DataContext as BlackboxViewModel;
            if (viewModel != null)
            {
                // When no channel has the chart's selected index, the current channel is kept
                // instead of being set to null.
                viewModel.AnalogChannel = viewModel.AnalogChannels.FirstOrDefault(c => c.Index == chart.GetSelectedChannelIndex()) ?? viewModel.AnalogChannel;
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = DataContext as BlackboxViewModel;
            if (viewModel != null)
            {
                ScrollKeys.Handle(e, viewModel.ScrollAnalogRange, viewModel.ScrollPointRange, viewModel.ScrollAnalogChannel);
            }
        }
    }
}
