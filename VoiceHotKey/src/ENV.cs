namespace VoiceHotKey;

/// <summary>
/// How this build is distributed.
/// </summary>
public static class ENV
{
    /// <summary>
    /// Installed from the Microsoft Store; this build is installed by Velopack.
    /// </summary>
    public static bool Windows_Store { get; } = false;
}
