using System.Text.Json.Serialization;
using Avalonia.Input;
using VoiceHotKey.Platforms.Mouse;

namespace VoiceHotKey.Settings;

public class HotKeysOptions
{
    public List<HotKeyRecord> Items { get; set; } = [];

    /// <summary>
    /// Every key any hotkey uses.
    /// </summary>
    [JsonIgnore]
    public HashSet<Key> AllKeys => Items.SelectMany(x => x.ModifierKeys.Concat(x.Keys)).ToHashSet();

    /// <summary>
    /// Every mouse button any hotkey uses.
    /// </summary>
    [JsonIgnore]
    public HashSet<MouseButtonKey> AllMouseButtons => Items
        .Where(x => x.MouseButton.HasValue)
        .Select(x => new MouseButtonKey(x.MouseButton!.Value, x.MouseButton == MouseButtons.Extra ? x.MouseExtraButton : 0))
        .ToHashSet();

    /// <summary>
    /// Right Control held to talk, as the reminder window shows.
    /// </summary>
    public static HotKeysOptions CreateDefault() => new()
    {
        Items =
        [
            new HotKeyRecord([], [Key.RightCtrl])
            {
                Action = HotKeyRecord.Actions.Transcribe,
                HoldOption = HotKeyRecord.HoldOptions.Hold
            }
        ]
    };
}
