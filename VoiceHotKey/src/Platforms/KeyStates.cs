namespace VoiceHotKey.Platforms;

/// <summary>
/// Key event kinds of the keyboard hook, valued as the Windows messages WM_KEYDOWN, WM_KEYUP,
/// WM_SYSKEYDOWN and WM_SYSKEYUP. Declared here, not in .Keyboard, so it wins over
/// Avalonia.Input.KeyStates.
/// </summary>
public enum KeyStates
{
    KeyDown = 0x0100,
    KeyUp = 0x0101,
    SysKeyDown = 0x0104,
    SysKeyUp = 0x0105
}
