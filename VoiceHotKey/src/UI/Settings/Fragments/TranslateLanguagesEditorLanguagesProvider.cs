/*
 * Supplies the translation language catalogue and reads and writes the translation language keys
 * kept in the AI options, which it obtains through Load on each call.
 */
using System.Linq;
using VoiceHotKey.Platforms;
using VoiceHotKey.Services;
using VoiceHotKey.Settings;

namespace VoiceHotKey.UI.Settings.Fragments;

internal class TranslateLanguagesEditorLanguagesProvider : ILanguagesEditorLanguagesProvider
{
    private readonly IAppOptionsManager _appOptionsManager;
    private readonly IPlatform _platform;

    public TranslateLanguagesEditorLanguagesProvider(IAppOptionsManager appOptionsManager, IPlatform platform)
    {
        _appOptionsManager = appOptionsManager;
        _platform = platform;
    }

    public IReadOnlyCollection<Language> GetAll()
        => LanguagesProvider.TranslateLanguages;

    public string[] Get()
    {
        var aiOptions = _appOptionsManager.AI.Load();

        // With no saved translation languages, they start as a copy of the transcription list,
        // which is first filled with platform defaults if it is empty too.
        if (aiOptions.TranslateLanguages.Length == 0)
        {
            if (_appOptionsManager.Transcribe.Languages.Length != 0)
            {
                aiOptions.TranslateLanguages = _appOptionsManager.Transcribe.Languages.ToArray();
            }
            else
            {
                _appOptionsManager.Transcribe.Languages = AppOptions.GetDefaultLanguages(_platform);
                aiOptions.TranslateLanguages = _appOptionsManager.Transcribe.Languages.ToArray();
            }
        }

        return aiOptions.TranslateLanguages;
    }

    public void Set(string[] languages)
    {
        // Stores the keys on the loaded AI options, then reports the change.
        _appOptionsManager.AI.Load().TranslateLanguages = languages;
        _appOptionsManager.AI.Changed(false);
    }
}
