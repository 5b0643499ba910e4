/*
 * Maps a bool binding value to one of two configurable Visibility values, Visible for true and
 * Collapsed for false by default, and maps those values back to bool.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace wellevia.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class BoolToVisibilityConverter : IValueConverter
    {
        public BoolToVisibilityConverter()
        {
            TrueValue = Visibility.Visible;
            FalseValue = Visibility.Collapsed;
        }

        public Visibility TrueValue { get; set; }
        public Visibility FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a bool, null included, yields null rather than a Visibility.
            if (!(value is bool))
            {
                return null;
            }

            return (bool)value ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // TrueValue is checked first, so if both properties hold the same Visibility,
            // ConvertBack returns true; any other value returns null.
            if (Equals(value, TrueValue))
                return true;
            if (Equals(value, FalseValue))
                return false;

            return null;
        }
    }
}
