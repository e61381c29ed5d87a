namespace VoiceHotKey.Platforms.Mouse;

/// <summary>
/// Maps hook button states to down and up checks.
/// </summary>
static class GlobalKMouseHookEx
{
	public static bool IsUp(this MouseButtonStates keyboardState)
	{
		return keyboardState == MouseButtonStates.Up;
    }

	public static bool IsDown(this MouseButtonStates keyboardState)
    {
	    return keyboardState == MouseButtonStates.Down;
    }
}
