// Stands in for the Extended WPF Toolkit's IntegerUpDown control. It is not the toolkit.
using System;
using System.Globalization;
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A whole-number box with up/down buttons. Value is kept within [Minimum, Maximum] and steps
    /// by Increment; for example Increment 10 in 0..500 gives 30 after three clicks up from 0.
    /// </summary>
    public class IntegerUpDown : UpDownBase
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged, CoerceValueInRange));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(int), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(int.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(int), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(int.MaxValue, OnRangeChanged));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            nameof(Increment), typeof(int), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(1));

        /// <summary>The value shown, or null for an empty box.</summary>
        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>How far one button click moves the value.</summary>
        public int Increment
        {
            get { return (int)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        protected override string FormatValue()
        {
            return Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : "";
        }

        protected override void ParseValue(string text)
        {
            if (long.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out long typed))
            {
                Value = Clamp(typed);
            }
        }

        protected override void Step(int direction)
        {
            Value = Clamp((long)(Value ?? 0) + (long)Increment * direction);
        }

        /// <summary>Clamps into [Minimum, Maximum] (Minimum wins if they cross).</summary>
        private int Clamp(long value)
        {
            return (int)Math.Max(Minimum, Math.Min(Maximum, value));
        }

        private static object CoerceValueInRange(DependencyObject d, object baseValue)
        {
            var value = (int?)baseValue;
            return value.HasValue ? ((IntegerUpDown)d).Clamp(value.Value) : value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IntegerUpDown)d).RefreshText();
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }
    }
}
