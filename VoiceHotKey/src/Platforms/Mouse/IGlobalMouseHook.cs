namespace VoiceHotKey.Platforms.Mouse;

/// <summary>
/// System-wide mouse hook. MousePressed is raised on the UI thread; setting Handled swallows the
/// button.
/// </summary>
public interface IGlobalMouseHook : IDisposable
{
    event EventHandler<GlobalMouseHookEventArgs>? MousePressed;

    event EventHandler<Exception>? HookFailed;

    void Hook();

    void UnHook();
}
