// Stands in for the Extended WPF Toolkit's DoubleUpDown control. It is not the toolkit.
using System;
using System.Globalization;
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A decimal-number box with up/down buttons. Value is kept within [Minimum, Maximum] and steps
    /// by Increment without binary noise; for example Increment 0.1 gives 1.3 after 13 clicks up
    /// from 0, not 1.3000000000000003.
    /// </summary>
    public class DoubleUpDown : UpDownBase
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(DoubleUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged, CoerceValueInRange));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(DoubleUpDown),
            new FrameworkPropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(DoubleUpDown),
            new FrameworkPropertyMetadata(double.MaxValue, OnRangeChanged));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            nameof(Increment), typeof(double), typeof(DoubleUpDown),
            new FrameworkPropertyMetadata(1d));

        /// <summary>The value shown, or null for an empty box.</summary>
        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>How far one button click moves the value.</summary>
        public double Increment
        {
            get { return (double)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        protected override string FormatValue()
        {
            // 15 significant digits hide noise already in a bound value (1.3000000000000003 shows 1.3).
            return Value.HasValue ? Value.Value.ToString("G15", CultureInfo.CurrentCulture) : "";
        }

        protected override void ParseValue(string text)
        {
            if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double typed)
                && !double.IsNaN(typed))
            {
                Value = typed;
            }
        }

        protected override void Step(int direction)
        {
            double current = Value ?? Clamp(0);
            double step = Increment * direction;

            // Decimal sums keep steps exact (0.1 stays 0.1); decimal holds about +-7.9e28, so very
            // large values step as plain doubles.
            const double decimalSafe = 1e15;
            if (Math.Abs(current) < decimalSafe && Math.Abs(step) < decimalSafe)
            {
                Value = (double)((decimal)current + (decimal)step);
            }
            else
            {
                Value = current + step;
            }
        }

        /// <summary>Clamps into [Minimum, Maximum] (Minimum wins if they cross).</summary>
        private double Clamp(double value)
        {
            return Math.Max(Minimum, Math.Min(Maximum, value));
        }

        private static object CoerceValueInRange(DependencyObject d, object baseValue)
        {
            var value = (double?)baseValue;
            return value.HasValue ? ((DoubleUpDown)d).Clamp(value.Value) : value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleUpDown)d).RefreshText();
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }
    }
}
