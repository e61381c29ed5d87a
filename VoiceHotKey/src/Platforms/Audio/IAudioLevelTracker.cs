namespace VoiceHotKey.Platforms.Audio;

/// <summary>
/// Reports a microphone's input level (0..1) until disposed; Error is set when tracking failed.
/// </summary>
public interface IAudioLevelTracker : IDisposable
{
    string DeviceId { get; }

    Exception? Error { get; }

    event EventHandler<double>? LevelChanged;
}
