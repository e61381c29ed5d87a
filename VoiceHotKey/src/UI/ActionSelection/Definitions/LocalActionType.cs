namespace VoiceHotKey.UI.ActionSelection.Definitions;

/// <summary>
/// Actions done on the text locally; the id is the lower-cased name ("uppercase", "lowercase").
/// </summary>
internal enum LocalActionType
{
    Uppercase,
    Lowercase,
}
