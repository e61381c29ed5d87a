namespace VoiceHotKey.Settings;

public class AIOptions
{
    /// <summary>
    /// The user's prompts.
    /// </summary>
    public AIItemDto[] Items { get; set; } = [];

    /// <summary>
    /// The AI servers last received.
    /// </summary>
    public AIServerDto[] Servers { get; set; } = [];

    public string[] TranslateLanguages { get; set; } = [];

    public string? LastPromptId { get; set; }

    /// <summary>
    /// The action selector opens at the text cursor.
    /// </summary>
    public bool CursorPosition { get; set; }
}

public record AIItemDto(string Name, string Model, string Prompt, string Id)
{
    public static string NewId() => Guid.NewGuid().ToString("N");
}

public record AILicenseDto(string Name, string Type);

public record AIServerDto(string Name, Guid Uuid, string Url);

/// <summary>
/// A language model and the licences that allow it.
/// </summary>
public record AIModelDto(string Model, string Name, string[] Licenses, string[] Features);
