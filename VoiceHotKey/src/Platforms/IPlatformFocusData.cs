namespace VoiceHotKey.Common.Platforms.Interfaces;

/// <summary>
/// Opaque focus handle of the platform, kept with a caret position.
/// </summary>
public interface IPlatformFocusData
{
}
