/*
 * Treats left and right Shift, Windows, Alt and Ctrl as modifier keys.
 */
using Avalonia.Input;

namespace VoiceHotKey.Extensions;

public static class KeyEx
{
    public static bool IsModifier(this Key key)
    {
        return key is Key.LeftShift or Key.RightShift or
            Key.LWin or Key.RWin or
            Key.LeftAlt or Key.RightAlt or
            Key.LeftCtrl or Key.RightCtrl;
    }
}
