using System.Text.Json.Serialization;
using Avalonia.Input;
using VoiceHotKey.Platforms.Mouse;

namespace VoiceHotKey.Settings;

/// <summary>
/// One hotkey: keys (modifiers apart) or a mouse button, the action it starts and how it is held.
/// </summary>
public record HotKeyRecord
{
    public static readonly HotKeyRecord Empty = new();

    public HotKeyRecord()
    {
    }

    public HotKeyRecord(MouseButtons mouseButton, int mouseExtraButton)
    {
        MouseButton = mouseButton;
        MouseExtraButton = mouseExtraButton;
    }

    public HotKeyRecord(Key[] keys, Key[] modifierKeys)
    {
        Keys = keys;
        ModifierKeys = modifierKeys;
    }

    public MouseButtons? MouseButton { get; init; }
    public int MouseExtraButton { get; init; }
    public string? OptionId { get; init; }
    public string? ContextOptionId { get; init; }
    public string? ContextOptionParam { get; init; }
    /// <summary>
    /// Older files held one key here; it is read into Keys and never written.
    /// </summary>
    public Key? Key
    {
        init
        {
            if (value is { } key)
            {
                Keys = [key];
            }
        }
    }

    public Key[] Keys { get; init; } = [];
    public Key[] ModifierKeys { get; init; } = [];
    public string? Action { get; init; } = Actions.Transcribe;
    public string? HoldOption { get; init; } = HoldOptions.Hold;

    [JsonIgnore]
    public int Length => ModifierKeys.Length + Keys.Length;

    public bool IsMouse() => MouseButton.HasValue;

    public bool IsEmpty() => Length == 0 && !IsMouse();

    public bool IsRecordingRequired() => Actions.IsRecordingRequired(Action);

    public override string ToString()
    {
        if (IsMouse())
        {
            return new MouseButtonKey(MouseButton!.Value, MouseExtraButton).ToString();
        }

        return string.Join(" + ", ModifierKeys.Concat(Keys).Select(KeyName));
    }

    private static string KeyName(Key key) => key switch
    {
        Avalonia.Input.Key.LeftCtrl => "Left Control",
        Avalonia.Input.Key.RightCtrl => "Right Control",
        Avalonia.Input.Key.LeftShift => "Left Shift",
        Avalonia.Input.Key.RightShift => "Right Shift",
        Avalonia.Input.Key.LeftAlt => "Left Alt",
        Avalonia.Input.Key.RightAlt => "Right Alt",
        Avalonia.Input.Key.LWin => "Left Win",
        Avalonia.Input.Key.RWin => "Right Win",
        _ => key.ToString()
    };

    /// <summary>
    /// The action ids of the hotkeys editor.
    /// </summary>
    public static class Actions
    {
        public const string Transcribe = nameof(Transcribe);
        public const string AI = nameof(AI);
        public const string CopyAI = nameof(CopyAI);
        public const string TranscribeLowerCase = nameof(TranscribeLowerCase);
        public const string Caps = nameof(Caps);
        public const string TranscribeLast = nameof(TranscribeLast);
        public const string ShowHistory = nameof(ShowHistory);
        public const string AutoTranscribe = nameof(AutoTranscribe);

        /// <summary>
        /// AI actions pick a prompt and a context option.
        /// </summary>
        public static bool HasOptions(string? action) => IsAIRequired(action);

        public static bool IsAIRequired(string? action) => action is AI or CopyAI;

        public static bool IsRecordingRequired(string? action) =>
            action is Transcribe or AI or TranscribeLowerCase or Caps or AutoTranscribe;

        /// <summary>
        /// AutoTranscribe splits the recording on silence.
        /// </summary>
        public static bool ShouldSplit(string? action) => action is AutoTranscribe;
    }

    /// <summary>
    /// The hold option ids of the hotkeys editor.
    /// </summary>
    public static class HoldOptions
    {
        public const string Hold = nameof(Hold);
        public const string NoHold = nameof(NoHold);
        public const string Press = nameof(Press);

        /// <summary>
        /// Only a tapped recording (started and stopped by taps) ends by the recording timeout.
        /// </summary>
        public static bool HasTimeout(string? holdOption) => holdOption == NoHold;
    }
}
