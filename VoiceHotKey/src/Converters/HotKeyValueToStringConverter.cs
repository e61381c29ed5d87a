/*
 * Converts between a HotKeyValue and its text for binding; parsing happens only in ConvertBack.
 */
using System;
using System.Globalization;
using System.Linq;
using Avalonia.Data;
using Avalonia.Data.Converters;
using VoiceHotKey.Platforms.Mouse;
using VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;

namespace VoiceHotKey.Converters
{
    internal class HotKeyValueToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as HotKeyValue)?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not string valueStr || string.IsNullOrEmpty(valueStr))
            {
                return HotKeyValue.Empty;
            }

            // Text recognised as a mouse button takes priority over key parsing and gives a value
            // with no keys.
            if (MouseButtonKey.TryParse(valueStr, out var mouseButtonKey))
            {
                return new HotKeyValue(Array.Empty<Avalonia.Input.Key>(), mouseButtonKey);
            }

            // Parts are split on '+', those that parse to Key.None are dropped and the rest are
            // sorted by KeyOrder; if none remain, the result has no keys and no mouse button.
            var keys = valueStr.Split('+')
                .Select(HotKeyValue.ParseKeyOrDefault)
                .Where(x => x != Avalonia.Input.Key.None)
                .OrderBy(HotKeyValue.KeyOrder)
                .ToArray();

            return new HotKeyValue(keys, null);
        }
    }
}
