using System.Reflection;
using NLog;
using Velopack;
using VoiceHotKey.Services.VoiceHotKeyService;

namespace VoiceHotKey.Services;

/// <summary>
/// Updates through Velopack. When the program was not installed by Velopack there is nothing to
/// update and the version is the assembly's.
/// </summary>
internal class UpdatesManagement : IUpdatesManagement
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private static readonly TimeSpan AutoUpdateInterval = TimeSpan.FromHours(6);

    private readonly Lazy<UpdateManager?> _manager = new(CreateManager);
    private Timer? _autoUpdateTimer;
    private UpdateInfo? _downloaded;

    /// <summary>
    /// Checks now and then, downloads an update and installs it when the program exits.
    /// </summary>
    public void ScheduleAutoUpdate()
    {
        if (!IsInstalled() || _autoUpdateTimer is not null)
        {
            return;
        }

        _autoUpdateTimer = new Timer(_ => _ = AutoUpdateAsync(), null, TimeSpan.FromMinutes(1), AutoUpdateInterval);
    }

    public bool IsInstalled() => _manager.Value?.IsInstalled == true;

    public Version GetVersion()
    {
        var current = _manager.Value?.CurrentVersion;
        if (current is not null)
        {
            return new Version(current.Major, current.Minor, current.Patch);
        }

        return Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0);
    }

    /// <summary>
    /// True when an update was downloaded and can be applied.
    /// </summary>
    public async Task<bool> DownloadUpdatesAsync()
    {
        var manager = _manager.Value;
        if (manager is null || !manager.IsInstalled)
        {
            return false;
        }

        var info = await manager.CheckForUpdatesAsync();
        if (info is null)
        {
            return false;
        }

        await manager.DownloadUpdatesAsync(info);
        _downloaded = info;
        return true;
    }

    public void ApplyUpdatesAndRestart()
    {
        var manager = _manager.Value;
        if (manager is null || _downloaded is null)
        {
            return;
        }

        manager.ApplyUpdatesAndRestart(_downloaded.TargetFullRelease);
    }

    private async Task AutoUpdateAsync()
    {
        try
        {
            if (await DownloadUpdatesAsync())
            {
                _manager.Value!.WaitExitThenApplyUpdates(_downloaded!.TargetFullRelease, true, false);
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Automatic update failed");
        }
    }

    /// <summary>
    /// Null when Velopack can't tell where the program is (VelopackApp has not run).
    /// </summary>
    private static UpdateManager? CreateManager()
    {
        try
        {
            return new UpdateManager(VoiceHotKeyBackendClient.VoiceHotKeyBackendBaseAddress + "/updates");
        }
        catch (Exception e)
        {
            Logger.Warn(e, "Updates are not available");
            return null;
        }
    }
}
