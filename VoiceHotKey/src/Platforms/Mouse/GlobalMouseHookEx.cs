namespace VoiceHotKey.Platforms.Mouse;

/// <summary>
/// Maps hook button states to down and up checks.
/// </summary>
static class GlobalMouseHookEx
{
	public static bool IsUp(this MouseButtonStates buttonState)
	{
		return buttonState == MouseButtonStates.Up;
    }

	public static bool IsDown(this MouseButtonStates buttonState)
    {
	    return buttonState == MouseButtonStates.Down;
    }
}
