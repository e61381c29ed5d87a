namespace VoiceHotKey.Platforms.Keyboard;

/// <summary>
/// System-wide keyboard hook. KeyboardPressed is raised on the UI thread; setting Handled swallows
/// the key.
/// </summary>
public interface IGlobalKeyboardHook : IDisposable
{
    event EventHandler<GlobalKeyboardHookEventArgs>? KeyboardPressed;

    event EventHandler<Exception>? HookFailed;

    void Hook();

    void UnHook();
}
