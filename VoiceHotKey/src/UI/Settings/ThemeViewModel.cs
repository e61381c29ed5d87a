/*
 * Pairs a display name with an AppTheme value for one theme choice in settings.
 */
using VoiceHotKey.Settings;

namespace VoiceHotKey.UI.Settings;

public class ThemeViewModel : ReactiveUI.ReactiveObject
{
    public ThemeViewModel(string name, AppTheme appTheme)
    {
        Name = name;
        Theme = appTheme;
    }

    public string Name { get; }
    public AppTheme Theme { get; }
}
