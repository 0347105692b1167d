using System.Windows;
using System.Windows.Controls;
using CyleMex.OscilloScope.Model;

namespace CyleMex.Controls
{
    /// <summary>
    /// The cursor panel: the cursors' positions and the statistics between them, bound to either CursorStatisticsViewModel.
    /// </summary>
    public partial class CursorPanel : UserControl
    {
        public CursorPanel()
        {
            InitializeComponent();
        }

        private void OnComputeClick(object sender, RoutedEventArgs e)
        {
            // DataContext must be a CursorStatisticsViewModel; any other context throws
            // InvalidCastException here.
            var cursor = (CursorStatisticsViewModel)DataContext;
            var channels = cursor.Chart.GetAnalogChannels();
            // Both channels must exist in the chart, otherwise the click does nothing.
            if (channels.ContainsKey(cursor.VelocityChannelIndex) && channels.ContainsKey(cursor.ErrorChannelIndex))
            {
                // Refreshed before the calculation so it uses the chart's current interval.
                cursor.SampleCycle = cursor.Chart.GetTimeInterval();
                cursor.CalculateINPTime();
            }
        }
    }
}
