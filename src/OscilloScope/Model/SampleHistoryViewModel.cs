/*
 * Represents one saved sample record of a MainViewModel (index, time, remark, visibility) and
 * turns a change of its Visible flag into chart updates. When the parent's HistoryOverlap is on,
 * each record shows or hides only its own trace by Index. Otherwise, showing one record clears
 * Visible on every other record in the parent's SampleHistory. The chart is redrawn only while the
 * parent's EnableRefreshHistory is true.
 */
using System;
using System.ComponentModel;

// ReSharper disable once CheckNamespace
namespace CyleMex.OscilloScope.Model
{
    public class SampleHistoryViewModel : INotifyPropertyChanged
    {
        public SampleHistoryViewModel()
        {
        }

        /// <summary>
        /// Rejects a null parent because OnVisibleChanged reads the parent's settings and chart
        /// with no null check.
        /// </summary>
        public SampleHistoryViewModel(MainViewModel parent, bool visible, int index, DateTime time, string remark)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            Index = index;
            Time = time;
            Remark = remark;
            this.parent = parent;
            Visible = visible;
        }

        public bool Visible { get; set; }

        public int Index { get; set; }
        public DateTime Time { get; set; }
        public string Remark { get; set; }
        
        private void OnVisibleChanged()
        {
            if (parent.HistoryOverlap)
            {
                parent.Chart.SetHistoryVisible(Index, Visible);
            }
            else
            {
                if (Visible)
                {
                    // In exclusive mode, this record's trace is shown on the chart. The other
                    // records are hidden by clearing their Visible flag, not by calling the chart
                    // for them.
                    foreach (var historyViewModel in parent.SampleHistory)
                    {
                        if (historyViewModel == this)
                        {
                            parent.Chart.SetHistoryVisible(Index, Visible);
                        }
                        else
                        {
                            historyViewModel.Visible = false;
                        }
                    }
                }
                else
                {
                    parent.Chart.SetHistoryVisible(Index, Visible);
                }
            }

            // With refresh disabled, the visibility state is updated but the chart is not redrawn.
            if (!parent.EnableRefreshHistory)
            {
                return;
            }
            
            parent.Chart.Refresh();
        }

        private readonly MainViewModel parent;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
