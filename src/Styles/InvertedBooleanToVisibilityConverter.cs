/*
 * Works like the plain bool-to-Visibility converter but negates the input first, so Hidden or
 * Collapsed comes when the value differs from TriggerValue and Visible when it equals it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Peripheral_FX.Styles
{
	public class InvertedBooleanToVisibilityConverter : IValueConverter
	{
		public bool TriggerValue { get; set; }
		public bool IsHidden { get; set; }

		public InvertedBooleanToVisibilityConverter()
		{
			TriggerValue = false;
			IsHidden = true;
		}

		private object GetVisibility( object value )
		{
			if( !( value is bool ) )
				return DependencyProperty.UnsetValue;

			bool boolValue = (bool)value;
			// Negation happens before the tests; with the defaults, true becomes false, matches
			// TriggerValue and gives Hidden, while false gives Visible.
			boolValue = !boolValue;

			if( boolValue && TriggerValue && IsHidden || !boolValue && !TriggerValue && IsHidden )
				return Visibility.Hidden;
			else if( boolValue && TriggerValue && !IsHidden || !boolValue && !TriggerValue && !IsHidden )
				return Visibility.Collapsed;
			else
				return Visibility.Visible;
		}


		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			return GetVisibility( value );
		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotImplementedException();
		}
	}
}
