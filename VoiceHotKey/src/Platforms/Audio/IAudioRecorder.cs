namespace VoiceHotKey.Platforms.Audio;

/// <summary>
/// One recording: Start, then StopAsync once. LevelChanged reports the input level (0..1) while
/// recording.
/// </summary>
public interface IAudioRecorder : IDisposable
{
    event EventHandler<double>? LevelChanged;

    void Start();

    Task<AudioRecording> StopAsync();
}
