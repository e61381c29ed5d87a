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


        var isTimespan = TimeSpan.TryParse(value, out var timespan);
        if (isTimespan) return timespan;


        // Retries with an hours prefix, so "05:30" read as minutes and seconds gives 00:05:30 if
        // the first parse failed.
        var isTimespan2 = TimeSpan.TryParse("00:" + value, out var timespan2);
        if (isTimespan2) return timespan2;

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
