using System.Diagnostics;

namespace VoiceHotKey.Utils;

public static class StopwatchUtils
{
    /// <summary>
    /// The time since a Stopwatch.GetTimestamp() value.
    /// </summary>
    public static TimeSpan GetElapsedTime(this long startTimestamp)
    {
        return Stopwatch.GetElapsedTime(startTimestamp);
    }
}
