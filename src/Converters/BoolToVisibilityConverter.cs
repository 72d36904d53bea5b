/*
 * Maps a boolean to Visible or Collapsed for WPF bindings. IsReversed flips the mapping in both
 * directions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ICON_BIM_Desktop.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {		
		public bool IsReversed { get; set; }

		public object Convert(object value, Type type, object parameter, CultureInfo language)
		{
			// Convert.ToBoolean turns null into false, so a null source collapses the element
			// unless IsReversed is set.
			bool flag = System.Convert.ToBoolean(value);

            if (IsReversed)
            {
				flag = !flag;
            }

			if (flag)
			{
				return Visibility.Visible;
			}
			else
			{
				return Visibility.Collapsed;
			}
		}

		public object ConvertBack(object value, Type type, object parameter, CultureInfo language)
		{
			// Hidden matches neither branch, so it converts back to false whether or not
			// IsReversed is set.
			var visibility = (Visibility)value;
            if (IsReversed)
            {
				return visibility == Visibility.Collapsed;
			}
            return visibility == Visibility.Visible;
		}
	}
}
