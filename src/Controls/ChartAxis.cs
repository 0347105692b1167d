/*
 * Draws tick labels for one chart axis into a single DrawingVisual, which the VisualChildrenCount
 * and GetVisualChild overrides expose so WPF renders it. Each Refresh call replaces the whole
 * drawing. The six-parameter overload labels the vertical value axis and the four-parameter one
 * labels the horizontal sample axis. Both step through division lines the same way ChartCoordinate
 * steps its grid.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace CyleMex.Controls
{
    public class ChartAxis : FrameworkElement
    {
        private VisualCollection children;
        private DrawingVisual painter;

        public ChartAxis()
        {
            painter = new DrawingVisual();
            children = new VisualCollection(this) { painter };
        }

        public void Refresh(double valuePositionMax, double range, double divHeight, Brush brush, double offset, bool isHex)
        {
            using (DrawingContext dc = painter.RenderOpen())
            {
                // Starts at the line nearest the top: valuePositionMax 250 and divHeight 100 give
                // index 2 at y 50. Each step then moves one division down and one index lower
                // until it passes ActualHeight.
                int index = (int)Math.Truncate(valuePositionMax / divHeight);
                double position = valuePositionMax - index * divHeight;
                while (position < ActualHeight)
                {
                    // Inverts the plotting formula, so the line at index i reads i × range −
                    // offset; hex labels cast that to long first.
                    double value = index * range - offset;
                    FormattedText text = CreateText(isHex ? string.Format("0x{0:X}", (long)value) : value.ToString("0.###"), brush);
                    dc.DrawText(text, new Point(ActualWidth - text.Width - 2, position - text.Height / 2));
                    position += divHeight;
                    index--;
                }
            }
        }

        public void Refresh(double pointPositionMin, double range, double divWidth, Brush brush)
        {
            using (DrawingContext dc = painter.RenderOpen())
            {
                // Ceiling picks the first line at or right of the left edge: pointPositionMin 150
                // and divWidth 100 give index 2 at x 50, labelled 2 × range.
                int index = (int)Math.Ceiling(pointPositionMin / divWidth);
                double position = index * divWidth - pointPositionMin;
                while (position < ActualWidth)
                {
                    FormattedText text = CreateText((index * range).ToString("0.####"), brush);
                    dc.DrawText(text, new Point(position - text.Width / 2, 0));
                    position += divWidth;
                    index++;
                }
            }
        }

        private FormattedText CreateText(string text, Brush brush)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 12, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        protected override int VisualChildrenCount
        {
            get { return children.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                throw new ArgumentOutOfRangeException();
            }
            return children[index];
        }
    }
}
