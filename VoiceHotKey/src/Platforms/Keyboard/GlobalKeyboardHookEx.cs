/*
 * Extension helpers that treat KeyUp and SysKeyUp as a release and KeyDown and SysKeyDown as a
 * press; any other state is neither.
 */
namespace VoiceHotKey.Platforms.Keyboard;

static class GlobalKeyboardHookEx
{
	public static bool IsUp(this KeyStates keyboardState)
	{
		return keyboardState == KeyStates.KeyUp || keyboardState == KeyStates.SysKeyUp;
    }

	public static bool IsDown(this KeyStates keyboardState)
    {
	    return keyboardState is KeyStates.KeyDown or KeyStates.SysKeyDown;
    }
}
