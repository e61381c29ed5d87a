using VoiceHotKey.Services;

namespace VoiceHotKey.UI.Settings.Fragments;

/// <summary>
/// Where a LanguagesEditorViewModel gets its offered languages and reads and stores its choice.
/// </summary>
internal interface ILanguagesEditorLanguagesProvider
{
    IReadOnlyCollection<Language> GetAll();

    string[] Get();

    void Set(string[] languages);
}
