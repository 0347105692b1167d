/*
 * Holds one digital channel's statistics row: its index, its name and the values at the T1 and T2
 * cursors. Each setter ignores an unchanged value and otherwise stores it and raises
 * PropertyChanged. The class has no link to the chart and no logic beyond notification, so callers
 * must fill and update it themselves.
 */
using System;
using System.ComponentModel;

namespace CyleMex.Blackbox.ViewModel
{
    public class DigitalStatisticsViewModel: INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at 0 because no constructor sets it, so assigning 0 raises no event.
        /// </summary>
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

        #region Name property

        private string name;

        /// <summary>
        /// Gets or sets the channel name.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                // Ordinal comparison: names that differ only in case count as a change. Name
                // starts as null, so assigning null raises no event.
                if(string.Equals(this.name, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.name = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Name)));
            }
        }
        #endregion

        #region T1 property

        private double t1;

        /// <summary>
        /// Gets or sets the value at the T1 cursor.
        /// </summary>
        public double T1
        {
            get { return this.t1; }
            set
            {
                // Exact double equality decides whether PropertyChanged is raised, and T2 works
                // the same way.
                if(this.t1 == value)
                {
                    return;
                }

                this.t1 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.T1)));
            }
        }
        #endregion

        #region T2 property

        private double t2;

        /// <summary>
        /// Gets or sets the value at the T2 cursor.
        /// </summary>
        public double T2
        {
            get { return this.t2; }
            set
            {
                if(this.t2 == value)
                {
                    return;
                }

                this.t2 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.T2)));
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
