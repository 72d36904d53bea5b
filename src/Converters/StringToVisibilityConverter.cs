/*
 * Shows an element only when its bound value, read as text, is not blank. IsReversed shows it only
 * when the text is blank.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ICON_BIM_Desktop.Converters
{
    /// <summary>
    /// Converts a string to visibility, for use when string is not empty
    /// </summary>
    public class StringToVisibilityConverter : IValueConverter
    {
        public bool IsReversed { get; set; }

        public object Convert(object value, Type type, object parameter, CultureInfo language)
        {
            // Null, empty and whitespace-only text all count as blank, so "  " gives Collapsed, or
            // Visible when reversed. Other types are tested through ToString, so the number 0
            // becomes "0" and counts as present.
            if (!string.IsNullOrWhiteSpace(value?.ToString()))
            {
                if (IsReversed)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }

            if (IsReversed)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type type, object parameter, CultureInfo language)
        {
            throw new NotImplementedException();
        }
    }
}
