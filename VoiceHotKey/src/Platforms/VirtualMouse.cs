/*
 * Tracks the left, right and middle buttons that configured hot keys use, and raises hot key
 * events for them. Each accepted press is marked down and swallowed, and a press made while no
 * button is held starts a new StrokeGuid. A hot key with no keyboard keys matches while its button
 * is down, and HotKeyReceived fires on that press. The first release of a stroke raises
 * HotKeyReleased for a hot key that still matches, and Released follows once no tracked button is
 * held. Unlike VirtualKeyboard, it has no timeout and its counter is not interlocked.
 */
using System.Collections.Concurrent;
using NLog;
using VoiceHotKey.Platforms.Mouse;
using VoiceHotKey.Settings;

namespace VoiceHotKey.Platforms;

class VirtualMouse : IVirtualDevice
{
	private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

	/// <summary>
	/// Number of tracked buttons currently held; IsEmpty reports whether it is zero.
	/// </summary>
	private int _countDown;

	private readonly IAppOptionsManager _appOptionsManager;

	private ActivationOptions _options => _appOptionsManager.Activation;

	private readonly ConcurrentDictionary<MouseButtonKey, VirtualKeyState> _keyToState = new();

	private bool _isHotKeyReleased;

	private HotKeysOptions _hotKeyOptions => _appOptionsManager.HotKeys.Load();

	public Guid StrokeGuid { get; private set; } = Guid.NewGuid();

	public bool IsEmpty()
	{
		return _countDown == 0;
    }

	public VirtualMouse(IAppOptionsManager appOptionsManager)
	{
		_appOptionsManager = appOptionsManager;
	}


	public void Handle(GlobalMouseHookEventArgs args)
	{
		if (!IsValidEvent(args))
		{
			return;
		}


		if (!CanBeHotKey(args))
        {
			return;
        }

		if (GlobalMouseHookEx.IsUp(args.State))
		{
			// A release of a button that is not tracked as down is ignored and not swallowed.
			if (_keyToState.TryGetValue(args.Key, out var state) && state.IsDown)
			{
				HotKeyRecord? hotKey = null;

				// Matching runs before this button is marked up, and only on the stroke's first
				// release.
				if (!_isHotKeyReleased)
				{
					_isHotKeyReleased = true;
					// ok to do now that the button is up
					hotKey = MatchHotKeyOrDefault();
				}

				state.SetDown(false);

				args.Handled = true;

				_countDown--;
				// Clamped so that a stray decrement cannot leave the count negative.
				if (_countDown < 1)
				{
					_countDown = 0;

					if (hotKey is not null)
                    {
						HotKeyReleased?.Invoke(this, hotKey);
                    }

					Released?.Invoke(this, EventArgs.Empty);
				}
				else
				{
					if (hotKey is not null)
					{
						HotKeyReleased?.Invoke(this, hotKey);
                    }
				}
			}

			return;
		}


		if (!GlobalMouseHookEx.IsDown(args.State))
		{
			return;
		}

		var buttonState = _keyToState.AddOrUpdate(args.Key, _ => new VirtualKeyState(), (_, state) => state);

		var stateChanged = buttonState.SetDown(true);

		// Every tracked press is swallowed, including a repeat of a button already held.
		args.Handled = true;

		if (!stateChanged)
		{
			// none state changed observer raised
			return;
		}


		if (_countDown == 0)
        {
			StrokeGuid = Guid.NewGuid();
			_isHotKeyReleased = false;
        }

		_countDown++;

		var matchedHotKey = MatchHotKeyOrDefault();

		if (matchedHotKey is null)
		{
			return;
		}

        HotKeyReceived?.Invoke(this, matchedHotKey);
	}

	public event EventHandler<HotKeyRecord>? HotKeyReceived;

	public event EventHandler<HotKeyRecord>? HotKeyReleased;

	public event EventHandler? Released;
    private bool CanBeHotKey(GlobalMouseHookEventArgs args)
    {
	    return _hotKeyOptions.AllMouseButtons.Contains(args.Key);
    }

	private HotKeyRecord? MatchHotKeyOrDefault()
    {
	    // Considers only mouse-only hot keys; the first whose button and extra-button pair is down
	    // wins, whatever the held count.
	    foreach (var hotKey in _hotKeyOptions.Items.Where(x => x.Keys.Length == 0 && x.MouseButton.HasValue))
        {
			if (_keyToState.TryGetValue(new MouseButtonKey(hotKey.MouseButton.Value, hotKey.MouseExtraButton),
					out var state) &&
				state.IsDown)
            {
				return hotKey;
            }
        }

	    return null;
    }

    private bool IsValidEvent(GlobalMouseHookEventArgs args)
	{
		// Only Button is checked, so an event passes with any extra-button value when its button
		// is Left, Right or Middle.
		if (args.Key.Button is MouseButtons.Left or
		    MouseButtons.Right or
		    MouseButtons.Middle)
		{
			return true;
		}

		return false;
    }
}
