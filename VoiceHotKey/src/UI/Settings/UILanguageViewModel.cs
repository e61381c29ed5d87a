/*
 * Pairs a display name with a culture name for one UI language choice in settings.
 */
using ReactiveUI;

namespace VoiceHotKey.UI.Settings;

public class UILanguageViewModel : ReactiveObject
{
    public UILanguageViewModel(string name, string cultureName)
    {
        Name = name;
        CultureName = cultureName;
    }

    public string Name { get; }
    public string CultureName { get; }
}
