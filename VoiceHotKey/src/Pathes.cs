using VoiceHotKey.Settings;

namespace VoiceHotKey;

/// <summary>
/// Where the program keeps its files: the app-data folder VoiceHotKey (on Linux under
/// $XDG_CONFIG_HOME or ~/.config).
/// </summary>
public class Pathes
{
    public string AppDataDir => AppDataRoot();

    public string LogsDir => Path.Combine(AppDataRoot(), "logs");

    public string HistoryDir => Path.Combine(AppDataRoot(), "history");

    public string DefaultRecordingsDir => Directory.CreateDirectory(Path.Combine(AppDataRoot(), "recordings")).FullName;

    /// <summary>
    /// The folder the user chose for recordings, or the default one when that can't be used.
    /// </summary>
    public string RecordingsDir(AudioRecordingOptions options, Action<string, Exception> onFallback)
    {
        var dir = options.SaveDirectory;
        if (!string.IsNullOrWhiteSpace(dir))
        {
            try
            {
                Directory.CreateDirectory(dir);
                return dir;
            }
            catch (Exception e)
            {
                onFallback(dir, e);
            }
        }

        Directory.CreateDirectory(DefaultRecordingsDir);
        return DefaultRecordingsDir;
    }

    /// <summary>
    /// The file UIOptions reads at start; its folder is created here.
    /// </summary>
    public static string UIOptionsFilePath()
    {
        var root = AppDataRoot();
        Directory.CreateDirectory(root);
        return Path.Combine(root, "ui.options");
    }

    /// <summary>
    /// Velopack's Update.exe, in the install folder above the app's folder.
    /// </summary>
    public static string UpdateExe()
    {
        return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "Update.exe"));
    }

    private static string AppDataRoot()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
            Environment.SpecialFolderOption.Create), "VoiceHotKey");
    }
}
