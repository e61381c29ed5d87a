using VoiceHotKey.Services.VoiceHotKeyService;

namespace VoiceHotKey.Services.History;

/// <summary>
/// One dictation: its recording, what was heard and the text that was pasted.
/// </summary>
public class HistoryItem
{
    public DateTimeOffset Created { get; set; }

    /// <summary>
    /// The recording; an item is identified by it.
    /// </summary>
    public string FilePath { get; set; } = string.Empty;

    /// <summary>
    /// Milliseconds.
    /// </summary>
    public int Duration { get; set; }

    public string TranscribedText { get; set; } = string.Empty;
    public string TranscribedLang { get; set; } = string.Empty;
    public string FinalText { get; set; } = string.Empty;
    public string? Error { get; set; }
    public TranscribeRequestOptions? Options { get; set; }

    public override string ToString()
    {
        var text = $"{Created:O} {FilePath} ({Duration} ms, {TranscribedLang}): {FinalText}";
        return string.IsNullOrEmpty(Error) ? text : $"{text} [error: {Error}]";
    }
}
