namespace VoiceHotKey.UI;

/// <summary>
/// What the status overlay shows.
/// </summary>
public enum Status
{
    Idle,
    Record,
    Transcribe,
    AI,
    Save
}
