using ICON_BIM_Desktop.Model;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ICON_BIM_Desktop.Converters
{
    /// <summary>
    /// Enum to string via converter
    /// </summary>
    public class StatusToTextConverter : IValueConverter
    {
        /// <summary>
        /// Unboxing throws for null or for any value that is not a FileStatus.
        /// </summary>
        public object Convert(object value, Type type, object parameter, CultureInfo language)
        {
            //convert the status enum to be display text in the file list
            switch ((FileStatus)value)
            {
                case FileStatus.NewFile:
                    return "AVAILABLE ONLINE";
                case FileStatus.NeedsUpdate:
                    return "UPDATE AVAILABLE";
                case FileStatus.Current:
                    return "AVAILABLE LOCALLY";
                // Values outside the enum display as local.
                default:
                    return "AVAILABLE LOCALLY";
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
