namespace VoiceHotKey.Platforms.Audio;

/// <summary>
/// Makes players for recorded files and recorders for a microphone.
/// </summary>
public interface IAudioFactory
{
    IAudioPlayer Player(string filePath);

    /// <summary>
    /// A recorder of the device (null or empty: the default microphone) into filePath; the file it
    /// writes is the one its AudioRecording names.
    /// </summary>
    IAudioRecorder Recorder(string? deviceId, string filePath);
}
