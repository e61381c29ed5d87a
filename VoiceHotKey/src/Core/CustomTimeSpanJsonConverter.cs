using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VoiceHotKey.Core;

/// <summary>
/// Reads and writes nullable TimeSpan as a string; empty or unparsable input becomes null rather
/// than an error.
/// </summary>
public class CustomTimeSpanJsonConverter : JsonConverter<TimeSpan?>
{
    public override TimeSpan? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var value = reader.GetString();
        if (string.IsNullOrEmpty(value)) return null;


        if (TimeSpan.TryParse(value, out var timespan)) return timespan;


        // Retries with an hours prefix, so minutes and seconds with a fraction, such as "05:30.5",
        // which the first parse rejects, give 00:05:30.5.
        if (TimeSpan.TryParse("00:" + value, out var minutesAndSeconds)) return minutesAndSeconds;

        return null;
    }

    public override void Write(Utf8JsonWriter writer, TimeSpan? value, JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        // Written in the standard TimeSpan format, which the first parse in Read accepts again.
        writer.WriteStringValue(value.ToString());
    }
}
