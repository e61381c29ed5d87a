/*
 * Multi-value converter that returns true when all bound values equal the first by object.Equals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace VoiceHotKey.Converters
{
    internal class EqualsConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than two values, including none, count as equal.
            if (values.Count < 2)
            {
                return true;
            }

            var firstValue = values[0];
            for (int i = 1; i < values.Count; i++)
            {
                // Stops at the first mismatch, e.g. values 1, 1, 2 give false.
                if (!Equals(firstValue, values[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
