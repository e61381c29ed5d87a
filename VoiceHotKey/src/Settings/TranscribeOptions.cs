/*
 * Transcription settings default to a 400 duration threshold and no languages.
 */
namespace VoiceHotKey.Settings;

public class TranscribeOptions
{
    public int      DurationThreshold { get; set; } = 400;
    public string[] Languages         { get; set; } = Array.Empty<string>();
}
