/*
 * Holds the two option flags for a transcription request and maps three user config kinds to their
 * lowercase API identifiers.
 */
using VoiceHotKey.Settings;

namespace VoiceHotKey.Services.VoiceHotKeyService;

public record TranscribeRequestOptions(bool Diarization, bool IsFile)
{
    public static readonly TranscribeRequestOptions Default = new(false, false);

    public static TranscribeRequestOptions From(HotKeyRecord hotKeyRecord)
    {
        return new TranscribeRequestOptions(false, false);
    }
}

public static class UserConfigTypeEx
{
    public static string ToApiString(this UserConfigType type)
    {
        // Any value outside the three mapped kinds, including an undefined integer cast to the
        // enum, throws ArgumentOutOfRangeException rather than returning a string.
        return type switch
        {
            UserConfigType.AIPrompts => "ai_prompts",
            UserConfigType.Substitutions => "substitutions",
            UserConfigType.HotKeys => "hotkeys",
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }
}
