/*
 * Theme choice stored in settings; System maps to Avalonia's default variant.
 */
namespace VoiceHotKey.Settings;

public enum AppTheme
{
    System,
    Dark,
    Light
}
