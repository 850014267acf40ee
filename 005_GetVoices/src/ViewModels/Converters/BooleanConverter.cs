/*
 * Generic IValueConverter that maps a bool to one of two values of type T and maps those values
 * back to a bool.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace GetVoices.ViewModels.Converters
{
    public class BooleanConverter<T> : IValueConverter
    {
        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public T True { get; set; }
        public T False { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null, a non-bool value or false all produce False.
            return (value is bool && (bool)value) ? True : False;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true only for a T equal to True, so with Visible and Collapsed the value
            // Hidden converts back to false.
            return value is T && EqualityComparer<T>.Default.Equals((T)value, True);
        }
    }
}
