using System.ComponentModel;
using Avalonia.Input;

namespace VoiceHotKey.Platforms.Keyboard
{
	/// <summary>
	/// Event args for the event that is fired when a key is pressed or released.
	/// </summary>
	public class GlobalKeyboardHookEventArgs : HandledEventArgs
	{
		public Key Key { get; }

		public KeyStates KeyState { get; }

		public GlobalKeyboardHookEventArgs(Key key, KeyStates keyState)
		{
			Key = key;
			KeyState = keyState;
		}
	}
}
