/*
 * Backs one analog oscilloscope channel in the UI: each setting the user changes (range, offset,
 * visibility, color, axis, channel function, 32-bit width) is pushed through the parent
 * MainViewModel to its Chart, and in some cases to its ScopeService or its sample-condition flag.
 * The private On...Changed methods are wired to the property setters by the PropertyChanged
 * library, either by name or through OnChangedMethod, so assignments made inside them can trigger
 * further handlers. When the parent is not running, most handlers ask the chart to redraw so that
 * a stopped trace shows the change. Choosing an axis reloads the channel functions for that axis's
 * group, which selects a function and sends it to the scope.
 */
using System;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using PropertyChanged;
using CyleMex.Controls.Chart;
using CyleMex.OscilloScope.Model;
using CyleMex.Resource;

namespace CyleMex.OscilloScope.Model
{
    public class AnalogChannelViewModel : INotifyPropertyChanged
    {
        public AnalogChannelViewModel(MainViewModel parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            this.parent = parent;
            this.ShowScaleText = StringResource.ShowScaleText;
            this.ScaleText = StringResource.ScaleText;
            this.OffsetText = StringResource.OffsetText;

            this.IsPredefineFunctionsVisible = true;
            // groupIndex starts at -1, the same value GetGroupIndex returns for no group.
            // RefreshChannelFunctions returns early on -1, so the first successful refresh always
            // sees a different group and builds ChannelFunctions.
            groupIndex = -1;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the axes.
        /// </summary>
        /// <value>
        /// The axes.
        /// </value>
        public ObservableCollection<AxisViewModel> Axes { get; set; }

        /// <summary>
        /// Gets or sets the channel function model
        /// </summary>
        public ObservableCollection<AnalogChannelFunction> ChannelFunctions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is32 bit.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is32 bit; otherwise, <c>false</c>.
        /// </value>
        public bool Is32Bit { get; set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the index of the selected axis.
        /// </summary>
        /// <value>
        /// The index of the selected axis.
        /// </value>
        [OnChangedMethod(nameof(OnSelectedAxisChanged))]
        public int SelectedAxisIndex { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AnalogChannelViewModel"/> is editable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if editable; otherwise, <c>false</c>.
        /// </value>
        public bool CanEdit { get; set; } = true;

        /// <summary>
        /// Gets the current axis.
        /// </summary>
        /// <value>
        /// The current axis.
        /// </value>
        public int CurrentAxis
        {
            get
            {
                // Any SelectedAxisIndex outside Axes, such as -1 for no selection, yields -1.
                // Callers test CurrentAxis < 0 before using it.
                if (this.SelectedAxisIndex < 0 || this.SelectedAxisIndex >= this.Axes.Count)
                {
                    return -1;
                }

                return this.Axes[this.SelectedAxisIndex].Axis;
            }
        }

        public AnalogChannelFunction SelectedChannelFunction { get; set; }

        /// <summary>
        /// Gets or sets the available ranges
        /// </summary>
        /// <value>
        /// The available ranges.
        /// </value>
        public ObservableCollection<double> AvailableRanges { get; set; }

        /// <summary>
        /// Gets or sets the range.
        /// </summary>
        /// <value>
        /// The range.
        /// </value>
        public double Range { get; set; } = 50;

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        /// <value>
        /// The offset.
        /// </value>
        public double Offset { get; set; } = 0;

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        public string Color { get; set; }

        [OnChangedMethod(nameof(OnShowTickChanged))]
        public bool EnableShowTick { get; set; } = false;

        public bool IsPredefineFunctionsVisible { get; set; }

        public bool IsCustomChannel { get; set; }

        public bool IsCustomChannelEnable { get; set; }

        public string ShowScaleText { get; set; }
        public string ScaleText { get; set; }

        public string OffsetText { get; set; }

        public string AxisText
        {
            get
            {
                if (this.CurrentAxis < 0)
                {
                    // With no valid axis the label is the literal text "null", not a null
                    // reference.
                    return "null";
                }
                else
                {
                    return string.Format("{0} {1}", StringResource.AxisText, this.CurrentAxis);
                }
            }
        }

        private void OnRangeChanged()
        {
            // Out-of-range values are clamped and the handler returns. The clamped assignment
            // changes Range again, so the handler runs once more with the valid value, and that
            // second pass updates the chart. Example: a Range of -5 becomes 1, then
            // SetAnalogRange(Index, 1) is called.
            if (this.Range > int.MaxValue)
            {
                this.Range = int.MaxValue;
                return;
            }
            else if (this.Range <= 0)
            {
                this.Range = 1;
                return;
            }

            this.parent.Chart.SetAnalogRange(this.Index, this.Range);

            if (!this.parent.IsRunning)
            {
                this.parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }

        private void OnOffsetChanged()
        {
            // Uses the same clamp-and-reenter pattern as the range handler to keep Offset within
            // int bounds. Zero and negative offsets are accepted.
            if (this.Offset > int.MaxValue)
            {
                this.Offset = int.MaxValue;
                return;
            }
            else if (this.Offset < int.MinValue)
            {
                this.Offset = int.MinValue;
                return;
            }

            this.parent.Chart.SetAnalogOffset(this.Index, this.Offset);

            if (!this.parent.IsRunning)
            {
                this.parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }

        private void OnIsSelectedChanged()
        {
            this.parent.Chart.SetAnalogVisible(this.Index, this.IsSelected);

            if (!this.parent.IsRunning)
            {
                this.parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }

        private void OnSelectedChannelFunctionChanged()
        {
            if (this.SelectedChannelFunction == null)
            {
                return;
            }

            // Changes made while disconnected or read-only stay on the view model only and reach
            // neither the chart nor the scope.
            if (!this.parent.ScopeService.Client.IsConnected ||
                this.parent.IsReadOnly)
            {
                return;
            }

            this.parent.Chart.SetAnalogIsHex(this.Index, this.SelectedChannelFunction.IsHex);
            this.parent.Chart.SetAnalogScale(this.Index, this.SelectedChannelFunction.Scale);
            this.parent.IsSampleConditionChanged = true;

            // Index and CurrentAxis are each shifted down by one for the service. For example,
            // channel 1 on axis 2 is sent as SetChannel(0, number, Is32Bit, 1).
            this.parent.ScopeService.SetChannel(this.Index - 1, this.SelectedChannelFunction.Number, this.Is32Bit, this.CurrentAxis - 1);

            if (!this.parent.IsRunning)
            {
                this.parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }

        private void OnIs32BitChanged()
        {
            this.parent.IsSampleConditionChanged = true;
        }

        public void RefreshChannelFunctions()
        {
            int index = this.parent.GetGroupIndex(this.CurrentAxis);
            if (index == -1)
            {
                return;
            }

            // The collection is rebuilt only when the axis maps to a different group, so switching
            // between axes of the same group keeps the current list and selection.
            if (index != this.groupIndex)
            {
                this.groupIndex = index;

                this.ChannelFunctions = new ObservableCollection<AnalogChannelFunction>(
                    this.parent.GetGroupFunctions(this.CurrentAxis));

                if (this.ChannelFunctions.Count > 0)
                {
                    // Replacing the selection fires OnSelectedChannelFunctionChanged, which sends
                    // the first function to the chart and the scope.
                    this.SelectedChannelFunction = this.ChannelFunctions[0];
                }
            }

            // Runs on every refresh, even when the group is unchanged, so each function reflects
            // the current axis.
            foreach (var channelFunction in this.ChannelFunctions)
            {
                channelFunction.UpdateODIndex(this.CurrentAxis);
            }
        }

        private void OnSelectedAxisChanged()
        {
            // The flag is set before the axis check, so even selecting an invalid axis marks the
            // sample condition as changed.
            this.parent.IsSampleConditionChanged = true;

            if (this.CurrentAxis < 0)
            {
                return;
            }

            this.RefreshChannelFunctions();
        }

        private void OnColorChanged()
        {
            // Listeners are notified before the chart's own brush is updated. The color string is
            // converted to a brush separately for each of the two calls.
            this.parent.RaiseChannelColorChanged(new ChannelColorChangedEventArgs(
                this.Index, MainViewModel.StringToBrush(this.Color), false));

            this.parent.Chart.SetAnalogBrush(this.Index, MainViewModel.StringToBrush(this.Color));
            if (!this.parent.IsRunning)
            {
                this.parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }

        private void OnShowTickChanged()
        {
            // Only turning the option on assigns this channel to the parent. Turning it off leaves
            // parent.AnalogChannel as it was.
            if (this.EnableShowTick)
            {
                this.parent.AnalogChannel = this;
            }
        }

        private void OnIsCustomChannelChanged()
        {
            this.IsPredefineFunctionsVisible = !this.IsCustomChannel;

            if (this.IsCustomChannel)
            {
                // change to custom
                this.originSelectedFunction = this.SelectedChannelFunction;
                // The previous selection is saved so that leaving custom mode can restore it. The
                // placeholder function is named from the channel index and goes through the normal
                // selection handler.
                string name = string.Format("模拟通道{0}", this.Index);
                this.SelectedChannelFunction = new AnalogChannelFunction(0, name, name, FunctionType.Standard, 0);
            }
            else
            {
                // Restores the saved selection. If none was saved, it is null and the selection
                // handler returns early.
                this.SelectedChannelFunction = this.originSelectedFunction;
            }
        }

        private void OnIsCustomChannelEnableChanged()
        {
            if (!this.IsCustomChannelEnable)
            {
                // Disabling custom channels forces custom mode off, which cascades into
                // OnIsCustomChannelChanged and restores the saved function.
                this.IsCustomChannel = false;
            }
        }

        #region Fields

        /// <summary>
        /// Holds the selection that was replaced when custom mode was entered.
        /// </summary>
        private AnalogChannelFunction originSelectedFunction;

        private readonly MainViewModel parent;

        /// <summary>
        /// Group of the last loaded ChannelFunctions, or -1 before the first load.
        /// </summary>
        private int groupIndex;

        #endregion
    }
}
