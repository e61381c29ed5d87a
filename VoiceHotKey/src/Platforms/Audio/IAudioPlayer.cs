namespace VoiceHotKey.Platforms.Audio;

/// <summary>
/// Plays one file; PlaybackStopped may be raised off the UI thread.
/// </summary>
public interface IAudioPlayer : IDisposable
{
    event EventHandler? PlaybackStopped;

    void Play();
}
