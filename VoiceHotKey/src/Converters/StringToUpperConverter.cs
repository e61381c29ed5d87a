/*
 * One-way converter that upper-cases text using the invariant culture.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace VoiceHotKey.Converters
{
    internal class StringToUpperConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is string strValue)
            {
                return strValue.ToUpperInvariant();
            }

            // Non-string values go through ToString first; null stays null.
            return value?.ToString()?.ToUpperInvariant();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack throws, so bind only one way.
            throw new NotSupportedException();
        }
    }
}
