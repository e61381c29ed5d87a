// Stand-in for the Windows low-level mouse hook (WH_MOUSE_LL): the buttons come as lines
// "mouse down <Button>" / "mouse up <Button>" (Left, Right, Middle, Extra<N>) on standard input or
// through Input.
using System;
using Avalonia.Threading;
using NLog;
using VoiceHotKey.Platforms.Mouse;

namespace VoiceHotKey.Desktop.Platforms.Mouse;

/// <summary>
/// Raises MousePressed on the UI thread while hooked.
/// </summary>
public class GlobalMouseHook : IGlobalMouseHook
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private bool _hooked;

    public GlobalMouseHook()
    {
        StandardInput.LineRead += OnLineRead;
        StandardInput.ReadFailed += OnReadFailed;
    }

    public event EventHandler<GlobalMouseHookEventArgs>? MousePressed;

    public event EventHandler<Exception>? HookFailed;

    public void Hook()
    {
        _hooked = true;
        StandardInput.Start();
    }

    public void UnHook()
    {
        _hooked = false;
    }

    /// <summary>
    /// Takes one line; false when it is no mouse line. Runs on the UI thread (posted there from any
    /// other).
    /// </summary>
    public bool Input(string line)
    {
        if (!StandardInput.TryParse(line, "mouse", out var down, out var name))
        {
            return false;
        }

        if (!MouseButtonKey.TryParse("Mouse" + name, out var button))
        {
            Logger.Warn("Unknown mouse button {name}", name);
            return false;
        }

        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => Raise(button, down));
        }
        else
        {
            Raise(button, down);
        }

        return true;
    }

    private void Raise(MouseButtonKey button, bool down)
    {
        if (!_hooked)
        {
            return;
        }

        var args = new GlobalMouseHookEventArgs(button.Button, button.ExtraButton,
            down ? MouseButtonStates.Down : MouseButtonStates.Up);
        MousePressed?.Invoke(this, args);
    }

    private void OnLineRead(string line) => Input(line);

    private void OnReadFailed(Exception e) => HookFailed?.Invoke(this, e);

    public void Dispose()
    {
        _hooked = false;
        StandardInput.LineRead -= OnLineRead;
        StandardInput.ReadFailed -= OnReadFailed;
    }
}
