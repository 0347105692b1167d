/*
 * Implements a scrolling, zoomable waveform chart with an analog plot (chartAnalog) above a
 * digital plot (chartDigital), each channel holding one or more histories of integer samples.
 * Samples map to pixel positions: a point index i sits at i / pointRange * divWidth, and a value v
 * at (v + Offset) / Range * divHeight counted upward. locationX and locationY are the scroll
 * offsets into that content, and lastAreaYMax is its top edge, so a value position p is drawn at
 * screen y = lastAreaYMax - locationY - p. Refresh recomputes the content extent, clamps the
 * offsets, syncs both scroll bars and then redraws the axes and both plots. Mouse handlers place
 * the time and value cursors, draw a zoom rectangle, and push or pop a zoom history that Refresh
 * restores on zoom out. The click adorners are only created in OnLoaded, so the cursor setters
 * must not run before the control has loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CyleMex.Resource;

namespace CyleMex.Controls.Chart
{
    /// <summary>
    /// ChartControl.xaml 的交互逻辑
    /// </summary>
    public partial class ChartControl : UserControl
    {
        public event EventHandler CursorChanged;
        public event EventHandler<ZoomChangedEventArgs> ZoomChanged;
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Analog and digital channels are keyed by the caller's channel index; the digital
        /// dictionary is mirrored by the tag list, one tag per digital channel.
        /// </summary>
        private readonly Dictionary<int, ChartChannel> analogChannels = new Dictionary<int, ChartChannel>();
        private readonly Dictionary<int, ChartChannel> digitalChannels = new Dictionary<int, ChartChannel>();

        /// <summary>
        /// Pixels per vertical division; a channel's Range is the value span of one division.
        /// </summary>
        private double divHeight = 23;
        private double divWidth = 36;
        /// <summary>
        /// Samples per horizontal division, so one sample step is divWidth / pointRange pixels wide
        /// (36 / 10 = 3.6 px by default). Zooming in shrinks it.
        /// </summary>
        private double pointRange = 10;
        /// <summary>
        /// Time between two samples, used to turn a point index into the time shown on the X axis,
        /// the cursors and the time legend.
        /// </summary>
        private double timeInterval = 1.0;
        /// <summary>
        /// When false, Refresh returns at once without touching the scroll bars or plots.
        /// </summary>
        private bool enableRefresh = true;
        /// <summary>
        /// The scale* fields copy the settings of the analog channel whose units the Y axis shows;
        /// SetScaleChannel fills them and the SetAnalog* setters keep them current for that
        /// channel.
        /// </summary>
        private int scaleChannelIndex;
        private double scaleRange = 10;
        private double scaleOffset = 0;
        private Brush scaleBrush = Brushes.Black;
        private double scaleFactor = 1;
        private bool scaleIsHex = false;
        /// <summary>
        /// Top and bottom of the whole scrollable value area in pixel positions, as computed by the
        /// last refresh; screen-to-value conversions and GetVMax/GetVMin read these.
        /// </summary>
        private double lastAreaYMax, lastAreaYMin;
        /// <summary>
        /// Set while code writes the scroll bars so that the ValueChanged handlers do not treat the
        /// change as user scrolling and start another Refresh.
        /// </summary>
        private bool isScrollHang = false;
        /// <summary>
        /// pointTrace keeps the view on the newest samples; valueTrace keeps the newest sample of
        /// the scale channel vertically in view. Both only act in RefreshArea.
        /// </summary>
        private bool pointTrace = false;
        private bool valueTrace = false;
        private bool legendVisible = false;
        /// <summary>
        /// Sorted so the time row, keyed by int.MinValue, is listed first, analog rows follow by
        /// index, and digital rows come after them.
        /// </summary>
        private SortedDictionary<int, LegendItem> legends = new SortedDictionary<int, LegendItem>();
        private const int TimeLegendIndex = int.MinValue;
        /// <summary>
        /// Added to a digital channel index to form its legend key, so digital keys stay apart from
        /// analog keys while analog indices are below 1000.
        /// </summary>
        private const int DigitalLegendIndexOffset = 1000;

        /// <summary>
        /// zoomStart is set when a zoom drag begins, zoomActive once the mouse has moved during it,
        /// and zoomMode tells whether the rectangle was drawn down-right (zoom in) or up-left (zoom
        /// out).
        /// </summary>
        private bool zoomStart = false;
        private bool zoomEnable = false;
        private bool zoomActive = false;
        private bool zoomMode = false;
        private double xZoomRate;
        private double yZoomRate;
        /// <summary>
        /// Point index (fractional) and value position of the zoom rectangle's top-left corner,
        /// computed by ZoomIn and consumed by RefreshZoom to place the new view.
        /// </summary>
        private double zoomStartPoint;
        private double zoomStartValueLocation;
        private Point zoomStartPosition;
        private ModifierKeys zoomModifier = ModifierKeys.None;

        /// <summary>
        /// Each entry holds the point range, scroll offsets and per-channel value ranges from
        /// before one zoom in; ZoomOut pops the newest, ClearZoomHistory restores the oldest.
        /// </summary>
        private readonly Stack<ZoomProperty> zoomHistory = new Stack<ZoomProperty>();
        /// <summary>
        /// Horizontal and vertical scroll offsets in pixels into the content area.
        /// </summary>
        private double locationX, locationY;
        /// <summary>
        /// Cursor positions stored as absolute content pixels (t from the content's left edge, v as
        /// an upward value position), not as screen coordinates, so they survive scrolling.
        /// </summary>
        private double t1, t2, v1, v2;
        private MouseTraceCursorAdorner traceAdorner = null;
        private MouseClickCursorAdorner clickAdorner = null;
        private RectangleAdorner rectAdorner = null;

        private MouseTraceCursorAdorner digitalTraceAdorner = null;
        private MouseClickCursorAdorner digitalClickAdorner = null;

        /// <summary>
        /// Index of the analog channel last picked by clicking near its curve, or set by the
        /// caller; changing it raises SelectionChanged.
        /// </summary>
        private int selectedChannelIndex = 0;
        /// <summary>
        /// Visibility per history index. Several loops index it with every history number a channel
        /// has, so each such index needs an entry, normally made through SetHistoryVisible.
        /// </summary>
        private Dictionary<int, bool> historyVisible = new Dictionary<int, bool>();
        private ObservableCollection<TagItem> tags = new ObservableCollection<TagItem>();
        /// <summary>
        /// Group names per analog channel index; the methods shown only store, replace and remove
        /// them.
        /// </summary>
        private Dictionary<int, string> channelGroups = new Dictionary<int, string>();
        private bool digitalChartVisible = true;

        /// <summary>
        /// Wires the mouse, scroll, wheel, size and load handlers; the control also listens to its
        /// own ZoomChanged event so the cursors follow every zoom.
        /// </summary>
        public ChartControl()
        {
            InitializeComponent();

            this.SizeChanged += OnSizeChanged;
            this.MouseDown += OnChartMouseDown;

            chartAnalog.MouseDown += OnMouseDown;
            chartAnalog.MouseMove += OnMouseMove;
            chartAnalog.MouseUp += OnMouseUp;
            chartAnalog.MouseLeave += OnMouseLeave;
            chartDigital.MouseDown += OnDigitalMouseDown;
            chartDigital.MouseMove += OnDigitalMouseMove;
            chartDigital.MouseLeave += OnDigitalMouseLeave;
            chartAnalog.MouseDoubleClick += OnMouseDoubleClick;
            hScroll.ValueChanged += OnHScrollValueChanged;
            vScroll.ValueChanged += OnVScrollValueChanged;
            this.MouseWheel += MouseWheelHandler;
            this.Loaded += OnLoaded;
            ZoomChanged += OnZoomChanged;
        }

        /// <summary>
        /// Takes keyboard focus on any click so modifier keys and the wheel work for this control.
        /// </summary>
        private void OnChartMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// The click adorners are created here because the adorner layer is looked up from the
        /// loaded visual tree; every T and V cursor setter writes to them.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            clickAdorner = new MouseClickCursorAdorner(chartAnalog);
            AdornerLayer.GetAdornerLayer(chartAnalog).Add(clickAdorner);
            digitalClickAdorner = new MouseClickCursorAdorner(chartDigital);
            AdornerLayer.GetAdornerLayer(chartDigital).Add(digitalClickAdorner);
            tagList.ItemsSource = tags;
        }

        /// <summary>
        /// Rescales the four cursors to the new pixel scale. Zooming in by RateX = 0.25 makes each
        /// sample four times wider, so a T1 at 100 px becomes 400 px; zooming out multiplies by the
        /// stored rate and undoes it. Each setter raises CursorChanged, so listeners get four
        /// events.
        /// </summary>
        private void OnZoomChanged(object sender, ZoomChangedEventArgs e)
        {
            double xRate = e.Direction == Direction.In ? 1 / e.ZoomProperty.RateX : e.ZoomProperty.RateX;
            double yRate = e.Direction == Direction.In ? 1 / e.ZoomProperty.RateY : e.ZoomProperty.RateY;

            SetT1(GetT1() * xRate);
            SetT2(GetT2() * xRate);
            SetV1(GetV1() * yRate);
            SetV2(GetV2() * yRate);
        }

        #region Method
        /// <summary>
        /// Updates an existing channel in place, which keeps its sample histories; only an unknown
        /// index creates a new, empty channel.
        /// </summary>
        public void AddAnalogChannel(int index, double range, double offset, Brush brush, bool isHex)
        {
            if (analogChannels.ContainsKey(index))
            {
                analogChannels[index].Index = index;
                analogChannels[index].Range = range;
                analogChannels[index].Offset = offset;
                analogChannels[index].Brush = brush;
                analogChannels[index].IsHex = isHex;
            }
            else
            {
                analogChannels[index] = new ChartChannel(index, range, offset, brush, isHex);
            }
        }

        public void RemoveAnalogChannel(int index)
        {
            if (analogChannels.ContainsKey(index))
            {
                analogChannels.Remove(index);
            }
        }

        /// <summary>
        /// Only a new digital channel gets a tag; updating an existing one leaves its tag, and its
        /// tag colour, as they were (SetDigitalBrush updates both).
        /// </summary>
        public void AddDigitalChannel(int index, double range, double offset, Brush brush)
        {
            if (digitalChannels.ContainsKey(index))
            {
                digitalChannels[index].Index = index;
                digitalChannels[index].Range = range;
                digitalChannels[index].Brush = brush;
                digitalChannels[index].Offset = offset;
            }
            else
            {
                digitalChannels[index] = new ChartChannel(index, range, offset, brush, false);
                TagItem item = new TagItem();
                item.Brush = brush;
                item.Value = index;
                tags.Add(item);
            }
        }

        /// <summary>
        /// Removes the channel and the first tag whose value matches its index, keeping tags
        /// matched one-to-one with digital channels.
        /// </summary>
        public void RemoveDigitalChannel(int index)
        {
            if (digitalChannels.ContainsKey(index))
            {
                digitalChannels.Remove(index);
                for (int i = 0; i < tags.Count; i++)
                {
                    if (tags[i].Value.Equals(index))
                    {
                        tags.Remove(tags[i]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// If this channel drives the Y axis, the axis range follows immediately so the next
        /// Refresh shows the new scale.
        /// </summary>
        public void SetAnalogRange(int index, double range)
        {
            if (analogChannels.ContainsKey(index))
            {
                analogChannels[index].Range = range;
                if (index == scaleChannelIndex)
                {
                    scaleRange = range;
                }
            }
        }

        public void SetAnalogOffset(int index, double offset)
        {
            if (analogChannels.ContainsKey(index))
            {
                analogChannels[index].Offset = offset;
                if (index == scaleChannelIndex)
                {
                    scaleOffset = offset;
                }
            }
        }

        public void SetAnalogBrush(int index, Brush brush)
        {
            if (analogChannels.ContainsKey(index))
            {
                analogChannels[index].Brush = brush;
            }
        }

        public void SetAnalogIsHex(int index, bool isHex)
        {
            if (analogChannels.ContainsKey(index))
            {
                analogChannels[index].IsHex = isHex;
                if (index == scaleChannelIndex)
                {
                    scaleIsHex = isHex;
                }
            }
        }

        /// <summary>
        /// Scale is the number of decimal places: the legend divides raw samples by 10^Scale and
        /// SetScaleChannel derives scaleFactor from it.
        /// </summary>
        public void SetAnalogScale(int index, int scale)
        {
            if (analogChannels.ContainsKey(index))
            {
                analogChannels[index].Scale = scale;
            }
        }

        public void SetAnalogVisible(int index, bool visible)
        {
            if (analogChannels.ContainsKey(index))
            {
                analogChannels[index].Visible = visible;
            }
        }

        public void SetDigitalBrush(int index, Brush brush)
        {
            if (digitalChannels.ContainsKey(index))
            {
                digitalChannels[index].Brush = brush;
                for (int i = 0; i < tags.Count; i++)
                {
                    if (tags[i].Value.Equals(index))
                    {
                        tags[i].Brush = brush;
                        break;
                    }
                }
            }
        }

        public void SetDigitalVisible(int index, bool visible)
        {
            if (digitalChannels.ContainsKey(index))
            {
                digitalChannels[index].Visible = visible;
            }
        }

        public void AddAnalogGroup(int index, string groupName)
        {
            if (channelGroups.ContainsKey(index))
            {
                channelGroups[index] = groupName;
            }
            else
            {
                channelGroups.Add(index, groupName);
            }
        }

        public void RemoveAnalogGroup(int index)
        {
            if (channelGroups.ContainsKey(index))
            {
                channelGroups.Remove(index);
            }
        }

        public void ClearAnalogGroup()
        {
            channelGroups.Clear();
        }

        /// <summary>
        /// Samples for an unknown channel index are dropped without error.
        /// </summary>
        public void AddPoint(int index, int value, bool isAnalog)
        {
            Dictionary<int, ChartChannel> channels = isAnalog ? analogChannels : digitalChannels;
            if (channels.ContainsKey(index))
            {
                channels[index].AddPoint(value);
            }
        }

        public void AddPoints(int index, List<int> values, bool isAnalog)
        {
            Dictionary<int, ChartChannel> channels = isAnalog ? analogChannels : digitalChannels;
            if (channels.ContainsKey(index))
            {
                channels[index].AddPoints(values);
            }
        }

        public void RemovePoints(int channelIndex, int historyIndex, bool isAnalog = true)
        {
            Dictionary<int, ChartChannel> channels = isAnalog ? analogChannels : digitalChannels;
            if (channels.ContainsKey(channelIndex))
            {
                channels[channelIndex].RemovePoints(historyIndex);
            }
        }

        /// <summary>
        /// The default refresh is Scroll, which honours point and value tracing.
        /// </summary>
        public void Refresh()
        {
            Refresh(ChartRefreshOperation.Scroll);
        }

        /// <summary>
        /// Does nothing until enabled and until the analog plot has a real size, since every layout
        /// step divides the content into the plot's actual width and height.
        /// </summary>
        public void Refresh(ChartRefreshOperation operation)
        {
            if (!enableRefresh)
            {
                return;
            }
            if (chartAnalog.ActualHeight <= 1 || chartAnalog.ActualWidth <= 1)
            {
                return;
            }

            double valuePositionMax = 0;
            double pointPositionMin = 0;
            // The switch only decides pointPositionMin (left edge of the view) and
            // valuePositionMax (value position at the top of the view); the drawing below is
            // shared by every operation.
            switch (operation)
            {
                case ChartRefreshOperation.Clear:
                case ChartRefreshOperation.Scroll:
                    {
                        RefreshArea(out pointPositionMin, out valuePositionMax);
                    }
                    break;
                // Tracing is switched off for this one pass so a resize or layout refresh does not
                // jump the view to the newest data, then restored.
                case ChartRefreshOperation.Refresh:
                    {
                        bool savedValueTrace = valueTrace;
                        bool savedPointTrace = pointTrace;
                        valueTrace = false;
                        pointTrace = false;
                        RefreshArea(out pointPositionMin, out valuePositionMax);
                        valueTrace = savedValueTrace;
                        pointTrace = savedPointTrace;
                    }
                    break;
                case ChartRefreshOperation.ZoomIn:
                    {
                        RefreshZoom(out pointPositionMin, out valuePositionMax);
                    }
                    break;
                // Stack.Pop throws when the stack is empty, so this case needs at least one prior
                // zoom in; ZoomOut checks that before calling.
                case ChartRefreshOperation.ZoomOut:
                    {
                        ZoomProperty property = zoomHistory.Pop();
                        SetPointRange(property.PointRange);
                        locationX = property.LocationX;

                        // Every current analog channel must have an entry in the saved ranges, so
                        // the channel set should not change between a zoom in and its zoom out.
                        foreach (KeyValuePair<int, ChartChannel> item in analogChannels)
                        {
                            item.Value.Range = property.ValueRanges[item.Key];
                        }
                        locationY = property.LocationY;

                        {
                            double valuePositionRange = chartAnalog.ActualHeight - 1;
                            double pointPositionRange = chartAnalog.ActualWidth;
                            double valuePositionMax2;
                            double valuePositionMin;
                            double pointPositionMax;
                            double pointPositionMin2;

                            // Same clamping as RefreshArea, but with the restored point range,
                            // ranges and offsets instead of tracing.
                            CalculateAreaSize(analogChannels.Values, divHeight, pointRange, divWidth, valuePositionRange, pointPositionRange, out valuePositionMax2, out valuePositionMin, out pointPositionMax, out pointPositionMin2);

                            if (pointPositionMin2 + locationX + pointPositionRange > pointPositionMax)
                            {
                                locationX = pointPositionMax - pointPositionRange - pointPositionMin2;
                            }

                            if (locationX < 0)
                            {
                                locationX = 0;
                            }

                            // Scroll bars are written with isScrollHang set so their ValueChanged
                            // handlers do not start a nested Refresh.
                            isScrollHang = true;
                            hScroll.Maximum = pointPositionMax - pointPositionMin2 - pointPositionRange;
                            hScroll.ViewportSize = pointPositionRange;
                            hScroll.Value = locationX;
                            if (locationY + valuePositionMin + valuePositionRange > valuePositionMax2)
                            {
                                locationY = valuePositionMax2 - valuePositionRange - valuePositionMin;
                            }
                            else if (locationY < 0)
                            {
                                locationY = 0;
                            }

                            vScroll.ViewportSize = valuePositionRange;
                            vScroll.Value = locationY;
                            vScroll.Maximum = valuePositionMax2 - valuePositionMin - valuePositionRange;
                            isScrollHang = false;
                            pointPositionMin = locationX;
                            valuePositionMax = valuePositionMax2 - locationY;
                            lastAreaYMin = valuePositionMin;
                            lastAreaYMax = valuePositionMax2;
                            // Re-reads the scale channel so the Y axis uses the restored range.
                            SetScaleChannel(scaleChannelIndex);

                            // Raised with the popped entry and Direction.Out, so OnZoomChanged
                            // multiplies the cursors by the same rates they were divided by.
                            ZoomChanged?.Invoke(this, new ZoomChangedEventArgs(Direction.Out, property));
                        }
                    }

                    break;
                // Scroll-bar moves only shift the view; the content extent from the last full
                // refresh is reused.
                case ChartRefreshOperation.LocationXChanged:
                case ChartRefreshOperation.LocationYChanged:
                    {
                        pointPositionMin = locationX;
                        valuePositionMax = lastAreaYMax - locationY;
                    }
                    break;
                default:
                    break;
            }

            // The X axis gets the time span of one division; with pointRange 10 and timeInterval
            // 0.5 each division covers 5.
            chartAxisY.Refresh(valuePositionMax, scaleRange, divHeight, scaleBrush, scaleOffset, scaleIsHex);
            chartAxisX.Refresh(pointPositionMin, pointRange * timeInterval, divWidth, Brushes.Black);
            chartAnalog.SetPointProperty(pointPositionMin, pointRange, divWidth);
            chartAnalog.SetValueProperty(valuePositionMax, divHeight);
            chartAnalog.Refresh(analogChannels.Values, historyVisible);
            // With the digital plot hidden only the analog part is redrawn.
            if (!digitalChartVisible)
            {
                return;
            }
            // The digital plot is not scrolled vertically: its top is one division per digital
            // channel plus 5 px, e.g. 3 channels and divHeight 23 give 74.
            valuePositionMax = digitalChannels.Count * divHeight + 5;

            foreach (TagItem item in tags)
            {
                item.Visibility = Visibility.Visible;
                // Places each tag level with its channel's baseline, 8 px above it; with top 74,
                // Offset 1 and Range 1 the tag sits at 74 - 23 - 8 = 43. Every tag must belong to
                // a digital channel, or the lookup throws.
                item.Offset = valuePositionMax - digitalChannels[(int)item.Value].Offset / digitalChannels[(int)item.Value].Range * GetDivHeight() - 8;
            }

            chartDigital.SetPointProperty(pointPositionMin, pointRange, divWidth);
            chartDigital.SetValueProperty(valuePositionMax, divHeight);
            chartDigital.Refresh(digitalChannels.Values, historyVisible);
        }

        /// <summary>
        /// Lays out the view after ZoomIn so that the zoom rectangle's top-left corner becomes the
        /// top-left of the plot.
        /// </summary>
        private void RefreshZoom(out double pointPositionMin, out double valuePositionMax)
        {
            double valuePositionRange = chartAnalog.ActualHeight - 1;
            double pointPositionRange = chartAnalog.ActualWidth;
            double valuePositionMax2, valuePositionMin, pointPositionMax, pointPositionMin2;
            CalculateAreaSize(analogChannels.Values, divHeight, pointRange, divWidth, valuePositionRange, pointPositionRange, out valuePositionMax2, out valuePositionMin, out pointPositionMax, out pointPositionMin2);

            // Converts the remembered start point to pixels at the new point range; with start
            // point 20, pointRange 2.5 and divWidth 36 the view starts at 288 px.
            locationX = (zoomStartPoint / pointRange) * divWidth;
            // The content is widened if needed so the scroll bar can reach the new offset even
            // near the end of the data.
            if (locationX + pointPositionRange > pointPositionMax)
            {
                pointPositionMax = locationX + pointPositionRange;
            }

            hScroll.ViewportSize = pointPositionRange;
            hScroll.Maximum = pointPositionMax - pointPositionMin2 - pointPositionRange;
            isScrollHang = true;
            hScroll.Value = locationX;
            isScrollHang = false;

            // The value area is grown down and up as needed so the rectangle's top can become the
            // top of the view.
            if ((zoomStartValueLocation - (valuePositionRange - 1)) < valuePositionMin)
            {
                valuePositionMin = zoomStartValueLocation - (valuePositionRange - 1);
            }
            if (zoomStartValueLocation > valuePositionMax2)
            {
                valuePositionMax2 = zoomStartValueLocation;
            }

            // Offset from the area's top to the rectangle's top, which makes valuePositionMax
            // below equal to zoomStartValueLocation.
            locationY = valuePositionMax2 - zoomStartValueLocation;
            vScroll.ViewportSize = valuePositionRange;

            vScroll.Maximum = valuePositionMax2 - valuePositionMin - valuePositionRange;
            isScrollHang = true;
            vScroll.Value = locationY;
            isScrollHang = false;
            lastAreaYMax = valuePositionMax2;
            lastAreaYMin = valuePositionMin;

            pointPositionMin = locationX;
            valuePositionMax = valuePositionMax2 - locationY;
        }

        /// <summary>
        /// Recomputes the content extent for the current scales, clamps the scroll offsets into it,
        /// applies tracing and writes both scroll bars.
        /// </summary>
        private void RefreshArea(out double pointPositionMin, out double valuePositionMax)
        {
            double valuePositionRange = chartAnalog.ActualHeight - 1;
            double pointPositionRange = chartAnalog.ActualWidth;
            double valuePositionMax2, valuePositionMin, pointPositionMax, pointPositionMin2;
            CalculateAreaSize(analogChannels.Values, divHeight, pointRange, divWidth, valuePositionRange, pointPositionRange, out valuePositionMax2, out valuePositionMin, out pointPositionMax, out pointPositionMin2);

            // Point tracing, or a view running past the data end, snaps the view to the right end
            // of the content; a negative result is then raised to 0 when data is shorter than the
            // plot.
            if (pointTrace || pointPositionMin2 + locationX + pointPositionRange > pointPositionMax)
            {
                locationX = pointPositionMax - pointPositionRange - pointPositionMin2;
            }
            if (locationX < 0)
            {
                locationX = 0;
            }

            // Value tracing reads the newest sample of history 0 of the scale channel (as unsigned
            // for hex channels) and moves locationY just enough to keep it inside the view, i.e.
            // its screen y = lastAreaYMax - locationY - position within 0 and the view height.
            if (valueTrace && analogChannels.TryGetValue(scaleChannelIndex, out ChartChannel channel) && channel.GetPointCount(0) > 0)
            {
                List<int> history = channel.GetHistory(0);
                double value = channel.IsHex ? (uint)history[history.Count - 1] : channel.GetHistoryValue(0, history.Count - 1);
                double position = (value + channel.Offset) / channel.Range * divHeight;
                locationY = Math.Min(Math.Max(locationY, valuePositionMax2 - position - valuePositionRange), valuePositionMax2 - position);
            }
            // Clamping to the value area runs after tracing, so the area limits win over tracing.
            if (locationY + valuePositionMin + valuePositionRange > valuePositionMax2)
            {
                locationY = valuePositionMax2 - valuePositionRange - valuePositionMin;
            }
            else if (locationY < 0)
            {
                locationY = 0;
            }

            // Scroll bar maximum is the content size minus the viewport, so its value equals the
            // pixel offset of the view.
            isScrollHang = true;
            hScroll.Maximum = pointPositionMax - pointPositionMin2 - pointPositionRange;
            hScroll.ViewportSize = pointPositionRange;
            hScroll.Value = locationX;
            vScroll.Maximum = valuePositionMax2 - valuePositionMin - valuePositionRange;
            vScroll.ViewportSize = valuePositionRange;
            vScroll.Value = locationY;
            isScrollHang = false;
            lastAreaYMax = valuePositionMax2;
            lastAreaYMin = valuePositionMin;

            pointPositionMin = locationX;
            valuePositionMax = valuePositionMax2 - locationY;
        }

        /// <summary>
        /// Empties all sample histories and history visibility but keeps the channels, then drops
        /// any zoom and resets the scroll state.
        /// </summary>
        public void Clear()
        {
            foreach (ChartChannel channel in analogChannels.Values)
            {
                channel.Clear();
            }
            foreach (ChartChannel channel in digitalChannels.Values)
            {
                channel.Clear();
            }
            historyVisible.Clear();
            ClearZoomHistory();
        }

        /// <summary>
        /// Stack enumeration runs from newest to oldest, so Last() is the first zoom pushed,
        /// holding the point range and value ranges from before any zoom.
        /// </summary>
        public void ClearZoomHistory()
        {
            if (zoomHistory.Count > 0)
            {
                ZoomProperty property = zoomHistory.Last();

                SetPointRange(property.PointRange);
                locationX = property.LocationX;
                // Setting the scroll values here is ignored by the handlers only if isScrollHang
                // or zoomActive is set; otherwise they start a LocationChanged refresh.
                hScroll.Value = locationX;

                foreach (KeyValuePair<int, ChartChannel> item in analogChannels)
                {
                    item.Value.Range = property.ValueRanges[item.Key];
                }
                locationY = property.LocationY;
                vScroll.Value = locationY;

                SetScaleChannel(scaleChannelIndex);
            }
            // Offsets and area bounds return to 0 whatever was restored above, and the zoom state
            // is reset for the next drag.
            locationX = 0;
            locationY = 0;
            lastAreaYMax = 0;
            lastAreaYMin = 0;
            zoomHistory.Clear();
            zoomActive = false;
            zoomMode = false;
            xZoomRate = 0;
            yZoomRate = 0;
            zoomStartPoint = 0;
            zoomStartValueLocation = 0;
            zoomStartPosition = new Point();
        }

        public void SetDivHeight(int height)
        {
            divHeight = height;
        }

        public double GetDivHeight()
        {
            return divHeight;
        }

        public void SetDivWidth(int width)
        {
            divWidth = width;
        }

        public double GetDivWidth()
        {
            return divWidth;
        }

        public void SetPointRange(double range)
        {
            pointRange = range;
        }

        public double GetPointRange()
        {
            return pointRange;
        }

        public void SetTimeInterval(double interval)
        {
            timeInterval = interval;
        }

        public double GetTimeInterval()
        {
            return timeInterval;
        }

        /// <summary>
        /// Ignored for an unknown index. Copies range, offset, brush, hex mode and 10^Scale from
        /// the channel so the Y axis labels follow that channel.
        /// </summary>
        public void SetScaleChannel(int index)
        {
            if (analogChannels.ContainsKey(index))
            {
                scaleChannelIndex = index;
                scaleRange = analogChannels[index].Range;
                scaleOffset = analogChannels[index].Offset;
                scaleBrush = analogChannels[index].Brush;
                scaleIsHex = analogChannels[index].IsHex;
                scaleFactor = Math.Pow(10, analogChannels[scaleChannelIndex].Scale);
            }
        }

        public void SetPointTrace(bool enable)
        {
            pointTrace = enable;
        }

        public void SetValueTrace(bool enable)
        {
            valueTrace = enable;
        }

        /// <summary>
        /// t1 is stored in content pixels; the marker shows only when it falls strictly inside the
        /// visible width, and both plots show the same time line. Pass canRaiseEvent false to
        /// update without notifying.
        /// </summary>
        public void SetT1(double value, bool canRaiseEvent = true)
        {
            t1 = value;
            double tempValue = t1 - locationX;
            if (tempValue > 0 && tempValue < chartAnalog.ActualWidth)
            {
                clickAdorner.T1 = tempValue;
                digitalClickAdorner.T1 = tempValue;
                clickAdorner.T1Visible = true;
                digitalClickAdorner.T1Visible = true;
            }
            else
            {
                clickAdorner.T1Visible = false;
                digitalClickAdorner.T1Visible = false;
            }

            if (canRaiseEvent)
                CursorChanged?.Invoke(this, EventArgs.Empty);
        }

        public double GetT1()
        {
            return t1;
        }

        public void SetT2(double value, bool canRaiseEvent = true)
        {
            t2 = value;

            double tempValue = t2 - locationX;
            if (tempValue > 0 && tempValue < chartAnalog.ActualWidth)
            {
                clickAdorner.T2 = tempValue;
                digitalClickAdorner.T2 = tempValue;
                clickAdorner.T2Visible = true;
                digitalClickAdorner.T2Visible = true;
            }
            else
            {
                clickAdorner.T2Visible = false;
                digitalClickAdorner.T2Visible = false;
            }
            if (canRaiseEvent)
                CursorChanged?.Invoke(this, EventArgs.Empty);
        }

        public double GetT2()
        {
            return t2;
        }

        /// <summary>
        /// Right end of the data in content pixels: the longer of the analog and digital content
        /// widths, which the cursor and legend code also uses as the limit.
        /// </summary>
        public double GetTMax()
        {
            double maxPointPosition;
            double minPointPosition;
            GetPointPositionRange(analogChannels.Values, pointRange, divWidth, out maxPointPosition, out minPointPosition);

            double maxPointPosition2, minPointPosition2;
            GetPointPositionRange(digitalChannels.Values, pointRange, divWidth, out maxPointPosition2, out minPointPosition2);

            return Math.Max(maxPointPosition, maxPointPosition2);
        }

        public double GetTMin()
        {
            return 0;
        }

        public void SetT1Brush(Brush value)
        {
            clickAdorner.T1Brush = value;
            digitalClickAdorner.T1Brush = value;
        }

        public Brush GetT1Brush()
        {
            return clickAdorner.T1Brush;
        }

        public void SetT2Brush(Brush value)
        {
            clickAdorner.T2Brush = value;
            digitalClickAdorner.T2Brush = value;
        }

        public Brush GetT2Brush()
        {
            return clickAdorner.T2Brush;
        }

        public void SetTimeCursorVisible(bool value)
        {
            clickAdorner.TVisible = value;
            digitalClickAdorner.TVisible = value;
        }

        public bool GetTimeCursorVisible()
        {
            return clickAdorner.TVisible;
        }

        /// <summary>
        /// v1 is an upward value position; it is drawn at screen y = lastAreaYMax - locationY - v1
        /// on the analog plot only, and hidden when outside the visible height.
        /// </summary>
        public void SetV1(double value, bool canRaiseEvent = true)
        {
            v1 = value;
            double tempValue = lastAreaYMax - locationY - v1;
            if (tempValue > 0 && tempValue < chartAnalog.ActualHeight)
            {
                clickAdorner.V1 = tempValue;
                clickAdorner.V1Visible = true;
            }
            else
            {
                clickAdorner.V1Visible = false;
            }
            if (canRaiseEvent)
                CursorChanged?.Invoke(this, EventArgs.Empty);
        }

        public double GetV1()
        {
            return v1;
        }

        public void SetV2(double value, bool canRaiseEvent = true)
        {
            v2 = value;
            double tempValue = lastAreaYMax - locationY - v2;
            if (tempValue > 0 && tempValue < chartAnalog.ActualHeight)
            {
                clickAdorner.V2 = tempValue;
                clickAdorner.V2Visible = true;
            }
            else
            {
                clickAdorner.V2Visible = false;
            }

            if (canRaiseEvent)
                CursorChanged?.Invoke(this, EventArgs.Empty);
        }

        public double GetV2()
        {
            return v2;
        }

        public double GetVMax()
        {
            return lastAreaYMax;
        }

        public double GetVMin()
        {
            return lastAreaYMin;
        }

        public void SetV1Brush(Brush value)
        {
            clickAdorner.V1Brush = value;
        }

        public Brush GetV1Brush()
        {
            return clickAdorner.V1Brush;
        }

        public void SetV2Brush(Brush value)
        {
            clickAdorner.V2Brush = value;
        }

        public Brush GetV2Brush()
        {
            return clickAdorner.V2Brush;
        }

        public void SetValueCursorVisible(bool value)
        {
            clickAdorner.VVisible = value;
        }

        public bool GetValueCursorVisible()
        {
            return clickAdorner.VVisible;
        }

        /// <summary>
        /// Turns the cursor's pixel position into time: pixels / divWidth gives divisions, times
        /// pointRange gives the point index, times timeInterval the time. With t1 = 72, divWidth
        /// 36, pointRange 10, interval 0.5 this is 10.
        /// </summary>
        public double GetT1Value()
        {
            return GetT1() / divWidth * pointRange * timeInterval;
        }

        public double GetT2Value()
        {
            return GetT2() / divWidth * pointRange * timeInterval;
        }

        /// <summary>
        /// Inverts the value mapping for one channel: 46 px with Range 10, divHeight 23 and Offset
        /// 0 gives 20. Unknown channels give 0.
        /// </summary>
        public double GetV1Value(int index)
        {
            if (!analogChannels.ContainsKey(index))
            {
                return 0;
            }
            return v1 * analogChannels[index].Range / GetDivHeight() - analogChannels[index].Offset;
        }

        public double GetV2Value(int index)
        {
            if (!analogChannels.ContainsKey(index))
            {
                return 0;
            }
            return v2 * analogChannels[index].Range / GetDivHeight() - analogChannels[index].Offset;
        }

        /// <summary>
        /// Enabling creates a new rectangle adorner for the zoom drag; disabling removes it. Zoom
        /// drags also need this rectangle, since EndZoom writes to it.
        /// </summary>
        public void SetZoomEnable(bool enable)
        {
            zoomEnable = enable;

            if (zoomEnable)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(chartAnalog);
                rectAdorner = new RectangleAdorner(chartAnalog);
                if (layer != null)
                {
                    layer.Add(rectAdorner);
                }
            }
            else
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(chartAnalog);

                if (layer != null && rectAdorner != null)
                {
                    layer.Remove(rectAdorner);
                    rectAdorner = null;
                }
            }
        }

        public void SetZoomModifier(ModifierKeys key)
        {
            zoomModifier = key;
        }

        public int GetSize()
        {
            int size = 0;
            foreach (ChartChannel channel in analogChannels.Values)
            {
                size += channel.GetSize();
            }
            foreach (ChartChannel channel in digitalChannels.Values)
            {
                size += channel.GetSize();
            }
            return size;
        }

        /// <summary>
        /// Adds or replaces the entry; history indices with no entry make the layout and selection
        /// code throw.
        /// </summary>
        public void SetHistoryVisible(int historyIndex, bool visible)
        {
            historyVisible[historyIndex] = visible;
        }

        /// <summary>
        /// Shifts the flags of all later histories down one place and drops the last key, which
        /// relies on the keys being 0 to Count - 1.
        /// </summary>
        public void RemoveHistoryVisible(int index)
        {
            if (historyVisible.ContainsKey(index))
            {
                for (int i = index; i < historyVisible.Count - 1; i++)
                {
                    historyVisible[i] = historyVisible[i + 1];
                }
                historyVisible.Remove(historyVisible.Count - 1);
            }
        }

        /// <summary>
        /// Largest history count of any channel in the given set; FitX uses it to see whether
        /// analog channels have any data.
        /// </summary>
        private int GetHistoryCount(IEnumerable<ChartChannel> channels)
        {
            int num = 0;
            foreach (ChartChannel channel in channels)
            {
                num = Math.Max(channel.HistoryCount, num);
            }

            return num;
        }

        public int GetHistoryCount()
        {
            int num = 0;
            foreach (ChartChannel channel in analogChannels.Values)
            {
                num = Math.Max(channel.HistoryCount, num);
            }
            foreach (ChartChannel channel in digitalChannels.Values)
            {
                num = Math.Max(channel.HistoryCount, num);
            }
            return num;
        }

        /// <summary>
        /// The wrapper is read-only, but the ChartChannel objects inside it are the live ones.
        /// </summary>
        public ReadOnlyDictionary<int, ChartChannel> GetAnalogChannels()
        {
            return new ReadOnlyDictionary<int, ChartChannel>(analogChannels);
        }

        public ChartChannel GetAnalogChannel(int channelIndex)
        {
            if (analogChannels.ContainsKey(channelIndex))
            {
                return analogChannels[channelIndex];
            }
            return null;
        }

        public List<int> GetAnalogData(int channelIndex, int historyIndex)
        {
            if (!analogChannels.ContainsKey(channelIndex))
            {
                throw new ArgumentOutOfRangeException(nameof(channelIndex));
            }
            return analogChannels[channelIndex].GetHistory(historyIndex);
        }

        public double GetAnalogRange(int channelIndex)
        {
            if (!analogChannels.ContainsKey(channelIndex))
            {
                throw new ArgumentOutOfRangeException(nameof(channelIndex));
            }
            return analogChannels[channelIndex].Range;
        }

        public double GetAnalogOffset(int channelIndex)
        {
            if (!analogChannels.ContainsKey(channelIndex))
            {
                throw new ArgumentOutOfRangeException(nameof(channelIndex));
            }
            return analogChannels[channelIndex].Offset;
        }

        public List<int> GetDigitalData(int channelIndex, int historyIndex)
        {
            if (!digitalChannels.ContainsKey(channelIndex))
            {
                throw new ArgumentOutOfRangeException(nameof(channelIndex));
            }
            return digitalChannels[channelIndex].GetHistory(historyIndex);
        }

        public void SetEnableRefresh(bool enable)
        {
            enableRefresh = enable;
        }

        /// <summary>
        /// Changes pointRange so the longest history fits the plot width, using analog channels if
        /// any has histories and digital ones otherwise. With 3600 px of content in a 900 px plot
        /// and pointRange 10, the rate is 4 and pointRange becomes 40. The view updates on the next
        /// Refresh.
        /// </summary>
        public void FitX()
        {
            IEnumerable<ChartChannel> channels = GetHistoryCount(analogChannels.Values) > 0 ? analogChannels.Values : digitalChannels.Values;

            GetPointPositionRange(channels, pointRange, divWidth, out double maxPointPosition, out double minPointPosition);
            if (maxPointPosition <= minPointPosition)
            {
                return;
            }

            double tempRange = maxPointPosition - minPointPosition;
            double tempRate = tempRange / chartAnalog.ActualWidth;

            pointRange = Math.Ceiling(pointRange * tempRate);
        }

        /// <summary>
        /// Showing the legend creates new trace adorners on both plots, with the legend items shown
        /// only on the analog one; hiding removes them. MoveLegend uses both adorners while the
        /// legend is visible.
        /// </summary>
        public void SetLegendVisible(bool visible)
        {
            legendVisible = visible;

            if (visible)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(chartAnalog);

                traceAdorner = new MouseTraceCursorAdorner(chartAnalog);
                traceAdorner.SetDataTemplate(TryFindResource("LegendTemplate") as DataTemplate);
                traceAdorner.SetItemsSource(new ObservableCollection<LegendItem>(legends.Values));

                if (layer != null)
                {
                    layer.Add(traceAdorner);
                }

                layer = AdornerLayer.GetAdornerLayer(chartDigital);
                digitalTraceAdorner = new MouseTraceCursorAdorner(chartDigital);
                digitalTraceAdorner.SetItemVisible(false);
                if (layer != null)
                {
                    layer.Add(digitalTraceAdorner);
                }
            }
            else
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(chartAnalog);

                if (layer != null && traceAdorner != null)
                {
                    layer.Remove(traceAdorner);
                    traceAdorner = null;
                }

                layer = AdornerLayer.GetAdornerLayer(chartDigital);

                if (layer != null && digitalTraceAdorner != null)
                {
                    layer.Remove(digitalTraceAdorner);
                }
            }
        }

        public bool GetLegendVisible()
        {
            return legendVisible;
        }

        /// <summary>
        /// A new legend item replaces the adorner's items source with a fresh snapshot of all
        /// items; an existing item is edited in place and takes the colour of its channel, which
        /// must exist. The time row is created with the first legend added.
        /// </summary>
        public void AddLegend(int index, string axis, string name, bool isAnalog = true, bool isHex = false)
        {
            if (isAnalog)
            {
                if (legends.ContainsKey(index))
                {
                    legends[index].Axis = axis;
                    legends[index].Name = name;
                    legends[index].Brush = analogChannels[index].Brush;
                    legends[index].IsHex = isHex;
                }
                else
                {
                    if (!legends.ContainsKey(TimeLegendIndex))
                    {
                        legends.Add(TimeLegendIndex, new LegendItem(TimeLegendIndex, "", StringResource.TimeText + "[ms]"));
                    }
                    LegendItem item = new LegendItem(index, axis, name);
                    item.IsHex = isHex;
                    legends.Add(index, item);

                    traceAdorner?.SetItemsSource(new ObservableCollection<LegendItem>(legends.Values));
                }
            }
            else
            {
                // Digital legend keys are offset so they sort after the analog ones and do not
                // collide with them.
                index += DigitalLegendIndexOffset;
                if (legends.ContainsKey(index))
                {
                    legends[index].Axis = axis;
                    legends[index].Name = name;
                    legends[index].Brush = digitalChannels[index - DigitalLegendIndexOffset].Brush;
                    legends[index].IsHex = isHex;
                }
                else
                {
                    if (!legends.ContainsKey(TimeLegendIndex))
                    {
                        legends.Add(TimeLegendIndex, new LegendItem(TimeLegendIndex, "", "时间[ms]"));
                    }

                    {
                        LegendItem item = new LegendItem(index, axis, name);
                        item.IsHex = isHex;
                        legends.Add(index, item);

                        traceAdorner?.SetItemsSource(new ObservableCollection<LegendItem>(legends.Values));
                    }
                }
            }
        }

        /// <summary>
        /// Removing a row also rebuilds the adorner's item list so the row disappears from the
        /// legend.
        /// </summary>
        public void RemoveLegend(int index, bool isAnalog = true)
        {
            if (!isAnalog)
            {
                index += DigitalLegendIndexOffset;
            }
            if (legends.ContainsKey(index))
            {
                legends.Remove(index);

                traceAdorner?.SetItemsSource(new ObservableCollection<LegendItem>(legends.Values));
            }
        }

        public void ClearAnalogChannel()
        {
            analogChannels.Clear();
        }

        public void ClearDigitalChannel()
        {
            digitalChannels.Clear();
            tags.Clear();
        }

        public void ClearLegends()
        {
            legends.Clear();
        }

        public void SetSelectedChannelIndex(int index)
        {
            selectedChannelIndex = index;

            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public int GetSelectedChannelIndex()
        {
            return selectedChannelIndex;
        }

        /// <summary>
        /// The digital plot row is set to 120 px or collapsed, and the layout is updated first so
        /// Refresh sees the new actual sizes of both plots.
        /// </summary>
        public void SetDigitalChartVisible(bool visible)
        {
            digitalChartVisible = visible;

            if (visible)
            {
                chartHost.RowDefinitions[1].Height = new GridLength(120);
                chartHost.UpdateLayout();
                Refresh(ChartRefreshOperation.Refresh);
            }
            else
            {
                chartHost.RowDefinitions[1].Height = new GridLength(0);
                chartHost.UpdateLayout();
                Refresh(ChartRefreshOperation.Refresh);
            }
        }

        public void SetPointAxisUnit(string unit)
        {
            chartXUnit.Text = unit;
        }
        #endregion

        #region RegionMouseEvent
        /// <summary>
        /// A resize changes the viewport, so the layout is refreshed without tracing and listeners
        /// are told the cursor pixel positions on screen may have moved.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Refresh(ChartRefreshOperation.Refresh);

            CursorChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A left press with the zoom modifier starts a zoom drag; any other press moves a cursor
        /// and tries to select the curve under the mouse.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(chartAnalog);

            if (!BeginZoom(e.ChangedButton, position))
            {
                CursorMove(e.ChangedButton, position);

                SelectChannel(position);
            }
        }

        /// <summary>
        /// Converts the click to a fractional point index, interpolates each visible history of
        /// each visible channel at it, and selects the first channel whose curve is within 5 px
        /// vertically. With x = 4.25 and samples 10 and 14 at indices 4 and 5 the value is 11.
        /// </summary>
        private void SelectChannel(Point point)
        {
            double x = GetX(point.X);
            foreach (ChartChannel channel in analogChannels.Values)
            {
                if (!channel.Visible)
                {
                    continue;
                }
                for (int i = 0; i < channel.HistoryCount; i++)
                {
                    if (historyVisible[i])
                    {
                        List<int> history = channel.GetHistory(i);
                        double value = 0;
                        // Only clicks left of the last sample are tested, so interpolation always
                        // has a sample on both sides.
                        if (history.Count - 1 > x)
                        {
                            int minIndex = (int)Math.Floor(x);
                            int maxIndex = (int)Math.Ceiling(x);
                            if (minIndex == maxIndex)
                            {
                                value = channel.GetHistoryValue(i, minIndex);
                            }
                            else
                            {
                                double minValue = channel.GetHistoryValue(i, minIndex);
                                value = (channel.GetHistoryValue(i, maxIndex) - minValue) / (maxIndex - minIndex) * (x - minIndex) + minValue;
                            }

                            if (Math.Abs(point.Y - GetYCoordinate(channel.Index, value)) < 5)
                            {
                                SetSelectedChannelIndex(channel.Index);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Screen x to fractional point index: (72 + 0) / 36 * 10 = 20.
        /// </summary>
        private double GetX(double coordinate)
        {
            return (coordinate + locationX) / divWidth * pointRange;
        }

        private double GetXCoordinate(int x)
        {
            return x / pointRange * divWidth / locationX;
        }

        /// <summary>
        /// Screen y to value for one channel, the inverse of GetYCoordinate; 0 for an unknown
        /// channel.
        /// </summary>
        private double GetY(int index, double coordinate)
        {
            if (!analogChannels.ContainsKey(index))
            {
                return 0;
            }
            return (lastAreaYMax - locationY - coordinate) * analogChannels[index].Range / GetDivHeight() - analogChannels[index].Offset;
        }

        /// <summary>
        /// Value to screen y for one channel: its value position measured down from the top of the
        /// current view.
        /// </summary>
        private double GetYCoordinate(int index, double y)
        {
            if (!analogChannels.ContainsKey(index))
            {
                return 0;
            }
            return lastAreaYMax - (y + analogChannels[index].Offset) / analogChannels[index].Range * GetDivHeight() - locationY;
        }

        /// <summary>
        /// Presses on the digital plot only move time or value cursors, and only with no modifier
        /// key, so they never start a zoom.
        /// </summary>
        private void OnDigitalMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(chartAnalog);

            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                CursorMove(e.ChangedButton, position);
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            EndZoom(e.ChangedButton);
        }

        /// <summary>
        /// Leaving the plot ends any zoom drag as if the left button were released, and hides the
        /// trace legends.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            EndZoom(MouseButton.Left);
            if (traceAdorner != null)
            {
                traceAdorner.Visibility = Visibility.Hidden;
                if (digitalTraceAdorner != null)
                {
                    digitalTraceAdorner.Visibility = Visibility.Hidden;
                }
            }
        }

        private void OnDigitalMouseLeave(object sender, MouseEventArgs e)
        {
            if (traceAdorner != null)
            {
                traceAdorner.Visibility = Visibility.Hidden;
                if (digitalTraceAdorner != null)
                {
                    digitalTraceAdorner.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// A double click with the zoom modifier undoes the latest zoom.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (zoomModifier == Keyboard.Modifiers)
            {
                ZoomOut();
            }
        }

        /// <summary>
        /// Dragging with the left button moves cursor 1 or, during a zoom drag, resizes the zoom
        /// rectangle; dragging with the right button moves cursor 2. The legend follows the mouse
        /// in every case.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(chartAnalog);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!zoomStart)
                {
                    CursorMove(MouseButton.Left, position);
                }
                else
                {
                    MoveZoom(position);
                }
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                CursorMove(MouseButton.Right, position);
            }
            MoveLegend(position);
        }

        private void OnDigitalMouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(chartDigital);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    CursorMove(MouseButton.Left, position);
                }
            }
            else if (e.RightButton == MouseButtonState.Pressed && Keyboard.Modifiers == ModifierKeys.None)
            {
                CursorMove(MouseButton.Right, position);
            }
            MoveLegend(position);
        }

        /// <summary>
        /// Shows the values at the sample nearest the mouse, for the first visible history found in
        /// historyVisible, and does nothing past the end of the data.
        /// </summary>
        private void MoveLegend(Point point)
        {
            if (!legendVisible)
            {
                return;
            }

            GetPointPositionRange(analogChannels.Values, pointRange, divWidth, out double analogPointMax, out _);
            GetPointPositionRange(digitalChannels.Values, pointRange, divWidth, out double digitalPointMax, out _);

            double maxPointPosition = Math.Max(analogPointMax, digitalPointMax);

            if (point.X + locationX > maxPointPosition)
            {
                return;
            }
            // Rounds to the nearest sample: x = 80 with divWidth 36 and pointRange 10 gives 22.2,
            // so sample 22.
            int pointPosition = (int)Math.Round((point.X + locationX) / divWidth * pointRange);

            traceAdorner.Visibility = Visibility.Visible;
            traceAdorner.CurrentPosition = point;
            digitalTraceAdorner.Visibility = Visibility.Visible;
            digitalTraceAdorner.CurrentPosition = point;

            int historyIndex = 0;
            foreach (KeyValuePair<int, bool> item in historyVisible)
            {
                if (item.Value)
                {
                    historyIndex = item.Key;
                    break;
                }
            }
            if (legends.ContainsKey(TimeLegendIndex))
            {
                // Time row shows the sample index times the sample interval, with four decimals.
                legends[TimeLegendIndex].Value = pointPosition * timeInterval;
                legends[TimeLegendIndex].ValueString = legends[TimeLegendIndex].Value.ToString("F4");
            }
            foreach (ChartChannel channel in analogChannels.Values)
            {
                if (legends.ContainsKey(channel.Index))
                {
                    LegendItem item = legends[channel.Index];
                    List<int> history = channel.GetHistory(historyIndex);
                    if (history.Count > pointPosition)
                    {
                        item.Brush = channel.Brush;
                        // Hex channels show the raw sample in hexadecimal; others are divided by
                        // 10^Scale and shown with Scale decimals, so raw 1234 with Scale 2 shows
                        // 12.34.
                        if (item.IsHex)
                        {
                            item.Value = history[pointPosition];
                            item.ValueString = string.Format("0x{0:X}", history[pointPosition]);
                        }
                        else
                        {
                            item.Value = history[pointPosition] / Math.Pow(10, channel.Scale);
                            item.ValueString = item.Value.ToString(string.Format("F{0}", channel.Scale));
                        }
                    }
                    else
                    {
                        item.Brush = channel.Brush;
                        item.Value = 0;
                        item.ValueString = "0";
                    }
                }
            }
            foreach (ChartChannel channel in digitalChannels.Values)
            {
                if (legends.ContainsKey(channel.Index + DigitalLegendIndexOffset))
                {
                    LegendItem item = legends[channel.Index + DigitalLegendIndexOffset];
                    // Digital rows are collapsed while the digital plot is hidden.
                    item.Visibility = digitalChartVisible ? Visibility.Visible : Visibility.Collapsed;
                    List<int> history = channel.GetHistory(historyIndex);
                    if (history.Count > pointPosition)
                    {
                        item.Brush = channel.Brush;
                        item.Value = history[pointPosition];
                        item.ValueString = history[pointPosition].ToString();
                    }
                    else
                    {
                        item.Brush = channel.Brush;
                        item.Value = 0;
                        item.ValueString = "0";
                    }
                }
            }
        }

        /// <summary>
        /// Left button places cursor 1, right button cursor 2; holding left Ctrl moves the value
        /// cursor instead of the time cursor. Each needs its cursor kind to be visible, and time
        /// cursors cannot be placed beyond the data end.
        /// </summary>
        private void CursorMove(MouseButton button, Point position)
        {
            if (button == MouseButton.Left)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    if (!clickAdorner.VVisible)
                    {
                        return;
                    }
                    // Screen y to value position: lastAreaYMax - locationY - y, the inverse of the
                    // drawing formula.
                    SetV1(lastAreaYMax - locationY - position.Y);
                }
                else
                {
                    if (!clickAdorner.TVisible)
                    {
                        return;
                    }

                    GetPointPositionRange(analogChannels.Values, pointRange, divWidth, out double analogPointMax, out _);
                    GetPointPositionRange(digitalChannels.Values, pointRange, divWidth, out double digitalPointMax, out _);

                    double maxPointPosition = Math.Max(analogPointMax, digitalPointMax);

                    if (position.X + locationX > maxPointPosition)
                    {
                        return;
                    }

                    SetT1(position.X + locationX);
                }
            }
            else if (button == MouseButton.Right)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    if (!clickAdorner.VVisible)
                    {
                        return;
                    }
                    SetV2(lastAreaYMax - locationY - position.Y);
                }
                else
                {
                    if (!clickAdorner.TVisible)
                    {
                        return;
                    }

                    GetPointPositionRange(analogChannels.Values, pointRange, divWidth, out double analogPointMax, out _);
                    GetPointPositionRange(digitalChannels.Values, pointRange, divWidth, out double digitalPointMax, out _);

                    double maxPointPosition = Math.Max(analogPointMax, digitalPointMax);

                    if (position.X + locationX > maxPointPosition)
                    {
                        return;
                    }

                    SetT2(position.X + locationX);
                }
            }
        }

        /// <summary>
        /// Starts a zoom drag only when zoom is enabled, the left button was pressed and the held
        /// modifiers equal the zoom modifier exactly.
        /// </summary>
        private bool BeginZoom(MouseButton button, Point position)
        {
            if (zoomEnable && button == MouseButton.Left && Keyboard.Modifiers == zoomModifier)
            {
                zoomStartPosition = position;
                zoomStart = true;
                return true;
            }
            return false;
        }

        private void MoveZoom(Point position)
        {
            if (zoomEnable && zoomStart && Keyboard.Modifiers == zoomModifier)
            {
                Zoom(zoomStartPosition, position);
                zoomActive = true;
            }
        }

        /// <summary>
        /// Only a drag that actually moved zooms; a down-right rectangle zooms into it, an up-left
        /// one undoes one zoom step. The rectangle is cleared afterwards and the drag ends in any
        /// case.
        /// </summary>
        private void EndZoom(MouseButton button)
        {
            if (zoomEnable && zoomActive && button == MouseButton.Left)
            {
                if (zoomMode)
                {
                    ZoomIn(rectAdorner.Rect, new Rect(0, 0, chartAnalog.ActualWidth, chartAnalog.ActualHeight));
                }
                else
                {
                    ZoomOut();
                }
                rectAdorner.Rect = new Rect(0, 0, 0, 0);
            }
            zoomStart = false;
        }

        /// <summary>
        /// Zooming needs a rectangle with area. RateX and RateY are the rectangle's share of the
        /// plot, e.g. 200 of 800 px gives 0.25, and the point range and every value range are
        /// multiplied by them after the old values are pushed for zoom out.
        /// </summary>
        private void ZoomIn(Rect zoomRect, Rect viewRect)
        {
            if (zoomRect.Width <= 0 || zoomRect.Height <= 0)
            {
                zoomActive = false;
                return;
            }
            ZoomProperty property = new ZoomProperty();
            property.PointRange = pointRange;
            property.LocationX = locationX;
            property.LocationY = locationY;
            property.RateX = zoomRect.Width / viewRect.Width;
            property.RateY = zoomRect.Height / viewRect.Height;
            foreach (KeyValuePair<int, ChartChannel> item in analogChannels)
            {
                property.ValueRanges[item.Key] = item.Value.Range;
                item.Value.Range *= property.RateY;
            }
            zoomHistory.Push(property);

            // Both start values are taken from the old scales before pointRange changes; the value
            // position is divided by RateY to express it in the new, stretched scale.
            zoomStartPoint = GetX(zoomRect.Left);
            zoomStartValueLocation = (lastAreaYMax - locationY - zoomRect.Top) / property.RateY;
            pointRange *= property.RateX;

            // The scale channel is re-read so the Y axis uses the zoomed range; the refresh then
            // places the view, and the event rescales the cursors.
            SetScaleChannel(scaleChannelIndex);
            Refresh(ChartRefreshOperation.ZoomIn);
            ZoomChanged?.Invoke(this, new ZoomChangedEventArgs(Direction.In, property));
            zoomActive = false;
        }

        private void ZoomOut()
        {
            if (zoomHistory.Count > 0)
            {
                Refresh(ChartRefreshOperation.ZoomOut);
            }
            zoomActive = false;
        }

        /// <summary>
        /// Dragging right and down draws a zoom-in rectangle from the start point; dragging left
        /// and up draws a zoom-out rectangle from the end point. Mixed directions leave the last
        /// rectangle and mode in place.
        /// </summary>
        private void Zoom(Point start, Point end)
        {
            if (end.X - start.X >= 0)
            {
                if (end.Y >= start.Y)
                {
                    rectAdorner.Rect = new Rect(start.X, start.Y, end.X - start.X, end.Y - start.Y);
                    zoomMode = true;
                }
            }
            else if (end.Y <= start.Y)
            {
                rectAdorner.Rect = new Rect(end.X, end.Y, start.X - end.X, start.Y - end.Y);
                zoomMode = false;
            }
        }


        /// <summary>
        /// Only user scrolling is handled: programmatic writes (isScrollHang) and active zoom drags
        /// are ignored. The time cursors keep their content positions and are shown or hidden by
        /// where they now fall on screen.
        /// </summary>
        private void OnHScrollValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!(isScrollHang || zoomActive))
            {
                locationX = e.NewValue;
                if (clickAdorner.TVisible)
                {
                    double curT1 = t1 - locationX;
                    if (curT1 > 0 && curT1 < chartAnalog.ActualWidth)
                    {
                        clickAdorner.T1 = curT1;
                        digitalClickAdorner.T1 = curT1;
                        clickAdorner.T1Visible = true;
                        digitalClickAdorner.T1Visible = true;
                    }
                    else
                    {
                        clickAdorner.T1Visible = false;
                        digitalClickAdorner.T1Visible = false;
                    }
                    double curT2 = t2 - locationX;
                    if (curT2 > 0 && curT2 < chartAnalog.ActualWidth)
                    {
                        clickAdorner.T2 = curT2;
                        digitalClickAdorner.T2 = curT2;
                        clickAdorner.T2Visible = true;
                        digitalClickAdorner.T2Visible = true;
                    }
                    else
                    {
                        clickAdorner.T2Visible = false;
                        digitalClickAdorner.T2Visible = false;
                    }
                }
                Refresh(ChartRefreshOperation.LocationXChanged);
            }
        }

        /// <summary>
        /// Same as the horizontal handler for the value cursors, using the area top from the last
        /// refresh.
        /// </summary>
        private void OnVScrollValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!(isScrollHang || zoomActive))
            {
                locationY = e.NewValue;
                if (clickAdorner.VVisible)
                {
                    double curV1 = lastAreaYMax - locationY - v1;
                    if (curV1 > 0 && curV1 < chartAnalog.ActualHeight)
                    {
                        clickAdorner.V1 = curV1;
                        clickAdorner.V1Visible = true;
                    }
                    else
                    {
                        clickAdorner.V1Visible = false;
                    }
                    double curV2 = lastAreaYMax - locationY - v2;
                    if (curV2 > 0 && curV2 < chartAnalog.ActualHeight)
                    {
                        clickAdorner.V2 = curV2;
                        clickAdorner.V2Visible = true;
                    }
                    else
                    {
                        clickAdorner.V2Visible = false;
                    }
                }
                Refresh(ChartRefreshOperation.LocationYChanged);
            }
        }

        /// <summary>
        /// 滚轮事件处理，用于控制坐标轴移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseWheelHandler(object sender, MouseWheelEventArgs e)
        {
            switch (Keyboard.Modifiers)
            {
                case ModifierKeys.Shift:
                    HScroll(e.Delta);
                    break;
                case ModifierKeys.None:
                    VScroll(e.Delta);
                    break;
            }
        }

        /// <summary>
        /// delta / 120 is integer division, so one standard notch of 120 moves 100 px (wheel up
        /// scrolls up) and smaller deltas truncate toward zero. The result is clamped to the bar's
        /// range before it is set, which triggers the scroll handler.
        /// </summary>
        private void VScroll(int delta)
        {
            double tempValue = delta / 120 * -100 + vScroll.Value;

            if (tempValue > vScroll.Maximum)
            {
                tempValue = vScroll.Maximum;
            }
            else if (tempValue < vScroll.Minimum)
            {
                tempValue = vScroll.Minimum;
            }
            vScroll.Value = tempValue;
        }

        private void HScroll(int delta)
        {
            double tempValue = delta / 120 * 100 + hScroll.Value;

            if (tempValue > hScroll.Maximum)
            {
                tempValue = hScroll.Maximum;
            }
            else if (tempValue < hScroll.Minimum)
            {
                tempValue = hScroll.Minimum;
            }
            hScroll.Value = tempValue;
        }
        #endregion

        #region 坐标轴尺寸计算
        /// <summary>
        /// Minimum and maximum sample over the visible histories of one channel, reading hex
        /// channels as unsigned raw samples and others through GetHistoryValue. With no visible
        /// samples both are 0.
        /// </summary>
        private void GetValueRange(ChartChannel channel, out double max, out double min)
        {
            double valueMin = double.MaxValue;
            double valueMax = double.MinValue;
            for (int index = 0; index < channel.HistoryCount; index++)
            {
                if (historyVisible[index])
                {
                    if (channel.IsHex)
                    {
                        foreach (int value in channel.GetHistory(index))
                        {
                            valueMin = Math.Min((uint)value, valueMin);
                            valueMax = Math.Max((uint)value, valueMax);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < channel.GetPointCount(index); i++)
                        {
                            double value = channel.GetHistoryValue(index, i);
                            valueMin = Math.Min(value, valueMin);
                            valueMax = Math.Max(value, valueMax);
                        }
                    }
                }
            }

            if (valueMax < valueMin)
            {
                valueMin = 0;
                valueMax = 0;
            }
            max = valueMax;
            min = valueMin;
        }

        /// <summary>
        /// Rounds the value extent out to whole divisions: values from -3 to 17 with Offset 0,
        /// Range 10 and divHeight 23 give -23 to 46.
        /// </summary>
        private void GetValuePositionRange(ChartChannel channel, double divHeight, out double max, out double min)
        {
            GetValueRange(channel, out double valueMax, out double valueMin);

            min = Math.Floor((valueMin + channel.Offset) / channel.Range) * divHeight;
            max = Math.Ceiling((valueMax + channel.Offset) / channel.Range) * divHeight;
        }

        /// <summary>
        /// Union of all channels' extents; with no channels the start values stay crossed and both
        /// results become 0.
        /// </summary>
        private void GetValuePositionRange(IEnumerable<ChartChannel> channels, double divHeight, out double valuePositionMax, out double valuePositionMin)
        {
            double minLocation = double.MaxValue;
            double maxLocation = double.MinValue;
            foreach (ChartChannel channel in channels)
            {
                GetValuePositionRange(channel, divHeight, out double temp_max, out double temp_min);

                minLocation = Math.Min(temp_min, minLocation);
                maxLocation = Math.Max(temp_max, maxLocation);
            }

            valuePositionMin = minLocation;
            valuePositionMax = maxLocation;

            if (minLocation > maxLocation)
            {
                valuePositionMax = 0;
                valuePositionMin = 0;
            }
        }

        /// <summary>
        /// Content width in pixels from the longest history of any channel, visible or not; the
        /// left edge is always 0. 1000 samples at divWidth 36 and pointRange 10 give 3600 px.
        /// </summary>
        private void GetPointPositionRange(IEnumerable<ChartChannel> channels, double pointRange, double divWidth, out double pointPositionMax, out double pointPositionMin)
        {
            pointPositionMin = 0;
            double maxCount = 0;
            foreach (ChartChannel channel in channels)
            {
                for (int i = 0; i < channel.HistoryCount; i++)
                {
                    if (maxCount < channel.GetHistory(i).Count)
                    {
                        maxCount = channel.GetHistory(i).Count;
                    }
                }
            }
            pointPositionMax = maxCount * divWidth / pointRange;
        }

        /// <summary>
        /// Content extent for layout: the value area is at least the view height, centred on the
        /// data, and the point area at least the view width. Data from 0 to 46 in a 299 px view
        /// gives an area from -126.5 to 172.5.
        /// </summary>
        private void CalculateAreaSize(IEnumerable<ChartChannel> channels, double divHeight, double pointRange, double divWidth, double valuePositionRange, double pointPositionRange, out double valuePositionMax, out double valuePositionMin, out double pointPositionMax, out double pointPositionMin)
        {
            GetValuePositionRange(channels, divHeight, out valuePositionMax, out valuePositionMin);
            GetPointPositionRange(channels, pointRange, divWidth, out pointPositionMax, out pointPositionMin);

            if (valuePositionMax - valuePositionMin < valuePositionRange)
            {
                double middle = (valuePositionMax + valuePositionMin) / 2;
                valuePositionMax = middle + valuePositionRange / 2;
                valuePositionMin = middle - valuePositionRange / 2;
            }
            if (pointPositionMax - pointPositionMin < pointPositionRange)
            {
                pointPositionMax = pointPositionMin + pointPositionRange;
            }
        }
        #endregion
    }
}
