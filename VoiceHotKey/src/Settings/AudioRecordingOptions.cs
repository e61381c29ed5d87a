namespace VoiceHotKey.Settings;

public class AudioRecordingOptions
{
    public string? SaveDirectory { get; set; }
    public string? DeviceId { get; set; }
    public string? DeviceName { get; set; }
    public string? SecondaryDeviceId { get; set; }
    public string? SecondaryDeviceName { get; set; }

    /// <summary>
    /// Milliseconds recorded after the hotkey is released.
    /// </summary>
    public int DelayBeforeStop { get; set; } = 300;

    /// <summary>
    /// Minutes a tapped recording may run; 0 or less for no limit.
    /// </summary>
    public int RecordingTimeout { get; set; } = 5;

    public float SilenceThreshold { get; set; } = 0.02f;

    /// <summary>
    /// Milliseconds of silence that split an AutoTranscribe recording.
    /// </summary>
    public int SilenceDurationThreshold { get; set; } = 1500;
}
