/*
 * Holds a recording's file path and its duration in milliseconds. The level statistics stay -1
 * unless they are set when the object is created.
 */
namespace VoiceHotKey.Platforms.Audio;

public class AudioRecording
{
    public string FilePath { get; }

    /// <summary>
    /// Duration in milliseconds
    /// </summary>
    public int Duration { get; }

    public float MaxLevel { get; init; } = -1;

    public float MinLevel { get; init; } = -1;

    public float AverageLevel { get; init; } = -1;

    public AudioRecording(string filePath, int duration)
    {
	    FilePath = filePath;
        Duration = duration;
    }
}
