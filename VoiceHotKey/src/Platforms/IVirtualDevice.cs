namespace VoiceHotKey.Platforms;

/// <summary>
/// A keyboard or mouse tracker; the stroke tells apart the presses of one session.
/// </summary>
internal interface IVirtualDevice
{
    Guid StrokeGuid { get; }
}
