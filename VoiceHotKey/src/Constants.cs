namespace VoiceHotKey;

public static class Constants
{
    /// <summary>
    /// The shortest time given to transcribe a recording.
    /// </summary>
    public static readonly TimeSpan TranscribeTimeout = TimeSpan.FromSeconds(60);

    /// <summary>
    /// The time given to transcribe a file whose length is unknown.
    /// </summary>
    public static readonly TimeSpan TranscribeFileTimeout = TimeSpan.FromMinutes(30);

    public static readonly TimeSpan CompletionTimeout = TimeSpan.FromSeconds(60);

    /// <summary>
    /// The extensions (with the dot) the Files tab accepts.
    /// </summary>
    public static readonly string[] AudioFileExtensions =
        [".wav", ".mp3", ".ogg", ".oga", ".opus", ".flac", ".m4a", ".aac", ".wma", ".webm"];
}
