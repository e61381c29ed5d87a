using System.Diagnostics;
using NLog;

namespace VoiceHotKey.Utils;

public static class BrowserUtils
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Opens the link in the default browser. The account is refreshed when a window gets the
    /// focus again, as the page may have changed the subscription.
    /// </summary>
    public static void OpenLink(string url)
    {
        Global.RefreshOnFocus = true;
        try
        {
            var startInfo = OperatingSystem.IsLinux()
                ? new ProcessStartInfo("xdg-open", url) { UseShellExecute = true }
                : new ProcessStartInfo(url) { UseShellExecute = true };
            Process.Start(startInfo)?.Dispose();
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to open {url}", url);
        }
    }
}
