/*
 * Tracks the keys and mouse buttons pressed during the current stroke and checks that set against
 * a hotkey record. Push records a down or up change and returns true only when the stored state
 * actually changes. MarkHandled and HasHandledDown keep a separate record of downs that have
 * already been acted on. A one-shot 2000 ms timer, restarted by each keyboard Push, raises
 * TimedOut with the handled keys and then with any keys still held. Released keys stay stored with
 * false until Reset, so Match sees every key pressed since the last Reset.
 */
using System.Collections.Concurrent;
using Avalonia.Input;
using NLog;
using VoiceHotKey.Platforms.Keyboard;
using VoiceHotKey.Platforms.Mouse;
using VoiceHotKey.Settings;

namespace VoiceHotKey.Platforms;

internal class InputStroke
{
  /// <summary>
  /// The timer is not stopped here, but if it fires after Reset, the empty handled map and zero
  /// count mean it raises nothing.
  /// </summary>
  public void Reset()
  {
    _keyToHandled.Clear();

    _keys.Clear();

    _mouseKeyToHandled.Clear();

    _mouseKeys.Clear();

    _countDown = 0;

    _lastTimestamp = 0;
  }

  #region Event

  public event EventHandler<Key[]>? TimedOut;

  #endregion

  #region Fields

  /// <summary>
  /// True means the button is currently down and false means it was released. The entry is kept
  /// after release so it still counts toward the stroke.
  /// </summary>
  private readonly Dictionary<MouseButtonKey, bool> _mouseKeys = [];
  private readonly Dictionary<MouseButtonKey, bool> _mouseKeyToHandled = [];
  private readonly ConcurrentDictionary<Key, bool> _keys = [];
  private readonly ConcurrentDictionary<Key, bool> _keyToHandled = [];

  private long _lastTimestamp;
  /// <summary>
  /// Counts the keys and buttons currently down on both devices: it rises on each down change and
  /// falls on each up change.
  /// </summary>
  private int _countDown;
  private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
  private readonly System.Timers.Timer _timeoutTimer;

  #endregion

  #region Methods

  public InputStroke()
  {
    // Fires once, 2000 ms after the last keyboard Push; only keyboard pushes restart it, so mouse
    // activity alone never raises TimedOut.
    _timeoutTimer = new System.Timers.Timer(2000);
    _timeoutTimer.Elapsed += TimeoutTimerOnElapsed;
    _timeoutTimer.AutoReset = false;
  }

  private void TimeoutTimerOnElapsed(object? sender, System.Timers.ElapsedEventArgs e)
  {
    // A single timeout can raise TimedOut twice: first with the handled keys, then with the held
    // keys.
    if (!_keyToHandled.IsEmpty)
    {
      var keys = _keyToHandled.Keys.ToArray();

      TimedOut?.Invoke(this, keys);
    }

    // The count includes mouse buttons, so a held mouse button alone passes this check but adds no
    // keys, and then no second event is raised.
    if (_countDown != 0)
    {
      List<Key>? heldKeys = null;
      // The keys are copied to an array first and read with TryGetValue because the timer runs
      // apart from the hook callbacks, which may change or clear _keys meanwhile.
      foreach(var key in _keys.Keys.ToArray())
      {
        if (_keys.TryGetValue(key, out var value))
        {
          if (value)
          {
            heldKeys ??= [];

            heldKeys.Add(key);
          }
        }
      }

      if (heldKeys != null)
      {
        TimedOut?.Invoke(this, heldKeys.ToArray());
      }
    }
  }

  public bool Push(MouseButtonKey key, MouseButtonStates state)
  {
    _lastTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();

    // If the first event seen for a button is an up, it is ignored: nothing is stored and the
    // method returns false.
    if (!_mouseKeys.TryGetValue(key, out var currentState))
    {
      // buttons down event always comes before up event
      if (GlobalMouseHookEx.IsDown(state)) // new key and buttons is down state
      {
        _mouseKeys[key] = true;

        _countDown++;

        return true;
      }

      return false;
    }

    // when we have a record in _mouseKeys
    if (GlobalMouseHookEx.IsDown(state))
    {
      if (currentState == false) // previously up
      {
        _mouseKeys[key] = true;

        _countDown++;

        return true;
      }
    }
    else if (GlobalMouseHookEx.IsUp(state))
    {
      if (currentState) // previously down
      {
        _mouseKeys[key] = false;

        _countDown--;

        return true;
      }
    }

    return false;
  }

  public void MarkHandled(MouseButtonKey key, MouseButtonStates state)
  {
    if (GlobalMouseHookEx.IsDown(state))
    {
      _mouseKeyToHandled[key] = true;
    }
    else if(GlobalMouseHookEx.IsUp(state))
    {
      _mouseKeyToHandled.Remove(key);
    }
  }

  public bool HasHandledDown(MouseButtonKey key)
  {
    return _mouseKeyToHandled.ContainsKey(key);
  }

  public bool HasHandledDown(Key key)
  {
    return _keyToHandled.ContainsKey(key);
  }

  public void MarkHandled(Key key, KeyStates keyState)
  {
    if (GlobalKeyboardHookEx.IsDown(keyState))
    {
      _keyToHandled[key] = true;
    }
    else if (GlobalKeyboardHookEx.IsUp(keyState))
    {
      _keyToHandled.Remove(key, out _);
    }
  }

  public bool Push(Key key, KeyStates keyState)
  {
    _lastTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();

    // Calling Stop and then Start restarts the full 2000 ms wait from this push.
    _timeoutTimer.Stop();
    _timeoutTimer.Start();

    if (!_keys.TryGetValue(key, out var currentState))
    {
      if (GlobalKeyboardHookEx.IsDown(keyState)) // new key and is down state
      {
        _keys[key] = true;

        _countDown++;

        return true;
      }

      return false;
    }

    // A repeated down for a key already held returns false and leaves _countDown unchanged.
    if (GlobalKeyboardHookEx.IsDown(keyState))
    {
      if (currentState == false) // previously up
      {
        _keys[key] = true;

        _countDown++;

        return true;
      }
    }
    else if (GlobalKeyboardHookEx.IsUp(keyState))
    {
      if (currentState) // previously down
      {
        _keys[key] = false;

        _countDown--;

        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Completed press
  /// </summary>
  public bool IsCompleted()
  {
    // For example, Ctrl down, A down, A up, Ctrl up brings the count back to 0, but a handled key
    // that has not yet been released keeps this false.
    return _countDown == 0 && _keyToHandled.Count == 0;
  }

  public bool IsEmpty()
  {
    return _keys.Count == 0 && _mouseKeys.Count==0;
  }

  public bool Match(HotKeyRecord hotKey)
  {
    if (IsEmpty())
    {
      return false;
    }

    if (hotKey.IsMouse())
    {
      if (AllowMouse())
      {
        if (hotKey.MouseButton.HasValue)
        {
          // Only the Extra button carries its extra index; every other button is looked up with 0.
          var extra = hotKey.MouseButton.Value == MouseButtons.Extra ? hotKey.MouseExtraButton : 0;

          return _mouseKeys.ContainsKey(new MouseButtonKey(hotKey.MouseButton.Value, extra));
        }
      }

      return false;
    }

    if (AllowKeyboard())
    {
      var matchedCount = 0;

      foreach (var key in hotKey.Keys)
      {
        matchedCount++;

        if (!_keys.ContainsKey(key))
        {
          return false;
        }
      }

      foreach (var key in hotKey.ModifierKeys)
      {
        matchedCount++;

        if (!_keys.ContainsKey(key))
        {
          return false;
        }
      }

      // A key listed in both Keys and ModifierKeys is counted twice. Because the counts must be
      // equal, extra keys make the match fail: hotkey Ctrl+A against a stroke of Ctrl, A, Shift
      // gives 2 against 3, so false.
      return matchedCount == _keys.Count;
    }

    return false;
  }

  public bool AllowMouse()
  {
    // Once a stroke starts on one device, the other device's hotkeys are refused unless both
    // already hold entries.
    return _mouseKeys.Count > 0 || IsEmpty();
  }

  public bool AllowKeyboard()
  {
    return _keys.Count > 0 || IsEmpty();
  }

  public override string ToString()
  {
    var keys = string.Join(", ", _keys.Select(x => $"{x.Key} - {x.Value}"));
    var mouse = string.Join(", ", _mouseKeys.Select(x => $"{x.Key} - {x.Value}"));

    // The two groups are joined with no separator between them.
    return keys + mouse;
  }

  #endregion
}
