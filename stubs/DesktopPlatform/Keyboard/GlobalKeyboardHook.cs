// Stand-in for the Windows low-level keyboard hook (WH_KEYBOARD_LL): the keys come as lines
// "key down <Key>" / "key up <Key>" (Avalonia Key names) on standard input or through Input.
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Input;
using Avalonia.Threading;
using NLog;
using VoiceHotKey.Platforms.Keyboard;
using KeyStates = VoiceHotKey.Platforms.KeyStates;

namespace VoiceHotKey.Desktop.Platforms.Keyboard;

/// <summary>
/// Raises KeyboardPressed on the UI thread while hooked, and repeats KeyDown for the last key held,
/// as the system's auto-repeat does. It also is the keyboard's state: the keys held now.
/// </summary>
public class GlobalKeyboardHook : IGlobalKeyboardHook
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private static readonly TimeSpan RepeatInterval = TimeSpan.FromMilliseconds(500);

    private readonly List<Key> _downKeys = new();
    private DispatcherTimer? _repeatTimer;
    private bool _hooked;

    public GlobalKeyboardHook()
    {
        StandardInput.LineRead += OnLineRead;
        StandardInput.ReadFailed += OnReadFailed;
    }

    public event EventHandler<GlobalKeyboardHookEventArgs>? KeyboardPressed;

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

    public IReadOnlyCollection<Key> GetDownKeys()
    {
        lock (_downKeys)
        {
            return _downKeys.ToArray();
        }
    }

    public bool IsKeyDown(Key key)
    {
        lock (_downKeys)
        {
            return _downKeys.Contains(key);
        }
    }

    /// <summary>
    /// Takes one line; false when it is no key line. Runs on the UI thread (posted there from any
    /// other).
    /// </summary>
    public bool Input(string line)
    {
        if (!StandardInput.TryParse(line, "key", out var down, out var name))
        {
            return false;
        }

        if (!Enum.TryParse<Key>(name, true, out var key))
        {
            Logger.Warn("Unknown key {name}", name);
            return false;
        }

        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => Press(key, down));
        }
        else
        {
            Press(key, down);
        }

        return true;
    }

    /// <summary>
    /// A synthetic key-up, raised at once on the calling thread, as SendInput's is seen by the hook.
    /// </summary>
    public void SendKeyUp(Key key)
    {
        lock (_downKeys)
        {
            _downKeys.Remove(key);
        }

        Raise(key, KeyStates.KeyUp);
    }

    private void Press(Key key, bool down)
    {
        lock (_downKeys)
        {
            _downKeys.Remove(key);
            if (down)
            {
                _downKeys.Add(key);
            }
        }

        Raise(key, down ? KeyStates.KeyDown : KeyStates.KeyUp);

        _repeatTimer ??= CreateRepeatTimer();
        _repeatTimer.Stop();
        if (GetDownKeys().Count > 0)
        {
            _repeatTimer.Start();
        }
    }

    private DispatcherTimer CreateRepeatTimer()
    {
        var timer = new DispatcherTimer { Interval = RepeatInterval };
        timer.Tick += (_, _) =>
        {
            var last = GetDownKeys().LastOrDefault();
            if (last == Key.None)
            {
                timer.Stop();
                return;
            }

            Raise(last, KeyStates.KeyDown);
        };
        return timer;
    }

    private void Raise(Key key, KeyStates state)
    {
        if (!_hooked)
        {
            return;
        }

        var args = new GlobalKeyboardHookEventArgs(key, state);
        KeyboardPressed?.Invoke(this, args);
    }

    private void OnLineRead(string line) => Input(line);

    private void OnReadFailed(Exception e) => HookFailed?.Invoke(this, e);

    public void Dispose()
    {
        _hooked = false;
        StandardInput.LineRead -= OnLineRead;
        StandardInput.ReadFailed -= OnReadFailed;
        Dispatcher.UIThread.Post(() => _repeatTimer?.Stop());
    }
}
