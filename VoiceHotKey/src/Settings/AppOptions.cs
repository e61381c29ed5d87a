using System.Globalization;
using VoiceHotKey.Platforms;
using VoiceHotKey.Services;

namespace VoiceHotKey.Settings;

/// <summary>
/// The options of the settings tabs, stored in one file.
/// </summary>
public class AppOptions
{
    public ActivationOptions Activation { get; set; } = new();
    public TranscribeOptions Transcribe { get; set; } = new();
    public AudioRecordingOptions Recording { get; set; } = new();
    public SystemOptions System { get; set; } = new();

    /// <summary>
    /// The interface language and English.
    /// </summary>
    internal static string[] GetDefaultLanguages(IPlatform platform)
    {
        return new[] { CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, "en" }
            .Where(x => LanguagesProvider.TranscribeLanguages.Any(l => l.Key == x))
            .Distinct()
            .ToArray();
    }
}
