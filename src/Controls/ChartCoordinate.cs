/*
 * Draws a chart's plot area, a grid plus one polyline per visible channel history, into a single
 * bitmap-cached DrawingVisual. Callers set the pixel mapping with SetPointProperty and
 * SetValueProperty, then call Refresh, which rebuilds the drawing from scratch. GetPoints turns
 * each sample into a pixel position and uses the Clip helpers to keep only the parts of each
 * segment that lie inside the element's bounds. A static class handler turns second clicks of
 * either mouse button into PreviewMouseDoubleClick and MouseDoubleClick events raised on this
 * element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CyleMex.Controls
{
    public partial class ChartCoordinate : FrameworkElement
    {
        private VisualCollection children;
        private DrawingVisual painter;
        /// <summary>
        /// Set by SetPointProperty: the horizontal scroll in pixels, the number of samples per
        /// division and the pixels per division.
        /// </summary>
        private double _pointPositionMin;
        private double _pointRange;
        private double _divWidth;
        /// <summary>
        /// Set by SetValueProperty: the pixel row where a channel value plus its offset equals
        /// zero, and the pixels per division. Larger values plot higher, above that row.
        /// </summary>
        private double _valuePositionMax;
        private double _divHeight;

        public ChartCoordinate()
        {
            painter = new DrawingVisual();
            // BitmapCache keeps the rendered drawing as a bitmap at scale 1, so it is reused until
            // Refresh replaces the content.
            painter.CacheMode = new BitmapCache(1);
            children = new VisualCollection(this) { painter };
        }

        #region DoubleClickEvent

        /// <summary>
        /// Both events use the Direct strategy, so only handlers attached to this element receive
        /// them.
        /// </summary>
        public static readonly RoutedEvent PreviewMouseDoubleClickEvent = EventManager.RegisterRoutedEvent
  ("PreviewMouseDoubleClick", RoutingStrategy.Direct, typeof(MouseButtonEventHandler), typeof(ChartCoordinate));

        public static readonly RoutedEvent MouseDoubleClickEvent = EventManager.RegisterRoutedEvent
            ("MouseDoubleClick", RoutingStrategy.Direct, typeof(MouseButtonEventHandler), typeof(ChartCoordinate));

        /// <summary>
        /// The final true argument makes these handlers run even for mouse-downs another handler
        /// has already marked handled, so double clicks still get through.
        /// </summary>
        static ChartCoordinate()
        {
            EventManager.RegisterClassHandler(typeof(ChartCoordinate), ChartCoordinate.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ChartCoordinate.HandleDoubleClick), true);
            EventManager.RegisterClassHandler(typeof(ChartCoordinate), ChartCoordinate.MouseLeftButtonDownEvent, new MouseButtonEventHandler(ChartCoordinate.HandleDoubleClick), true);
            EventManager.RegisterClassHandler(typeof(ChartCoordinate), ChartCoordinate.PreviewMouseRightButtonDownEvent, new MouseButtonEventHandler(ChartCoordinate.HandleDoubleClick), true);
            EventManager.RegisterClassHandler(typeof(ChartCoordinate), ChartCoordinate.MouseRightButtonDownEvent, new MouseButtonEventHandler(ChartCoordinate.HandleDoubleClick), true);
        }

        public event MouseButtonEventHandler PreviewMouseDoubleClick
        {
            add { AddHandler(PreviewMouseDoubleClickEvent, value); }
            remove { RemoveHandler(PreviewMouseDoubleClickEvent, value); }
        }

        protected virtual void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            RaiseEvent(e);
        }

        public event MouseButtonEventHandler MouseDoubleClick
        {
            add { AddHandler(MouseDoubleClickEvent, value); }
            remove { RemoveHandler(MouseDoubleClickEvent, value); }
        }

        protected virtual void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            RaiseEvent(e);
        }

        private static void HandleDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            // Each mouse-down carries its own ClickCount. Only the second press raises an event;
            // third and later presses raise nothing.
            if (e.ClickCount == 2)
            {
                ChartCoordinate me = (ChartCoordinate)sender;
                MouseButtonEventArgs newEvent = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice);
                // Both preview mouse-downs map to the preview double click and both plain ones map
                // to MouseDoubleClick, whichever button was pressed; ChangedButton tells handlers
                // which button it was.
                if (e.RoutedEvent == UIElement.PreviewMouseLeftButtonDownEvent || e.RoutedEvent == UIElement.PreviewMouseRightButtonDownEvent)
                {
                    newEvent.RoutedEvent = ChartCoordinate.PreviewMouseDoubleClickEvent;
                    newEvent.Source = e.OriginalSource;
                    me.OnPreviewMouseDoubleClick(newEvent);
                }
                else
                {
                    newEvent.RoutedEvent = ChartCoordinate.MouseDoubleClickEvent;
                    newEvent.Source = e.OriginalSource;
                    me.OnMouseDoubleClick(newEvent);
                }
                // Handling the double click also marks the underlying mouse-down handled, which
                // stops it reaching handlers that don't ask for handled events.
                if (newEvent.Handled)
                    e.Handled = true;
            }
        }

        #endregion DoubleClickEvent

        /// <summary>
        /// Only stores the values. The next Refresh uses them for both the grid and the traces, so
        /// call this before Refresh whenever the mapping changes.
        /// </summary>
        public void SetPointProperty(double pointPositionMin, double pointRange, double divWidth)
        {
            _pointPositionMin = pointPositionMin;
            _pointRange = pointRange;
            _divWidth = divWidth;
        }

        public void SetValueProperty(double valuePositionMax, double divHeight)
        {
            _valuePositionMax = valuePositionMax;
            _divHeight = divHeight;
        }

        /// <summary>
        /// RenderOpen discards the previous drawing, so each call redraws the grid and every trace,
        /// and the grid is drawn even when chartChannels is null. A history is drawn only if
        /// historyVisible holds true for its index. Within each channel, the first history drawn,
        /// the lowest visible index, keeps full opacity and later ones are drawn at half opacity.
        /// </summary>
        public void Refresh(IEnumerable<ChartChannel> chartChannels, Dictionary<int, bool> historyVisible)
        {
            using (DrawingContext dc = painter.RenderOpen())
            {
                DrawGridLine(dc, _pointPositionMin, _divWidth, _valuePositionMax, _divHeight);

                if (chartChannels == null)
                {
                    return;
                }

                foreach (var channel in chartChannels)
                {
                    if (channel.Visible)
                    {
                        int loopCount = 0;
                        for (int historyIndex = 0; historyIndex < channel.HistoryCount; historyIndex++)
                        {
                            // CloneCurrentValue gives a modifiable copy, so setting Opacity leaves
                            // the channel's own Brush unchanged, even if that brush is frozen.
                            Brush brush = channel.Brush.CloneCurrentValue();
                            if (historyVisible.TryGetValue(historyIndex, out var visible) && visible)
                            {
                                if (loopCount > 0)
                                {
                                    brush.Opacity = 0.5;
                                }
                                DrawPoints(dc, _pointPositionMin, _pointRange, _divWidth, _valuePositionMax, _divHeight, channel, historyIndex, brush, 2);
                                loopCount++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Steps its lines exactly as ChartAxis steps its labels. Every fifth division index is
        /// solid and the rest are dashed; this includes negative multiples of five, since -5 % 5 is
        /// 0 in C#.
        /// </summary>
        private void DrawGridLine(DrawingContext context, double pointPositionMin, double divWidth, double valuePositionMax, double divHeight)
        {
            Pen solidPen = new Pen(Brushes.LightGray, 1);
            Pen lightPen = new Pen(Brushes.LightGray, 1);
            lightPen.DashStyle = new DashStyle(new double[] { 2, 2 }, 0);
            solidPen.Freeze();
            // Frozen pens can't change, which lets WPF skip change tracking for them.
            lightPen.Freeze();

            var width = this.ActualWidth;
            var height = this.ActualHeight;

            /// vertical axis
            int index = (int)Math.Ceiling(pointPositionMin / divWidth);
            // Ceiling picks the first vertical line at or right of the left edge: pointPositionMin
            // 230 and divWidth 100 give index 3 at x 70.
            double position = index * divWidth - pointPositionMin;
            while (position < width)
            {
                context.DrawLine(index % 5 == 0 ? solidPen : lightPen, new Point(position, 0), new Point(position, height));
                position += divWidth;
                index++;
            }

            /// horizontal axis
            index = (int)Math.Truncate(valuePositionMax / divHeight);
            // Truncation picks the line nearest the top and then steps down with a falling index:
            // valuePositionMax 250 and divHeight 100 give index 2 at y 50, then 1 at y 150 and 0
            // at y 250.
            position = valuePositionMax - index * divHeight;
            while (position < height)
            {
                context.DrawLine(index % 5 == 0 ? solidPen : lightPen, new Point(0, position), new Point(width, position));
                position += divHeight;
                index--;
            }
        }

        /// <summary>
        /// Builds one open, unfilled figure from the clipped points and strokes it with round
        /// joins. Hex channels pass isSigned false, so their raw values skip the Scale division.
        /// </summary>
        private void DrawPoints(DrawingContext context, double pointPositionMin, double pointRange, double divWidth, double valuePositionMax, double divHeight, ChartChannel channel, int historyIndex, Brush brush, double thickness)
        {
            StreamGeometry resGraph = new StreamGeometry();
            using (StreamGeometryContext resGraphContext = resGraph.Open())
            {
                var vbPoints = GetPoints(pointPositionMin, pointRange, divWidth, valuePositionMax, channel.Range, divHeight, channel, historyIndex, !channel.IsHex, channel.Offset);
                resGraphContext.BeginFigure(vbPoints.Count > 0 ? vbPoints[0] : new Point(), false, false);
                resGraphContext.PolyLineTo(vbPoints, true, true);
            }
            var newPen = new Pen(brush, thickness);
            newPen.LineJoin = PenLineJoin.Round;
            context.DrawGeometry(null, newPen, resGraph);
        }

        /// <summary>
        /// Maps sample i to x = i × divWidth / pointRange − pointPositionMin and y =
        /// valuePositionMax − (v + offset) / range × divHeight. With divWidth 100, pointRange 50
        /// and pointPositionMin 200, sample 300 lands at x 400. With valuePositionMax 300, range
        /// 10, divHeight 50 and offset 0, value 20 lands at y 200. Points come out left to right,
        /// so they form one polyline.
        /// </summary>
        private PointCollection GetPoints(double pointPositionMin, double pointRange, double divWidth, double valuePositionMax, double range, double divHeight, ChartChannel channel, int historyIndex, bool isSigned, double offset)
        {
            PointCollection points = new PointCollection();
            double w = this.ActualWidth;
            double h = this.ActualHeight;
            // NaN means no previous sample exists. For the first sample the Clip helpers then get
            // a NaN slope and add nothing.
            double lX = double.NaN;
            double lY = double.NaN;
            List<int> history = channel.GetHistory(historyIndex);
            for (int i = 0; i < history.Count; i++)
            {
                // Unsigned reading reinterprets the raw int bits, so -1 becomes 4294967295, and it
                // skips the Scale division.
                double v = isSigned ? channel.GetHistoryValue(historyIndex, i) : (uint)history[i];
                double x = i * divWidth / pointRange - pointPositionMin;
                double y = valuePositionMax - (v + offset) / range * divHeight;
                // The first sample past the right edge adds the point where its segment leaves the
                // view, then ends the loop. A y below 0 is above the top edge, and a y above h is
                // below the bottom edge.
                if (x > w)
                {
                    if (y < 0)
                    {
                        ClipRightPoint0(points, lX, lY, x, y, h, w);
                    }
                    else if (y <= h)
                    {
                        ClipRightPoint1(points, lX, lY, x, y, h, w);
                    }
                    else
                    {
                        ClipRightPoint2(points, lX, lY, x, y, h, w);
                    }
                    break;
                }
                // Samples left of the left edge add nothing but still become the previous point,
                // so the next visible sample can add the left-edge crossing.
                if (x >= 0)
                {
                    if (y < 0)
                    {
                        ClipLeftCenterPoint0(points, lX, lY, x, y, h, w);
                    }
                    else if (y <= h)
                    {
                        // Adds the entry point when the segment came from outside the view, then
                        // adds the sample itself.
                        ClipLeftCenterPoint1(points, lX, lY, x, y, h, w);
                        points.Add(new Point(x, y));
                    }
                    else
                    {
                        ClipLeftCenterPoint2(points, lX, lY, x, y, h, w);
                    }
                }
                lX = x;
                lY = y;
            }
            return points;
        }

        /// <summary>
        /// The current sample is above the top edge and within the width. All Clip helpers use the
        /// line y = kx + b through both samples, where b is its height at x 0 and −b/k is its top
        /// crossing. If the previous sample is left of the view, this adds the left-edge entry, or
        /// the bottom crossing when that entry lies below, then the top exit; when b &lt; 0 the
        /// whole visible part is above and nothing is added. If the previous sample is inside, it
        /// adds the top exit; if below, the bottom then top crossings; if also above, nothing.
        /// </summary>
        private void ClipLeftCenterPoint0(PointCollection points, double lX, double lY, double x, double y, double h, double w)
        {
            double k = (y - lY) / (x - lX);
            double b = y - k * x;
            if (double.IsNaN(k))
            {
                return;
            }
            double pX = 0;
            double pY = 0;
            if (lX < 0)
            {
                if (b < 0)
                {
                    return;
                }
                if (lY >= 0)
                {
                    if (lY >= 0 && lY <= h)
                    {
                        pX = 0;
                        pY = k * pX + b;
                        points.Add(new Point(pX, pY));

                        pY = 0;
                        pX = (pY - b) / k;
                        points.Add(new Point(pX, pY));
                        return;
                    }
                    else
                    {
                        pX = 0;
                        pY = k * pX + b;
                        if (pY > h)
                        {
                            pY = h;
                            pX = (pY - b) / k;
                            points.Add(new Point(pX, pY));
                        }
                        else
                        {
                            points.Add(new Point(pX, pY));
                        }

                        pY = 0;
                        pX = (pY - b) / k;
                        points.Add(new Point(pX, pY));
                        return;
                    }
                }
            }
            else if (lX >= 0 && lX <= w)
            {
                if (lY >= 0)
                {
                    if (lY >= 0 && lY <= h)
                    {
                        pY = 0;
                        // Example: previous (10, 50) and current (20, -50) give k -10 and b 150,
                        // so the top crossing is at x 15.
                        pX = (pY - b) / k;
                        points.Add(new Point(pX, pY));
                        return;
                    }
                    else
                    {
                        pY = h;
                        pX = (pY - b) / k;
                        points.Add(new Point(pX, pY));

                        pY = 0;
                        pX = (pY - b) / k;
                        points.Add(new Point(pX, pY));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The current sample lies inside the view, so at most one entry point is added before the
        /// caller adds the sample. From the left, the entry is at x 0 when that height is within
        /// 0..h; otherwise it is the bottom crossing if the previous sample was below, or the top
        /// crossing if it was above. From within the width, it adds the top or bottom crossing when
        /// the previous sample was above or below, and nothing when it was already inside.
        /// </summary>
        private void ClipLeftCenterPoint1(PointCollection points, double lX, double lY, double x, double y, double h, double w)
        {
            double k = (y - lY) / (x - lX);
            double b = y - k * x;
            if (double.IsNaN(k))
            {
                return;
            }
            double pX = 0;
            double pY = 0;
            if (lX < 0)
            {
                if (lY >= 0)
                {
                    if (lY >= 0 && lY <= h)
                    {
                        pX = 0;
                        pY = k * pX + b;
                        if (pY >= 0 && pY <= h)
                        {
                            points.Add(new Point(pX, pY));
                            return;
                        }
                    }
                    else
                    {
                        pX = 0;
                        pY = k * pX + b;
                        if (pY >= 0 && pY <= h)
                        {
                            points.Add(new Point(pX, pY));
                            return;
                        }

                        pY = h;
                        pX = (pY - b) / k;
                        points.Add(new Point(pX, pY));
                        return;
                    }
                }
                else
                {
                    pX = 0;
                    pY = k * pX + b;
                    if (pY >= 0 && pY <= h)
                    {
                        points.Add(new Point(pX, pY));
                        return;
                    }

                    pY = 0;
                    pX = (pY - b) / k;
                    points.Add(new Point(pX, pY));
                    return;
                }
            }
            else if (lX >= 0 && lX <= w)
            {
                if (lY < 0)
                {
                    pY = 0;
                    pX = (pY - b) / k;
                    points.Add(new Point(pX, pY));
                    return;
                }
                else if (lY >= 0 && lY <= h)
                {
                    return;
                }
                else
                {
                    pY = h;
                    pX = (pY - b) / k;
                    points.Add(new Point(pX, pY));
                    return;
                }
            }
        }

        /// <summary>
        /// The counterpart of ClipLeftCenterPoint0 for a current sample below the bottom edge. From
        /// the left, b &gt; h means nothing is visible. Otherwise it adds any entry point at the
        /// left or top edge, then the bottom crossing at x = (h − b) / k. A previous sample that is
        /// also below adds nothing.
        /// </summary>
        private void ClipLeftCenterPoint2(PointCollection points, double lX, double lY, double x, double y, double h, double w)
        {
            double k = (y - lY) / (x - lX);
            double b = y - k * x;
            if (double.IsNaN(k))
            {
                return;
            }
            double pX = 0;
            double pY = 0;
            if (lX < 0)
            {
                if (b > h)
                {
                    return;
                }
                if (lY >= 0)
                {
                    if (lY >= 0 && lY <= h)
                    {
                        pX = 0;
                        pY = k * pX + b;
                        points.Add(new Point(pX, pY));

                        pY = h;
                        pX = (pY - b) / k;
                        points.Add(new Point(pX, pY));
                        return;
                    }
                }
                else
                {
                    pX = 0;
                    pY = k * pX + b;
                    if (pY < 0)
                    {
                        pY = 0;
                        pX = (pY - b) / k;
                        points.Add(new Point(pX, pY));
                    }
                    else
                    {
                        points.Add(new Point(pX, pY));
                    }

                    pY = h;
                    pX = (pY - b) / k;
                    points.Add(new Point(pX, pY));
                    return;
                }
            }
            else if (lX >= 0 && lX <= w)
            {
                if (lY >= 0)
                {
                    if (lY >= 0 && lY <= h)
                    {
                        pY = h;
                        pX = (pY - b) / k;
                        points.Add(new Point(pX, pY));
                    }
                }
                else
                {
                    pY = 0;
                    pX = (pY - b) / k;
                    points.Add(new Point(pX, pY));

                    pY = h;
                    pX = (pY - b) / k;
                    points.Add(new Point(pX, pY));
                    return;
                }
            }
        }

        /// <summary>
        /// The current sample is beyond the right edge and above the top. If the previous sample is
        /// within the height, this adds the exit at x w, or the top crossing when the segment
        /// leaves through the top first. If the previous sample is below, it adds the bottom
        /// crossing when that lies within the width, then the right-edge or top exit. A previous
        /// sample that is also above adds nothing.
        /// </summary>
        private void ClipRightPoint0(PointCollection points, double lX, double lY, double x, double y, double h, double w)
        {
            double k = (y - lY) / (x - lX);
            double b = y - k * x;
            if (double.IsNaN(k))
            {
                return;
            }
            double pX = 0;
            double pY = 0;
            if (lY >= 0)
            {
                if (lY >= 0 && lY <= h)
                {
                    pX = w;
                    pY = k * pX + b;
                    if (pY < 0)
                    {
                        pY = 0;
                        pX = (pY - b) / k;
                        points.Add(new Point(pX, pY));
                        return;
                    }
                    else
                    {
                        points.Add(new Point(pX, pY));
                        return;
                    }
                }
                else
                {
                    pY = h;
                    pX = (pY - b) / k;
                    if (pX <= w)
                    {
                        points.Add(new Point(pX, pY));
                    }

                    pX = w;
                    pY = pX * k + b;
                    if (pY < 0)
                    {
                        pY = 0;
                        pX = (pY - b) / k;
                        points.Add(new Point(pX, pY));
                        return;
                    }
                    else if (pY <= h)
                    {
                        points.Add(new Point(pX, pY));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The current sample is beyond the right edge but within the height. If the previous
        /// sample is inside, this adds the right-edge point (w, kw + b). If it is below or above,
        /// this first adds the bottom or top crossing when its x is within w, then adds the
        /// right-edge point when that lies in the view.
        /// </summary>
        private void ClipRightPoint1(PointCollection points, double lX, double lY, double x, double y, double h, double w)
        {
            double k = (y - lY) / (x - lX);
            double b = y - k * x;
            if (double.IsNaN(k))
            {
                return;
            }
            double pX = 0;
            double pY = 0;
            if (lY >= 0)
            {
                if (lY >= 0 && lY <= h)
                {
                    pX = w;
                    pY = pX * k + b;
                    points.Add(new Point(pX, pY));
                    return;
                }
                else
                {
                    pY = h;
                    pX = (pY - b) / k;
                    if (pX <= w)
                    {
                        points.Add(new Point(pX, pY));
                    }

                    pX = w;
                    pY = pX * k + b;
                    if (pY <= h)
                    {
                        points.Add(new Point(pX, pY));
                    }
                }
            }
            else
            {
                pY = 0;
                pX = (pY - b) / k;
                if (pX <= w)
                {
                    points.Add(new Point(pX, pY));
                }

                pX = w;
                pY = pX * k + b;
                if (pY >= 0)
                {
                    points.Add(new Point(pX, pY));
                    return;
                }
            }
        }

        /// <summary>
        /// The counterpart of ClipRightPoint0 for a current sample below the bottom edge. From
        /// inside the height, it exits at the right edge or at the bottom crossing. From above, it
        /// adds the top crossing, then the right-edge point, pulled back to the bottom crossing
        /// when it falls below. From below, it adds nothing.
        /// </summary>
        private void ClipRightPoint2(PointCollection points, double lX, double lY, double x, double y, double h, double w)
        {
            double k = (y - lY) / (x - lX);
            double b = y - k * x;
            if (double.IsNaN(k))
            {
                return;
            }
            double pX = 0;
            double pY = 0;
            if (lY >= 0)
            {
                if (lY >= 0 && lY <= h)
                {
                    pX = w;
                    pY = pX * k + b;

                    if (pY > h)
                    {
                        pY = h;
                        pX = (pY - b) / k;
                        points.Add(new Point(pX, pY));
                        return;
                    }
                    else
                    {
                        points.Add(new Point(pX, pY));
                        return;
                    }
                }
            }
            else
            {
                pY = 0;
                pX = (pY - b) / k;
                if (pX <= w)
                {
                    points.Add(new Point(pX, pY));
                }

                pX = w;
                pY = pX * k + b;
                if (pY > h)
                {
                    pY = h;
                    pX = (pY - b) / k;
                }
                if (pY >= 0)
                {
                    points.Add(new Point(pX, pY));
                    return;
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        protected override int VisualChildrenCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// Together with the count override, this exposes the single painter visual so WPF renders
        /// the drawing.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                throw new ArgumentOutOfRangeException();
            }
            return children[index];
        }

        /// <summary>
        /// Every tested point counts as a hit, so the element receives mouse input, including
        /// double clicks, over empty areas with no grid line or trace.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {

            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }
    }
}
