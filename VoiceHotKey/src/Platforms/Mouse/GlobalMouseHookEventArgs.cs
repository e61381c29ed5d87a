/*
 * Hook event data that can be marked handled. It combines the button and the extra-button index
 * into one MouseButtonKey, and Format returns that key's text.
 */
using System.ComponentModel;

namespace VoiceHotKey.Platforms.Mouse;

public class GlobalMouseHookEventArgs : HandledEventArgs
{
	public MouseButtonKey Key { get; }

	public MouseButtonStates State { get; }

	public GlobalMouseHookEventArgs(MouseButtons button, int extraButton, MouseButtonStates state)
	{
		Key = new MouseButtonKey(button, extraButton);
		State = state;
    }

	public string? Format()
    {
	    return Key.ToString();
    }
}
