using System;
using System.Windows;
using System.Windows.Data;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// Convert a boolean value to a Visibility type
    /// </summary>
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class VisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Convert a bool into a visibility value
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <param name="targetType">visibility</param>
        /// <param name="parameter">null</param>
        /// <param name="culture">current culture</param>
        /// <returns>Visible if value is false, Collapsed if value is true</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a bool, including null, counts as false and gives Visible.
            bool valueBool = value is bool ? (bool)value : false;
            // Inverted on purpose: the template hides the title text for products and the check
            // box for titles.
            return (!valueBool) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Converting back is not supported
        /// </summary>
        /// <param name="value">visibility value</param>
        /// <param name="targetType">typeof(bool)</param>
        /// <param name="parameter">null</param>
        /// <param name="culture">current culture</param>
        /// <returns>never returns</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bindings that use this converter are one-way, so this is never reached from the
            // shown XAML.
            throw new NotImplementedException();
        }
    }
}
