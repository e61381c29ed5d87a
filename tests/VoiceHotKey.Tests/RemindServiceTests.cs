/*
 * Checks RemindService against times offset from the last remind timestamp, with its options read
 * from a fresh config folder. Global keeps the don't-remind date as static state beyond this test,
 * so the finally block always clears it.
 */
using VoiceHotKey.Services;
using Xunit;

namespace VoiceHotKey.Tests;

public class RemindServiceTests
{
    [Fact]
    public void Reminder_fires_after_its_interval_and_not_on_a_dont_remind_date()
    {
        using var _ = new FreshConfigFolder();
        var options = new AppOptionsManager(new Pathes());
        var notifications = options.NotificationsOptions.Load();
        notifications.RemindToUse = true;
        notifications.RemindToUseInterval = 30;
        var remind = new RemindService(options);
        var fired = 0;
        remind.RemindRequired += (_, _) => fired++;
        try
        {
            Global.UpdateLastRemindTimestamp();
            // Every check time is an offset from this moment, the newly stored timestamp.
            var now = DateTime.UtcNow;

            // With an interval of 30, 29 minutes later is too early and 31 minutes later fires
            // once. The interval counts minutes.
            remind.Check(now.AddMinutes(29));
            Assert.Equal(0, fired);
            remind.Check(now.AddMinutes(31));
            Assert.Equal(1, fired);

            Global.UpdateLastRemindTimestamp();
            // Two hours after a fresh timestamp would fire, but it falls on the don't-remind date.
            Global.DontRemindOnDate = now.AddHours(2).Date;
            remind.Check(now.AddHours(2));
            Assert.Equal(1, fired);

            Global.DontRemindOnDate = null;
            // With the date cleared, turning RemindToUse off alone keeps the reminder from firing.
            notifications.RemindToUse = false;
            remind.Check(now.AddHours(2));
            Assert.Equal(1, fired);
        }
        finally
        {
            Global.DontRemindOnDate = null;
        }
    }
}
