/*
 * Exposes one Avalonia clipboard instance through a static, app-wide property.
 */
using Avalonia.Input.Platform;

namespace VoiceHotKey;

public static class GlobalDependencies
{
    /// <summary>
    /// Null until code in this assembly assigns it.
    /// </summary>
    public static IClipboard Clipboard { get; internal set; }
}
