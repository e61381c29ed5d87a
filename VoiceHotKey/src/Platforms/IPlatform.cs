using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Input;
using Avalonia.Platform;
using VoiceHotKey.Platforms.Audio;

namespace VoiceHotKey.Platforms;

/// <summary>
/// The operating system services the library needs: windows and focus, paste and selection, key
/// state, microphones and memory. The desktop program registers the implementation.
/// </summary>
public interface IPlatform
{
    IPlatformWindow? GetActiveWindowOrDefault();

    bool ActivateWindow(IPlatformWindow window);

    bool ActivateWindow(IPlatformHandle handle);

    /// <summary>
    /// Null or Success == false means the caret position is unknown.
    /// </summary>
    KeyboardCursorPosition? GetKeyboardCursorPosition();

    Task PasteAsync(string text);

    Task<string?> GetSelectedTextAsync();

    IReadOnlyCollection<Key> GetDownKeys();

    bool IsKeyDown(Key key);

    void SendKeyUp(Key key);

    IEnumerable<IAudioDevice> GetAudioDevices();

    event EventHandler<IAudioDevice>? AudioDeviceChanged;

    IAudioLevelTracker CreateAudioLevelTracker(string deviceId);

    /// <summary>
    /// Bytes.
    /// </summary>
    long GetTotalMemory();

    long GetUsedMemory();

    long GetAvailableMemory();
}
