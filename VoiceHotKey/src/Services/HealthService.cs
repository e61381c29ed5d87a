/*
 * Logs process health periodically. Start records the start time and starts a one-minute timer.
 * Each tick logs total system memory once, then uptime, used memory and available memory in
 * megabytes at debug level. Any exception from a tick is caught and logged as an error, so the
 * timer keeps running.
 */
using System.Diagnostics;
using NLog;
using Timer = System.Timers.Timer;
using VoiceHotKey.Platforms;

namespace VoiceHotKey.Services;

internal class HealthService
{
    private readonly IUpdatesManagement _updatesManagement;
    private readonly IPlatform          _platform;
    private          bool               _isFirstTime    = true;
    private          DateTime           _startTimestamp = DateTime.UtcNow;
    /// <summary>
    /// The interval is 60000 ms, and the timer keeps firing because AutoReset defaults to true.
    /// </summary>
    private readonly Timer              _timer          = new(TimeSpan.FromMinutes(1).TotalMilliseconds);

    public HealthService(IUpdatesManagement updatesManagement, IPlatform platform)
    {
        _updatesManagement = updatesManagement;
        _platform          = platform;
    }
    public void Start()
    {
        Logger.Info("======================= Starting HealthService. App Version: {version} ===============================", _updatesManagement.FormatVersion());
        // Resets the reference point so uptime counts from Start, not from construction.
        _startTimestamp = DateTime.UtcNow;
        _timer.Elapsed += TimerOnElapsed;
        _timer.Start();
    }

    private void TimerOnElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        try
        {
            TimeSpan uptime = DateTime.UtcNow - _startTimestamp;
            if (_isFirstTime)
            {
                _isFirstTime = false;
                // Dividing bytes by 1024 twice gives megabytes, e.g. 8589934592 bytes logs as
                // 8192.00MB.
                Logger.Info("Total System Memory {totalSystemMemory:F2}MB", _platform.GetTotalMemory() / 1024d / 1024);
            }
            Logger.Debug("Uptime: {uptime} MemoryUsage: {memoryUsage:F2}MB FreeMemory:{freeMemory:F2}MB", uptime, _platform.GetUsedMemory() / 1024d / 1024, _platform.GetAvailableMemory() / 1024d / 1024);
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "Error in HealthService");
        }
    }

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
}
