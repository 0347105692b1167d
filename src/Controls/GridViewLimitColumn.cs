/*
 * A GridView column whose Width stays between its Minimum and Maximum. Width's metadata is
 * overridden with a coerce callback that clamps the value. Changing either limit re-runs that
 * coercion, so an existing width moves into the new range.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CyleMex.Controls
{
    public class GridViewLimitColumn : GridViewColumn
    {
        public GridViewLimitColumn()
        {
        }

        #region Dependency properties

        /// <summary>
        /// The defaults, double.MinValue and double.MaxValue, leave the width unlimited until a
        /// limit is set.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(GridViewLimitColumn), new PropertyMetadata(double.MinValue, CoerceWidthToLimits));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(GridViewLimitColumn), new PropertyMetadata(double.MaxValue, CoerceWidthToLimits));

        #endregion Dependency properties

        #region Constructor

        static GridViewLimitColumn()
        {
            WidthProperty.OverrideMetadata(
               typeof(GridViewLimitColumn),
               new FrameworkPropertyMetadata(double.NaN,
                                             new PropertyChangedCallback(OnValueChanged),
                                             new CoerceValueCallback(CoerceValue))
                                             );
        }

        #endregion Constructor

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void CoerceWidthToLimits(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(WidthProperty);
        }

        /// <summary>
        /// Clamps against Minimum first and then Maximum, so if Minimum is above Maximum the
        /// Maximum wins. With limits 50 and 200, a width of 300 becomes 200 and a width of 20
        /// becomes 50. NaN, the automatic width, fails both comparisons and passes through
        /// unchanged.
        /// </summary>
        private static object CoerceValue(DependencyObject d, object value)
        {
            GridViewLimitColumn control = (GridViewLimitColumn)d;
            double val = (double)value;

            val = (val < control.Minimum) ? control.Minimum : val;
            val = (val > control.Maximum) ? control.Maximum : val;

            return val;
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set
            {
                if (Minimum == value)
                    return;

                // Bindings and direct SetValue calls bypass this setter, so this notification is
                // raised only for assignments made through the property.
                SetValue(MinimumProperty, value);
                OnPropertyChanged(new PropertyChangedEventArgs("Minimum"));
            }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set
            {
                if (Maximum == value)
                    return;

                SetValue(MaximumProperty, value);
                OnPropertyChanged(new PropertyChangedEventArgs("Maximum"));
            }
        }
    }
}
