using Avalonia;
using Avalonia.Threading;

namespace VoiceHotKey.Settings;

public class SystemOptions
{
    /// <summary>
    /// Null until the user has been asked.
    /// </summary>
    public bool? RunOnStartUp { get; set; }

    /// <summary>
    /// Closing the main window minimizes it.
    /// </summary>
    public bool MinimizeWindow { get; set; }

    public bool RequestKeyboardPermissionInAppStore { get; set; }

    /// <summary>
    /// How many times the main window has opened.
    /// </summary>
    public int WindowOpenCount { get; set; }

    /// <summary>
    /// Applies the theme to the running application.
    /// </summary>
    public static void SetTheme(AppTheme theme)
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (Application.Current is { } app)
            {
                app.RequestedThemeVariant = theme.ToThemeVariant();
            }
        });
    }
}
