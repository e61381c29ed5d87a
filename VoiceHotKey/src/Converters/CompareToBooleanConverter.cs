/*
 * One-way converter that yields true when the bound value matches the converter parameter.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace VoiceHotKey.Converters
{
    internal class CompareToBooleanConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                return value == null;
            }
            if (value == null)
            {
                return false;
            }
            // Strings compare case-insensitively against value.ToString(), e.g. parameter "dark"
            // matches an enum value Dark; a null parameter matches only a null value.
            if (parameter is string parameterString)
            {
                return string.Compare(parameterString, value.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0;
            }
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack throws, so bind only one way.
            throw new NotSupportedException();
        }
    }
}
