namespace VoiceHotKey.Platforms.Mouse;

/// <summary>
/// Extra is any further button, told apart by its number (MouseButtonKey.ExtraButton).
/// </summary>
public enum MouseButtons
{
    Left,
    Right,
    Middle,
    Extra
}
