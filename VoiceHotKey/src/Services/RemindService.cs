using NLog;

namespace VoiceHotKey.Services;

/// <summary>
/// Asks for a reminder to dictate when the program has not been used for the interval the user
/// chose, except on a day the user said "don't remind me today".
/// </summary>
internal class RemindService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(1);

    private readonly IAppOptionsManager _appOptionsManager;
    private readonly Timer _timer;

    public RemindService(IAppOptionsManager appOptionsManager)
    {
        _appOptionsManager = appOptionsManager;
        _timer = new Timer(_ => Check(DateTime.UtcNow), null, CheckInterval, CheckInterval);
    }

    public event EventHandler? RemindRequired;

    /// <summary>
    /// Raises RemindRequired when a reminder is due at utcNow; the reminder counts as the last one.
    /// </summary>
    internal void Check(DateTime utcNow)
    {
        try
        {
            if (Global.PreJIT || Global.DontRemindOnDate == utcNow.Date)
            {
                return;
            }

            var options = _appOptionsManager.NotificationsOptions.Load();
            if (!options.RemindToUse || utcNow - Global.LastRemindTimestamp < TimeSpan.FromMinutes(options.RemindToUseInterval))
            {
                return;
            }

            Global.UpdateLastRemindTimestamp();
            RemindRequired?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Reminder failed");
        }
    }
}
