namespace VoiceHotKey.Settings;

/// <summary>
/// The user settings synchronised with the backend.
/// </summary>
public enum UserConfigType
{
    AIPrompts,
    Substitutions,
    HotKeys
}
