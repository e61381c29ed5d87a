namespace VoiceHotKey.Platforms.Audio;

/// <summary>
/// A microphone.
/// </summary>
public interface IAudioDevice
{
    string Id { get; }

    string Name { get; }

    bool Offline { get; }
}
