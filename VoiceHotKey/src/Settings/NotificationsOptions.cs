namespace VoiceHotKey.Settings;

public class NotificationsOptions
{
    /// <summary>
    /// Remind the user to dictate after a while without using the program.
    /// </summary>
    public bool RemindToUse { get; set; } = true;

    /// <summary>
    /// Minutes without use before a reminder.
    /// </summary>
    public int RemindToUseInterval { get; set; } = 60;
}
