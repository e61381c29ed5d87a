using Avalonia.Controls;
using Avalonia.Platform;

namespace VoiceHotKey.Platforms;

/// <summary>
/// A top-level window of any process, captured to give the focus back to it later.
/// </summary>
public interface IPlatformWindow
{
    /// <summary>
    /// True when the window belongs to this process.
    /// </summary>
    bool IsVoiceHotKey { get; }

    Screen? GetScreenOrDefault(Window window);
}
