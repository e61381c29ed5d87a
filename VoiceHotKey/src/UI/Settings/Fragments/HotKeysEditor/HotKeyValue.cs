using System;
using System.Linq;
using Avalonia.Input;
using VoiceHotKey.Platforms.Mouse;

namespace VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;

/// <summary>
/// Immutable pair of keys and optional mouse button; a mouse button, when present, is what gets
/// displayed.
/// </summary>
internal sealed class HotKeyValue
{
    public static readonly HotKeyValue Empty = new HotKeyValue(Array.Empty<Key>(), null);
    
    public Key[] Keys { get; }
    
    public MouseButtonKey? MouseKey { get; }
    
    public HotKeyValue(Key[] keys, MouseButtonKey? mouseKey)
    {
        Keys = keys;
        MouseKey = mouseKey;
    }
    
    public override string ToString()
    {
        if (MouseKey != null)
        {
            return $"{MouseKey}";
        }
        return string.Join("+", Keys);
    }

    /// <summary>
    /// Modifiers sort first (Ctrl, Shift, Alt, Win), then the other keys by their value, so one
    /// combination always reads the same way.
    /// </summary>
    public static int KeyOrder(Key key)
    {
        return key switch
        {
            Key.LeftCtrl or Key.RightCtrl => 0,
            Key.LeftShift or Key.RightShift => 1,
            Key.LeftAlt or Key.RightAlt => 2,
            Key.LWin or Key.RWin => 3,
            _ => 4 + (int)key
        };
    }

    /// <summary>
    /// Reads one key name as ToString writes it; an unknown name gives Key.None.
    /// </summary>
    public static Key ParseKeyOrDefault(string value)
    {
        return Enum.TryParse(value.Trim(), true, out Key key) && !int.TryParse(value, out _) ? key : Key.None;
    }
}
