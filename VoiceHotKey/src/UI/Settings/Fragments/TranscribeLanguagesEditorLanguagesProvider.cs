/*
 * Supplies the transcription language catalogue and reads and writes the transcription language
 * keys in app options, notifying the options manager after each write.
 */
using VoiceHotKey.Platforms;
using VoiceHotKey.Services;
using VoiceHotKey.Settings;

namespace VoiceHotKey.UI.Settings.Fragments;

internal class TranscribeLanguagesEditorLanguagesProvider : ILanguagesEditorLanguagesProvider
{
    private readonly IAppOptionsManager _appOptionsManager;
    private readonly IPlatform _platform;

    public TranscribeLanguagesEditorLanguagesProvider(IAppOptionsManager appOptionsManager, IPlatform platform)
    {
        _appOptionsManager = appOptionsManager;
        _platform = platform;
    }

    public IReadOnlyCollection<Language> GetAll()
        => LanguagesProvider.TranscribeLanguages;

    public string[] Get()
    {
        // An empty saved list is replaced in the options by the platform defaults, so reading also
        // seeds the stored setting.
        if (_appOptionsManager.Transcribe.Languages.Length == 0)
        {
            _appOptionsManager.Transcribe.Languages = AppOptions.GetDefaultLanguages(_platform);
        }

        return _appOptionsManager.Transcribe.Languages;
    }

    public void Set(string[] languages)
    {
        _appOptionsManager.Transcribe.Languages = languages;
        _appOptionsManager.Changed();
    }
}
