/*
 * Adds or removes the application under the current user's Windows Run key, storing the quoted
 * executable path so it launches at sign-in.
 */
using Microsoft.Win32;
#pragma warning disable CA1416

namespace VoiceHotKey;

using Utils;

class StartupManagement
{
    public static void SetStartup(bool runOnStartup)
    {

        using var rkApp = Registry.CurrentUser.OpenSubKey(
            "Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);

        if (rkApp == null)
        {
            return;
        }

        if (runOnStartup)
        {
            rkApp.SetValue("VoiceHotKey", $"\"{PathUtils.GetPathToExe()}\"");
        }
        else
        {
            // Passing false keeps deletion silent when the value is absent.
            rkApp.DeleteValue("VoiceHotKey", false);
        }
    }
}
