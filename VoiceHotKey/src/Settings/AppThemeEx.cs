/*
 * Maps the stored theme choice to an Avalonia theme variant; any value other than Dark or Light
 * gives Default.
 */
using Avalonia.Styling;
using VoiceHotKey.Settings;

namespace VoiceHotKey;

public static class AppThemeEx
{
    public static ThemeVariant ToThemeVariant(this AppTheme theme) => theme switch
    {
        AppTheme.Dark => ThemeVariant.Dark,
        AppTheme.Light => ThemeVariant.Light,
        _ => ThemeVariant.Default
    };
}
