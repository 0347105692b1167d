/*
 * Supplies WPF chart helpers: two bindable data holders for legend entries and tags, and three
 * adorners drawn over a chart element. The click cursor adorner paints up to two vertical and two
 * horizontal dashed lines in OnRender. Every one of its properties is registered with
 * AffectsRender, so any change repaints it. The trace cursor adorner hosts a dashed Line and an
 * ItemsControl as visual children and places both in ArrangeOverride whenever CurrentPosition is
 * set; the caller supplies the item template and source. The rectangle adorner draws a dashed box
 * at Rect. All three turn off hit testing so mouse input reaches the adorned element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CyleMex.Controls.Chart
{
    /// <summary>
    /// One legend row. Apart from Index, each property is backed by a dependency property, so
    /// bindings in a template see changes to it.
    /// </summary>
    public class LegendItem : DependencyObject
    {
        /// <summary>
        /// Axis and Name default to an empty string rather than null, so string bindings never
        /// receive null unless a caller sets it.
        /// </summary>
        public static readonly DependencyProperty AxisProperty   = DependencyProperty.Register("Axis", typeof(string), typeof(LegendItem),new PropertyMetadata(string.Empty) );
        public static readonly DependencyProperty NameProperty   = DependencyProperty.Register("Name", typeof(string), typeof(LegendItem),new PropertyMetadata(string.Empty) );
        public static readonly DependencyProperty ValueProperty  = DependencyProperty.Register("Value", typeof(double), typeof(LegendItem), new PropertyMetadata(0d));
        /// <summary>
        /// Brush defaults to null. Only the three-argument constructor sets it to black, so items
        /// made with the parameterless constructor have no brush until one is assigned.
        /// </summary>
        public static readonly DependencyProperty BrushProperty  = DependencyProperty.Register("Brush", typeof(Brush ), typeof(LegendItem), new PropertyMetadata(null));
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(LegendItem), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// ValueString and IsHex are stored independently of Value. Nothing in this class derives
        /// the string from the number, so whoever sets Value must also update ValueString.
        /// </summary>
        public static readonly DependencyProperty ValueStringProperty = DependencyProperty.Register("ValueString", typeof(string), typeof(LegendItem), new PropertyMetadata(""));
        public static readonly DependencyProperty IsHexProperty = DependencyProperty.Register("IsHex", typeof(bool), typeof(LegendItem), new PropertyMetadata(false));

        public LegendItem()
        {
        }

        public LegendItem(int index, string axis, string name)
        {
            Index = index;
            Axis = axis;
            Name = name;
            Brush = Brushes.Black;
        }

        /// <summary>
        /// Index is a plain auto-property, so changing it raises no property change and bound views
        /// will not refresh.
        /// </summary>
        public int Index { get; set; }
        public string Axis
        {
            get { return (string)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }
        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }
        public string ValueString
        {
            get { return (string)GetValue(ValueStringProperty); }
            set { SetValue(ValueStringProperty, value); }
        }
        public bool IsHex
        {
            get { return (bool)GetValue(IsHexProperty); }
            set { SetValue(IsHexProperty, value); }
        }
    }

    /// <summary>
    /// A tag marker whose value, offset, brush and visibility are all dependency properties, so a
    /// template can bind to them.
    /// </summary>
    public class TagItem:DependencyObject
    {
        /// <summary>
        /// Value is typed as object, so any value can be stored; how it is shown is left to the
        /// binding or template that uses it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(TagItem), new PropertyMetadata (null));
        public static readonly DependencyProperty OffsetProperty  = DependencyProperty.Register("Offset", typeof(double), typeof(TagItem), new PropertyMetadata(0d));
        public static readonly DependencyProperty BrushProperty  = DependencyProperty.Register("Brush", typeof(Brush), typeof(TagItem), new PropertyMetadata(null));
        /// <summary>
        /// Unlike LegendItem, a tag defaults to Collapsed, so a new tag stays hidden until
        /// Visibility is set.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(TagItem), new PropertyMetadata(Visibility.Collapsed));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }
    }


    /// <summary>
    /// Draws click cursors in the adorner's own coordinates: T1 and T2 are x positions of vertical
    /// lines, and V1 and V2 are y positions of horizontal lines.
    /// </summary>
    public class MouseClickCursorAdorner : Adorner
    {
        /// <summary>
        /// AffectsRender invalidates rendering on every change, so setting a position, brush,
        /// thickness or flag triggers OnRender again.
        /// </summary>
        public static readonly DependencyProperty T1Property        = DependencyProperty.Register("T1"       , typeof(double), typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(0d,        FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty T1BrushProperty   = DependencyProperty.Register("T1Brush"  , typeof(Brush) , typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(Brushes.DeepPink, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty T1ThicknessProperty = DependencyProperty.Register("T1Thickness", typeof(double), typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(1d,        FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty T2Property        = DependencyProperty.Register("T2"       , typeof(double), typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(0d,        FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty T2BrushProperty   = DependencyProperty.Register("T2Brush"  , typeof(Brush) , typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(Brushes.Purple, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty T2ThicknessProperty = DependencyProperty.Register("T2Thickness", typeof(double), typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(1d,        FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// TVisible is the group switch for both vertical lines and defaults to false, so nothing
        /// vertical is drawn until it is set true.
        /// </summary>
        public static readonly DependencyProperty TVisibleProperty = DependencyProperty.Register("TVisible", typeof(bool), typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty V1Property        = DependencyProperty.Register("V1"       , typeof(double), typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(0d       , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty V1BrushProperty   = DependencyProperty.Register("V1Brush"  , typeof(Brush ) , typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(Brushes.Red  , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty V1ThicknessProperty = DependencyProperty.Register("V1Thickness", typeof(double), typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(1d       , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty V2Property        = DependencyProperty.Register("V2"       , typeof(double), typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(0d       , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty V2ThicknessProperty = DependencyProperty.Register("V2Thickness", typeof(double), typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(1d       , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty V2BrushProperty   = DependencyProperty.Register("V2Brush"  , typeof(Brush ) , typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(Brushes.Green, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// VVisible plays the same role for the horizontal pair and also starts false.
        /// </summary>
        public static readonly DependencyProperty VVisibleProperty = DependencyProperty.Register("VVisible", typeof(bool  ) , typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(false  , FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The per-line flags default to true and are only consulted when their group switch is on.
        /// For example, TVisible true with T2Visible false draws only T1.
        /// </summary>
        public static readonly DependencyProperty T1VisibleProperty = DependencyProperty.Register("T1Visible", typeof(bool), typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(true  , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty T2VisibleProperty = DependencyProperty.Register("T2Visible", typeof(bool), typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(true  , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty V1VisibleProperty = DependencyProperty.Register("V1Visible", typeof(bool), typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(true  , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty V2VisibleProperty = DependencyProperty.Register("V2Visible", typeof(bool), typeof(MouseClickCursorAdorner), new FrameworkPropertyMetadata(true  , FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Turning off hit testing lets clicks pass through the cursor lines to the chart beneath.
        /// </summary>
        public MouseClickCursorAdorner(UIElement element) : base(element) 
        {
            IsHitTestVisible = false;
        }

        public double T1
        {
            get { return (double)GetValue(T1Property); }
            set { SetValue(T1Property, value); }
        }
        public Brush T1Brush
        {
            get { return (Brush)GetValue(T1BrushProperty); }
            set { SetValue(T1BrushProperty, value); }
        }


        public double T1Thickness
        {
            get { return (double)GetValue(T1ThicknessProperty); }
            set { SetValue(T1ThicknessProperty, value); }
        }

        public double T2
        {
            get { return (double)GetValue(T2Property); }
            set { SetValue(T2Property, value); }
        }
        public Brush T2Brush
        {
            get { return (Brush)GetValue(T2BrushProperty); }
            set { SetValue(T2BrushProperty, value); }
        }

        public double T2Thickness
        {
            get { return (double)GetValue(T2ThicknessProperty); }
            set { SetValue(T2ThicknessProperty, value); }
        }

        public bool TVisible
        {
            get { return (bool)GetValue(TVisibleProperty); }
            set { SetValue(TVisibleProperty, value); }
        }


        public double V1
        {
            get { return (double)GetValue(V1Property); }
            set { SetValue(V1Property, value); }
        }
        public Brush V1Brush
        {
            get { return (Brush)GetValue(V1BrushProperty); }
            set { SetValue(V1BrushProperty, value); }
        }

        public double V1Thickness
        {
            get { return (double)GetValue(V1ThicknessProperty); }
            set { SetValue(V1ThicknessProperty, value); }
        }
        public double V2
        {
            get { return (double)GetValue(V2Property); }
            set { SetValue(V2Property, value); }
        }
        public double V2Thickness
        {
            get { return (double)GetValue(V2ThicknessProperty); }
            set { SetValue(V2ThicknessProperty, value); }
        }

        public Brush V2Brush
        {
            get { return (Brush)GetValue(V2BrushProperty); }
            set { SetValue(V2BrushProperty, value); }
        }
        public bool VVisible
        {
            get { return (bool)GetValue(VVisibleProperty); }
            set { SetValue(VVisibleProperty, value); }
        }

        public bool T1Visible
        {
            get { return (bool)GetValue(T1VisibleProperty); }
            set { SetValue(T1VisibleProperty, value); }
        }
        public bool T2Visible
        {
            get { return (bool)GetValue(T2VisibleProperty); }
            set { SetValue(T2VisibleProperty, value); }
        }
        public bool V1Visible
        {
            get { return (bool)GetValue(V1VisibleProperty); }
            set { SetValue(V1VisibleProperty, value); }
        }

        public bool V2Visible
        {
            get { return (bool)GetValue(V2VisibleProperty); }
            set { SetValue(V2VisibleProperty, value); }
        }

        /// <summary>
        /// A new pen is built on each render from the current property values. The dash pattern 5,2
        /// is measured in multiples of pen thickness, so at thickness 1 each dash is 5 units long
        /// with a 2-unit gap, and at thickness 2 it is 10 and 4.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (TVisible)
            {
                if (T1Visible)
                {
                    Pen p1 = new Pen(T1Brush, T1Thickness);
                    p1.DashStyle = new DashStyle();
                    p1.DashStyle.Dashes = new DoubleCollection() { 5, 2 };
                    p1.DashCap = PenLineCap.Flat;
                    // The vertical line spans the adorner's full height at x = T1. For example, T1
                    // = 120 gives (120,0) to (120,ActualHeight).
                    drawingContext.DrawLine(p1, new Point(T1, 0), new Point(T1, ActualHeight));
                }

                if (T2Visible)
                {
                    Pen p2 = new Pen(T2Brush, T2Thickness);
                    p2.DashStyle = new DashStyle();
                    p2.DashStyle.Dashes = new DoubleCollection() { 5, 2 };
                    p2.DashCap = PenLineCap.Flat;
                    drawingContext.DrawLine(p2, new Point(T2, 0), new Point(T2, ActualHeight));
                }
            }
            if (VVisible)
            {
                if (V1Visible)
                {
                    Pen p1 = new Pen(V1Brush, V1Thickness);
                    p1.DashStyle = new DashStyle();
                    p1.DashStyle.Dashes = new DoubleCollection() { 5, 2 };
                    p1.DashCap = PenLineCap.Flat;
                    // The horizontal line spans the full width at y = V1. For example, V1 = 40
                    // gives (0,40) to (ActualWidth,40).
                    drawingContext.DrawLine(p1, new Point(0, V1), new Point(ActualWidth, V1));
                }
                if (V2Visible)
                {
                    Pen p2 = new Pen(V2Brush, V2Thickness);
                    p2.DashStyle = new DashStyle();
                    p2.DashStyle.Dashes = new DoubleCollection() { 5, 2 };
                    p2.DashCap = PenLineCap.Flat;
                    drawingContext.DrawLine(p2, new Point(0, V2), new Point(ActualWidth, V2));
                }
            }
        }
    }

    /// <summary>
    /// A tracking cursor: a dashed vertical line at the mouse x plus a semi-transparent list of
    /// item values beside the pointer.
    /// </summary>
    public class MouseTraceCursorAdorner : Adorner
    {
        Line line;
        ItemsControl items;

        Point currentPosition;
        public MouseTraceCursorAdorner(UIElement element) : base(element)
        {
             // The adorner starts Hidden, so the caller must set Visibility to show it. Hidden,
             // unlike Collapsed, still takes part in layout.
             Visibility = System.Windows.Visibility.Hidden;

            line = new Line();
            line.StrokeDashArray = new DoubleCollection { 5, 2 };
            line.Stroke = Brushes.Red;
            line.StrokeThickness = 1;


            items = new ItemsControl();
            // A brush created here is not frozen, so setting its Opacity on the next line is
            // allowed; the white background is drawn at 70% opacity.
            items.Background = new SolidColorBrush(Colors.White);
            items.Background.Opacity = 0.7;
            // Makes the ItemsControl a shared-size scope, so Grid columns with the same
            // SharedSizeGroup in the item template line up across rows.
            System.Windows.Controls.Grid.SetIsSharedSizeScope(items, true);

            IsHitTestVisible = false;
            // The children are added in the same order GetVisualChild returns them: line at index
            // 0, items at index 1. This order draws the list on top of the line.
            AddVisualChild(line);
            AddVisualChild(items);
        }
        /// <summary>
        /// Setting the position only invalidates arrange. The children are repositioned but not
        /// re-measured, so ArrangeOverride does the placement work.
        /// </summary>
        public Point CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                currentPosition = value;
                InvalidateArrange();
            }
        }

        /// <summary>
        /// A null template is rejected with ArgumentNullException before it reaches the
        /// ItemsControl.
        /// </summary>
        public void SetDataTemplate(DataTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            items.ItemTemplate = template;

        }
        /// <summary>
        /// The collection is handed straight to the ItemsControl; its items are shown using the
        /// template set through SetDataTemplate.
        /// </summary>
        public void SetItemsSource(System.Collections.IEnumerable collection)
        {
            items.ItemsSource = collection;
        }

        /// <summary>
        /// Hiding uses Collapsed, so the list drops out of layout while the line stays visible.
        /// </summary>
        public void SetItemVisible(bool visible)
        {
            items.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// The list goes 2 units to the right of the cursor if it fits, otherwise 2 units to its
        /// left. For example, with width 400, list width 80 and X = 350, 352 + 80 = 432 is not
        /// under 400, so itemsX = 350 − 80 − 2 = 268. Vertically it sits above the cursor when
        /// there is room; with Y = 50 and height 60, 50 − 60 = −10 is not positive, so itemsY stays
        /// 50.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            line.Y1 = 0;
            line.Y2 = finalSize.Height;

            // ActualWidth and ActualHeight come from the previous layout pass, while the arranged
            // size is DesiredSize. After the list changes size, one arrange may place it using the
            // old size.
            double itemsX = (currentPosition.X + 2) + items.ActualWidth    < finalSize.Width  ? (currentPosition.X+2) : (currentPosition.X - items.ActualWidth-2);
            double itemsY = (currentPosition.Y    - items.ActualHeight) > 0 ? (currentPosition.Y - items.ActualHeight) : currentPosition.Y;

            // The line's X1 and X2 stay 0, so arranging its box at currentPosition.X puts the
            // stroke exactly at the cursor x, from 0 to the height set in Y2.
            line.Arrange(new Rect(new Point(currentPosition.X, 0), finalSize));
            items.Arrange(new Rect(new Point(itemsX, itemsY), items.DesiredSize));

            return finalSize;
        }

        /// <summary>
        /// The count is fixed at 2 to match the two children added in the constructor;
        /// GetVisualChild must accept exactly these indexes.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return 2; }
        }
        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            if (index == 0)
            {
                return line;
            }
            else if (index == 1)
            {
                return items;
            }
            else
            {
                // Any index other than 0 or 1 is outside the two children and throws.
                throw new ArgumentOutOfRangeException();
            }
        }
    }


    /// <summary>
    /// Shows a dashed selection rectangle, typically while a zoom area is dragged, without
    /// intercepting mouse input.
    /// </summary>
    public class RectangleAdorner : Adorner
    {
        Rectangle zoomArea;
        Rect rect;
        public RectangleAdorner(UIElement element) : base(element)
        {
            IsHitTestVisible = false;

            zoomArea = new Rectangle();
            zoomArea.Stroke = Brushes.Black;
            zoomArea.StrokeThickness = 1;
            // Two values of 2 give equal dashes and gaps, each twice the stroke thickness.
            zoomArea.StrokeDashArray.Add(2);
            zoomArea.StrokeDashArray.Add(2);

            // Starts empty at the origin, so nothing visible is drawn until Rect is assigned.
            rect = new Rect(0,0,0,0);
            AddVisualChild(zoomArea);
        }
        /// <summary>
        /// The setter copies width and height onto the shape so its DesiredSize follows them, then
        /// invalidates arrange so the box moves to the new top-left corner.
        /// </summary>
        public Rect Rect
        {
            get { return rect; }
            set
            {
                rect = value;
                zoomArea.Width = rect.Width;
                zoomArea.Height = rect.Height;
                InvalidateArrange();
            }
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Only the top-left corner of rect positions the shape; its size comes from
            // DesiredSize, which follows the Width and Height set in the Rect setter.
            zoomArea.Arrange(new Rect(rect.TopLeft, zoomArea.DesiredSize));
            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// There is a single visual child, the rectangle, returned for index 0.
        /// </summary>
        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            if (index > 0)
                throw new ArgumentOutOfRangeException();
            return zoomArea;
        }
    }

}
