using System;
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
