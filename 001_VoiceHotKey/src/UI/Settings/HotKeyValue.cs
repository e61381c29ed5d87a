using System;
using System.Linq;
using Avalonia.Input;
using VoiceHotKey.Platforms.Mouse;

namespace VoiceHotKey.UI.Settings;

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
}
