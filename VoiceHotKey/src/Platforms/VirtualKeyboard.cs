/*
 * Turns raw keyboard hook events into hot key events. Handle accepts only up or down events for
 * keys used by some configured hot key. It records each key's down and suppressed flags in
 * _keyToState and counts held keys in _countDown. Each new press must sit at position _countDown
 * of some hot key while that hot key's earlier positions are down. Hold hot keys raise
 * HotKeyReceived on the press; the others raise it on the first release, then HotKeyReleased, and
 * Released follows when the last key is up. A 4000 ms timer, restarted by each accepted down
 * event, clears the state and sends key-ups for swallowed keys the platform still reports as down.
 */
using System.Collections.Concurrent;
using Avalonia.Input;
using NLog;
using VoiceHotKey.Activation;
using VoiceHotKey.Platforms.Keyboard;
using VoiceHotKey.Settings;

namespace VoiceHotKey.Platforms;

/// <summary>
/// Keys pressed during one stroke, in order and without duplicates, tagged with a Guid made per
/// instance. Add builds a new array one longer and swaps it in, so a Keys collection read earlier
/// is left unchanged.
/// </summary>
class KeyboardStroke
{
	public Guid Guid { get; } = Guid.NewGuid();

	public IReadOnlyCollection<Key> Keys { get; private set; } = Array.Empty<Key>();

	public void Add(Key key)
    {
		var list = Keys;
		// A key already in the stroke is ignored, so a repeated key keeps its first position.
		if (list.Any(x => x == key))
        {
			return;
        }

		var array = new Key[list.Count + 1];
		var i = 0;
        foreach (var k in Keys)
        {
			array[i] = k;
			i++;
        }

		array[i] = key;
		Keys = array;
    }

    public override string ToString()
    {
        // Example: LeftAlt then A gives "LeftAlt,A" followed by a space and the Guid.
        return $"{string.Join(",", Keys)} {Guid}";
    }
}

class VirtualKeyboard : IVirtualDevice
{

	public VirtualKeyboard(
		IAppOptionsManager appOptionsManager,
		IPlatform platform)
	{
		_appOptionsManager = appOptionsManager;
		_platform = platform;
		// If no accepted key-down event restarts it within 4000 ms, TimerOnElapsed clears the held
		// state.
		_timer = new(4000);
		_timer.Elapsed += TimerOnElapsed;
	}

	private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

	private readonly System.Timers.Timer _timer;

	private readonly IAppOptionsManager _appOptionsManager;

	private ActivationOptions _options => _appOptionsManager.Activation;

	/// <summary>
	/// Entries are created on a key's first tracked press and are never removed; later presses and
	/// releases only flip their flags.
	/// </summary>
	private readonly ConcurrentDictionary<Key, VirtualKeyState> _keyToState = new();

	private readonly IPlatform _platform;
    /// <summary>
    /// Number of tracked keys held in this stroke. It is also the position in a hot key that the
    /// next press must match, and zero means the next press starts a new stroke.
    /// </summary>
    private int _countDown;

	/// <summary>
	/// Number of Hold hot keys raised on press in the current stroke; while it is nonzero, a stray
	/// key raises Aborted.
	/// </summary>
	private int _hotKeySent;


	/// <summary>
	/// Keys that are marked down but not suppressed (Shift and Ctrl) keep their down flag.
	/// Suppressed keys are cleared, and if the platform still reports one as down, a key-up is sent
	/// with ActivationMonitor.IgnoreKeyboard set around the call.
	/// </summary>
	private void TimerOnElapsed(object? sender, System.Timers.ElapsedEventArgs e)
	{
        lock (_timer)
        {
			_timer.Stop();
        }

		foreach (var key in _keyToState.Keys)
        {
			if (_keyToState.TryGetValue(key, out var state) && state.IsDown && state.IsHandled)
            {
				state.IsHandled = false;
				state.SetDown(false);
				if (_platform.IsKeyDown(key))
                {
					ActivationMonitor.IgnoreKeyboard = true;
					_platform.SendKeyUp(key);
					ActivationMonitor.IgnoreKeyboard = false;
				}
            }
        }

		// The counters are reset only after the loop, and Released then fires with the timer's
		// ElapsedEventArgs as its data.
		Interlocked.Exchange(ref _countDown, 0);
		Interlocked.Exchange(ref _hotKeySent, 0);
		Released?.Invoke(this, e);
    }

	public KeyboardStroke Stroke { get; private set;  } = new KeyboardStroke();

	public event EventHandler Aborted;

	/// <summary>
	/// Load runs on every access, so one Handle call may read the options several times.
	/// </summary>
	private HotKeysOptions _hotKeyOptions => _appOptionsManager.HotKeys.Load();

	/// <summary>
	/// Set at the first release of a stroke, or by a stray key; after that no hot key is matched on
	/// release until a new stroke begins.
	/// </summary>
	private bool _isHotKeyReleased;

    /// <summary>
    /// Returns the same args; Handled is set to true when the event should be swallowed.
    /// </summary>
    public GlobalKeyboardHookEventArgs Handle(GlobalKeyboardHookEventArgs args)
	{
		if (!IsValidEvent(args))
		{
			return args;
		}

		if (!CanBeHotKey(args))
        {
			// A key that is in no hot key, arriving during a stroke, stops release-time matching,
			// and it aborts the stroke if a Hold hot key was already raised.
			if (_countDown > 0)
            {
				_isHotKeyReleased = true;
				if (_hotKeySent > 0)
                {
					Aborted?.Invoke(this, EventArgs.Empty);
                }
            }
			
			return args;
        }

		if (GlobalKeyboardHookEx.IsUp(args.KeyState))
		{
			if (_keyToState.TryGetValue(args.Key, out var state) && state.IsDown)
			{
				HotKeyRecord? hotKey = null;
				
				// Only the first key-up of a stroke tries to match, while every key is still
				// flagged down. Example: for Alt+A, releasing A matches, and the later Alt release
				// matches nothing.
				if (!_isHotKeyReleased)
				{
					_isHotKeyReleased = true;
					// ok to do now that when alt key is up
					hotKey = MatchHotKeyOrDefault();
				}

				state.SetDown(false);

				// A release is swallowed only if its press was, so a press that reached other
				// programs also delivers its release.
				if (state.IsHandled)
				{
					state.IsHandled = false;
					args.Handled = true;
				}


				// The less-than-one test and the reset to 0 keep the counter from staying
				// negative.
				Interlocked.Decrement(ref _countDown);
				if (_countDown < 1)
				{
					Interlocked.Exchange(ref _hotKeySent, 0);
					Interlocked.Exchange(ref  _countDown, 0);

					lock (_timer)
                    {
						_timer.Stop();
                    }

					// A non-Hold hot key raises HotKeyReceived here on release and then
					// HotKeyReleased; a Hold hot key already raised HotKeyReceived on its press.
					if (hotKey is not null)
                    {
	                    if (hotKey.HoldOption != "Hold")
	                    {
							HotKeyReceived?.Invoke(this, hotKey);
	                    }
						HotKeyReleased?.Invoke(this, hotKey);
                    }


					Released?.Invoke(this, EventArgs.Empty);
				}
				else
				{
					// Other keys are still held, so the hot key events fire now but Released waits
					// for the last key-up.
					if (hotKey is not null)
					{
						if (hotKey.HoldOption != "Hold")
						{
							HotKeyReceived?.Invoke(this, hotKey);
						}
						HotKeyReleased?.Invoke(this, hotKey);
					}
				}
			}
			else
			{
				// A release for a key that is not tracked as down ends matching for this stroke.
				_isHotKeyReleased = true;
            }


			return args;
		}



		// Runs only for down events, because IsValidEvent admits only up and down states and up
		// events returned above.
		lock (_timer)
        {
			_timer.Stop();
			_timer.Start();
        }

		if (!GlobalKeyboardHookEx.IsDown(args.KeyState))
		{
			return args;
		}


		// A repeated down for a key already held is swallowed (except Shift and Ctrl) and is not
		// counted again.
		if (_keyToState.TryGetValue(args.Key, out var heldState) && heldState.IsDown)
		{
			if (!CanSkipHandle(args.Key))
			{
				args.Handled = true;
				heldState.IsHandled = true;
			}

			return args;
		}


		// Added before the order check, so a rejected key still appears in the current Stroke.
		Stroke.Add(args.Key);



		// Example: with hot key Ctrl+Alt+A and nothing held, pressing A fails because position 0
		// expects Ctrl; the key is neither tracked nor swallowed.
		if (!IsValidKeyOrder(args))
		{
			if (_countDown > 0 && _hotKeySent > 0)
			{
				Aborted?.Invoke(this, EventArgs.Empty);
			}
			return args;
		}


		var keyState = _keyToState.AddOrUpdate(args.Key, _ => new VirtualKeyState(), (_, state) => state);

		var stateChanged = keyState.SetDown(true);

		if (!CanSkipHandle(args.Key))
		{
			args.Handled = true;
			keyState.IsHandled = true;
		}

		if (!stateChanged)
		{
			// none state changed observer raised
			return args;
		}


		// First press of a new stroke: a new Stroke with a fresh Guid is started and release-time
		// matching is reopened.
		if (_countDown == 0)
		{
			Stroke = new ();
			Stroke.Add(args.Key);
			_isHotKeyReleased = false;
		}
		Interlocked.Increment(ref _countDown);

		// The count already includes this press, so only a hot key whose length equals the number
		// of held keys can match.
		var matchedHotKey = MatchHotKeyOrDefault();

		if (matchedHotKey is null)
		{
			return args;
		}

		// we can raise it immediately and not wait for key up
		// because hot key match event can immediately affect state of the app and system
		// for example alt+tab can change active window
		if (matchedHotKey.HoldOption == "Hold")
		{
			Interlocked.Increment(ref _hotKeySent);
			HotKeyReceived?.Invoke(this, matchedHotKey);
        }

		return args;
	}

	/// <summary>
	/// Shift and Ctrl presses are never swallowed; every other hot key key is.
	/// </summary>
	private bool CanSkipHandle(Key key)
	{
		return key is Key.LeftShift or Key.RightShift or Key.LeftCtrl or Key.RightCtrl;
	}


	/// <summary>
	/// Accepts the press when some non-empty hot key has this key at position _countDown and all of
	/// its earlier positions are down. Example: with Ctrl held (count 1), Shift passes for
	/// Ctrl+Shift+A.
	/// </summary>
	private bool IsValidKeyOrder(GlobalKeyboardHookEventArgs args)
	{
		foreach (var hotKey in _hotKeyOptions
                .Items
                .Where(x => x.Length > 0))
        {
			// we need a key at exact stroke offset
			// 0 index item match first pressed key and so on
			if (
                TryGetKey(hotKey, _countDown, out var key) && key == args.Key &&
				ArePreviousKeysDown(hotKey, _countDown))
            {
				return true;
            }
        }

		return false;
	}

    /// <summary>
    /// Positions below ModifierKeys.Length pick a modifier and the rest index into Keys; with two
    /// modifiers, position 2 is Keys[0]. Returns false at or past Length, or past the end of Keys.
    /// </summary>
    private bool TryGetKey(HotKeyRecord gesture, int index, out Key key)
    {
	    if (gesture.Length <= index)
	    {
		    key = default;
		    return false;
	    }

	    if (index < gesture.ModifierKeys.Length)
	    {
		    key = gesture.ModifierKeys[index];
		    return true;
	    }

	    var keyIndex = index - gesture.ModifierKeys.Length;
	    if (keyIndex < 0 || gesture.Keys.Length <= keyIndex)
	    {
		    key = default;
		    return false;
	    }

	    key = gesture.Keys[keyIndex];
	    return true;
    }

    /// <summary>
    /// True only if every position below toExclusiveIndex resolves to a key that is tracked as
    /// down; with 0 it is true.
    /// </summary>
    private bool ArePreviousKeysDown(HotKeyRecord gesture, int toExclusiveIndex)
    {
	    for (var i = 0; i < toExclusiveIndex; i++)
	    {
		    if (!TryGetKey(gesture, i, out var key))
		    {
			    return false;
		    }

		    if (!_keyToState.TryGetValue(key, out var state))
			{
				return false;
            }

			if (!state.IsDown)
            {
				return false;
            }
	    }

	    return true;
    }

    public event EventHandler<HotKeyRecord>? HotKeyReceived;

    public event EventHandler<HotKeyRecord>? HotKeyReleased;

		public event EventHandler? Released;

		public Guid StrokeGuid => Stroke.Guid;

	/// <summary>
	/// Returns the first hot key in Items whose length equals the held count and whose keys and
	/// modifiers are all down, or null if none matches.
	/// </summary>
	private HotKeyRecord? MatchHotKeyOrDefault()
	{
		foreach (var hotKey in _hotKeyOptions.Items.Where(x => x.Length > 0 && x.Length == _countDown))
		{
			if (hotKey.Keys.All(x => _keyToState.TryGetValue(x, out var state) && state.IsDown) &&
			    hotKey.ModifierKeys.All(x => _keyToState.TryGetValue(x, out var state) && state.IsDown))
            {
				return hotKey;
            }
		}

		return null;
	}

    private bool CanBeHotKey(GlobalKeyboardHookEventArgs args)
    {
	    // Keys that are not in AllKeys are passed on untouched and are never tracked.
	    return _hotKeyOptions.AllKeys.Contains(args.Key);
    }


    /// <summary>
    /// Accepts plain and system key up and down events; any other state is ignored, and it is
    /// logged when LogKeys is on.
    /// </summary>
    private bool IsValidEvent(GlobalKeyboardHookEventArgs args)
	{
		if (args.KeyState is KeyStates.KeyDown or
		    KeyStates.KeyUp)
		{
			return true;
		}

		if (args.KeyState is KeyStates.SysKeyDown or
		    KeyStates.SysKeyUp)
		{
			return true;
		}

		if (_options.LogKeys)
        {
			Logger.Trace("Not supported GlobalKeyboardHook.KeyboardState {key} {state}", args.Key, args.KeyState);
        }

		return false;
    }
}

/// <summary>
/// Shared by reference through the dictionaries. SetDown returns false when the flag already has
/// that value, for example on a second down.
/// </summary>
class VirtualKeyState
{
	public bool IsDown { get; private set; }

	public bool IsHandled { get; set; }

    public bool SetDown(bool value)
    {
        if (IsDown == value)
        {
	        return false;
        }

        IsDown = value;

        return true;
    }
}
