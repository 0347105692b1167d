/*
 * Turns the chart's cursor positions into the rows a cursor panel binds to. Each Fill overload
 * reads the chart held by the cursor view model. It builds one analog row per selected analog
 * channel and one digital row per digital channel, then sets the interval and frequency between
 * the two time cursors. GetAnalogData and GetSpan do the shared work: time cursors become sample
 * indexes by dividing by the chart's sample interval, and SpanStatistics computes the values over
 * that range of one history.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyleMex.Blackbox.ViewModel;
using CyleMex.Controls;
using CyleMex.Controls.Chart;

namespace CyleMex.OscilloScope.Model
{
    /// <summary>
    /// Fills the cursor panel of the scope and of the blackbox on ChartControl.CursorChanged.
    /// </summary>
    public static class CursorStatistics
    {
        public static void Fill(CursorStatisticsViewModel cursor, MainViewModel scope)
        {
            cursor.IsUIChanged = false;
            cursor.UpdateCursorProperty();
            cursor.IsUIChanged = true;

            ChartControl chart = cursor.Chart;
            // Uses the index of the first visible history; when none is visible, FirstOrDefault
            // yields 0, the newest history.
            int history = scope.SampleHistory.Where(h => h.Visible).Select(h => h.Index).FirstOrDefault();
            cursor.AnalogData = GetAnalogData(chart, history, scope.AnalogChannels.Where(c => c.IsSelected).Select(c =>
                new AnalogStatisticsViewModel { Index = c.Index, Axis = c.CurrentAxis, Name = c.SelectedChannelFunction?.FullName }));
            cursor.DigitalData = new ObservableCollection<DigitalStatisticsViewModel>(scope.DigitalChannels.Select(c =>
            {
                // Digital spans pass scale 0, so the factor is 1 and the raw values are kept.
                SpanStatistics span = GetSpan(chart, chart.GetDigitalData(c.Index, history), 0);
                return new DigitalStatisticsViewModel { Index = c.Index, Axis = c.CurrentAxis, Name = c.SelectedChannelFunction?.Name, Brush = MainViewModel.StringToBrush(c.Color), T1 = span.T1, T2 = span.T2 };
            }));
            // The absolute difference makes cursor order irrelevant: T1 at 7 and T2 at 2 give an
            // interval of 5 and a frequency of 1000 / 5 = 200.
            cursor.DependentInterval = Math.Abs(chart.GetT2Value() - chart.GetT1Value());
            cursor.DependentFrequency = 1000 / cursor.DependentInterval;
        }

        public static void Fill(Blackbox.ViewModel.CursorStatisticsViewModel cursor, BlackboxViewModel blackbox)
        {
            ChartControl chart = cursor.Chart;
            cursor.TMaximum = chart.GetTMax();
            cursor.TMinimum = chart.GetTMin();
            cursor.VMaximum = chart.GetVMax();
            cursor.VMinimum = chart.GetVMin();
            cursor.T1Position = chart.GetT1();
            cursor.T2Position = chart.GetT2();
            cursor.V1Position = chart.GetV1();
            cursor.V2Position = chart.GetV2();

            // The blackbox rows always read history 0 and carry no axis.
            cursor.AnalogData = GetAnalogData(chart, 0, blackbox.AnalogChannels.Where(c => c.IsSelected).Select(c =>
                new AnalogStatisticsViewModel { Index = c.Index, Name = c.Source?.Name }));
            cursor.DigitalData = new ObservableCollection<Blackbox.ViewModel.DigitalStatisticsViewModel>(blackbox.DigitalChannels.Select(c =>
            {
                SpanStatistics span = GetSpan(chart, chart.GetDigitalData(c.Index, 0), 0);
                return new Blackbox.ViewModel.DigitalStatisticsViewModel { Index = c.Index, Name = c.Source?.ToString(), T1 = span.T1, T2 = span.T2 };
            }));
            cursor.DependentInterval = Math.Abs(chart.GetT2Value() - chart.GetT1Value());
            cursor.DependentFrequency = 1000 / cursor.DependentInterval;
        }

        private static ObservableCollection<AnalogStatisticsViewModel> GetAnalogData(ChartControl chart, int historyIndex, IEnumerable<AnalogStatisticsViewModel> rows)
        {
            var data = new ObservableCollection<AnalogStatisticsViewModel>(rows);
            foreach (AnalogStatisticsViewModel row in data)
            {
                ChartChannel channel = chart.GetAnalogChannel(row.Index);
                // The channel's scale shifts the decimal point: scale 2 turns a raw 1234 into
                // 12.34.
                SpanStatistics span = GetSpan(chart, channel.GetHistory(historyIndex), channel.Scale);
                row.Brush = channel.Brush;
                row.T1 = span.T1;
                row.T2 = span.T2;
                row.Max = span.Max;
                row.Min = span.Min;
                row.Mean = span.Mean;
                row.EffectiveValue = span.Rms;
                // V1 and V2 come from the chart per channel, not from the span. VDifference is V2
                // minus V1, so it can be negative.
                row.V1 = chart.GetV1Value(row.Index);
                row.V2 = chart.GetV2Value(row.Index);
                row.VDifference = row.V2 - row.V1;
            }
            return data;
        }

        private static SpanStatistics GetSpan(ChartControl chart, List<int> values, int scale)
        {
            double interval = chart.GetTimeInterval();
            // Math.Round rounds halves to even: a T1 of 1.25 with an interval of 0.5 gives 2.5 and
            // so index 2. Indexes outside the history are left to SpanStatistics.
            return new SpanStatistics(values, (int)Math.Round(chart.GetT1Value() / interval), (int)Math.Round(chart.GetT2Value() / interval), scale);
        }
    }
}
