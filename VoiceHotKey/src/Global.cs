using NLog;

namespace VoiceHotKey;

/// <summary>
/// Program-wide state shared by the program, the windows and the services.
/// </summary>
public static class Global
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private static long _lastRemindTimestampTicks = DateTime.UtcNow.Ticks;
    private static int _forceMinimizeWindowCount;

    /// <summary>
    /// Started by a Velopack install or update hook only to warm up, then exits.
    /// </summary>
    public static bool PreJIT { get; set; }

    /// <summary>
    /// Set once the warm-up has shown its window.
    /// </summary>
    public static EventWaitHandle PreJITReadyEvent { get; } = new ManualResetEvent(false);

    public static bool SoftwareRendering { get; set; }

    /// <summary>
    /// The account is refreshed the next time a window gets the focus (after a purchase page).
    /// </summary>
    public static bool RefreshOnFocus { get; set; }

    /// <summary>
    /// The run-on-start-up setting the start-up entry follows.
    /// </summary>
    public static bool RunOnStartUp { get; set; }

    /// <summary>
    /// No reminder on this (UTC) date.
    /// </summary>
    public static DateTime? DontRemindOnDate { get; set; }

    /// <summary>
    /// The last time (UTC) the user used the program or was reminded to use it.
    /// </summary>
    public static DateTime LastRemindTimestamp => new(Interlocked.Read(ref _lastRemindTimestampTicks), DateTimeKind.Utc);

    public static AudioDeviceList Microphone { get; } = new();

    public static AudioDeviceList Speaker { get; } = new();

    public static void UpdateLastRemindTimestamp()
    {
        Interlocked.Exchange(ref _lastRemindTimestampTicks, DateTime.UtcNow.Ticks);
    }

    /// <summary>
    /// While a token lives, closing the main window only minimizes it.
    /// </summary>
    public static IDisposable ForceMinimizeWindow()
    {
        Interlocked.Increment(ref _forceMinimizeWindowCount);
        return new ForceMinimizeWindowToken();
    }

    public static bool ShouldForceMinimizeWindow() => Volatile.Read(ref _forceMinimizeWindowCount) > 0;

    /// <summary>
    /// Runs each time the main window has loaded: brings the start-up entry in line with the
    /// setting (the program's path may have changed).
    /// </summary>
    public static Task Setup()
    {
        return Task.Run(ApplyRunOnStartUp);
    }

    /// <summary>
    /// Writes or removes the start-up entry (Windows only).
    /// </summary>
    internal static void ApplyRunOnStartUp()
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        try
        {
            StartupManagement.SetStartup(RunOnStartUp);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to set run on start-up");
        }
    }

    /// <summary>
    /// For failures before logging is set up: appended to critical.log in the app-data folder.
    /// </summary>
    public static void WriteCriticalLog(Exception exception, string message)
    {
        try
        {
            var dir = new Pathes().AppDataDir;
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "critical.log"), $"{DateTime.Now:O} {message}{Environment.NewLine}{exception}{Environment.NewLine}");
        }
        catch
        {
            // nothing left to report to
        }
    }

    private sealed class ForceMinimizeWindowToken : IDisposable
    {
        private int _disposed;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
            {
                Interlocked.Decrement(ref _forceMinimizeWindowCount);
            }
        }
    }

    /// <summary>
    /// A list of sound devices that may change while the program runs.
    /// </summary>
    public sealed class AudioDeviceList
    {
        /// <summary>
        /// Raised when the devices should be read again.
        /// </summary>
        public event EventHandler? DevicesChanged;

        public void UpdateDevices() => DevicesChanged?.Invoke(this, EventArgs.Empty);
    }
}
