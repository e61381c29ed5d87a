namespace VoiceHotKey.Utils;

public static class PathUtils
{
    /// <summary>
    /// The full path of the running program.
    /// </summary>
    public static string GetPathToExe()
    {
        return Environment.ProcessPath ?? Path.Combine(AppContext.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
    }
}
