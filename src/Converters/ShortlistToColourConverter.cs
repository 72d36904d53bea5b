using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ICON_BIM_Desktop.Converters
{
    /// <summary>
    /// Converts a bool (IsInShortlist) to a Brush object for UI binding
    /// </summary>
    public class ShortlistToColourConverter : IValueConverter
    {
        public object Convert(object value, Type type, object parameter, CultureInfo language)
        {
            // bind to the green resource if it's in the shortlist, else bind to transparency

            if (System.Convert.ToBoolean(value))
            {
                // FindResource throws if "GreenAccent" cannot be found from the main window, and
                // MainWindow must already be set.
                return (Brush)Application.Current.MainWindow.FindResource("GreenAccent");
            }
            else
            {
                return "Transparent";
            }
        }

        /// <summary>
        /// One-way only; a two-way binding would throw here.
        /// </summary>
        public object ConvertBack(object value, Type type, object parameter, CultureInfo language)
        {
            throw new NotImplementedException();
        }
    }
}
