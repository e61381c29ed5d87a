/*
 * Looks up display emoji for action names through two switch expressions in GetEmoji, and has no
 * other state. The OS check is read once, when the type is initialized. When it reports an older
 * Windows, a short substitute table is tried first, and the full default table answers anything
 * the substitute table lacks.
 */
using System;

namespace VoiceHotKey.Utils;

/// <summary>
/// Maps action names to emoji labels; unknown names map to an empty string.
/// </summary>
static class EmojiUtils
{
    /// <summary>
    /// Each constant's value is its own identifier (ImproveWriting is "ImproveWriting"), so the
    /// switch arms match plain name strings as well as these constants.
    /// </summary>
    public const string ImproveWriting = nameof(ImproveWriting);
    public const string Pencil = nameof(Pencil);
    public const string AIEmoji = nameof(AIEmoji);
    public const string AI = nameof(AI);
    public const string Mic = nameof(Mic);
    public const string Action = nameof(Action);
    public const string TranslateTo = nameof(TranslateTo);
    public const string Copy = nameof(Copy);
    public const string LowerCase = nameof(LowerCase);
    public const string UpperCase = nameof(UpperCase);
    public const string TranscribeLast = nameof(TranscribeLast);
    public const string History = nameof(History);
    public const string AutoTranscribe = nameof(AutoTranscribe);
    public const string ToneProfessional = nameof(ToneProfessional);
    public const string ToneFormal = nameof(ToneFormal);
    public const string ToneFun = nameof(ToneFun);
    public const string ToneFlirt = nameof(ToneFlirt);
    public const string TonePositive = nameof(TonePositive);
    public const string ToneNegative = nameof(ToneNegative);
    public const string ToneNeutral = nameof(ToneNeutral);

    /// <summary>
    /// Before Windows 10, a few names use substitute emojis; names not in that table fall through
    /// to the default table.
    /// </summary>
    private static readonly bool CompatibilityMode = !OperatingSystem.IsWindowsVersionAtLeast(10);

    /// <summary>
    /// Matching is exact and case-sensitive. A null or unknown name matches no arm and ends at the
    /// default table's discard arm, so the result is an empty string, never null.
    /// </summary>
    public static string GetEmoji(string original)
    {
        if (CompatibilityMode)
        {
            // Compatibility mode: use the substitute emojis
            var compatible = original switch
            {
                TranslateTo => "🌏",
                Mic => "🎤",
                AI => "🚀",
                Copy => "📝",
                TranscribeLast => "🔃",
                ToneFormal => "🎩",
                _ => null
            };

            // Null means no substitute exists. For example, Action is absent here, so on older
            // Windows it still gets its default-table label.
            if (compatible is not null)
            {
                return compatible;
            }
        }

        return original switch
        {
            Action => "⚡",
            TranslateTo => "🌎",
            Mic => "🎙️",
            AI => "🤖",
            Copy => "📋",
            LowerCase => "🔡",
            UpperCase => "🔠",
            TranscribeLast => "🔄",
            History => "🕒",
            AutoTranscribe => "♾️",
            AIEmoji => "✨",
            Pencil => "✏️",
            ImproveWriting => "✍️",
            ToneProfessional => "💼",
            ToneFormal => "🏛️",
            ToneFun => "🎉",
            ToneFlirt => "😘",
            TonePositive => "😊",
            ToneNegative => "😞",
            ToneNeutral => "😐",
            _ => "",
        };
    }
}
