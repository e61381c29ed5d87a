namespace VoiceHotKey;

/// <summary>
/// How ReplacePattern builds the replacement: the text as it is, or from its tokens.
/// </summary>
public enum PatternType
{
    String,
    Pattern
}
