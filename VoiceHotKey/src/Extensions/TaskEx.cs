/*
 * Lets a task run unawaited while any fault it ends with is logged instead of going unobserved.
 */
using NLog;

namespace VoiceHotKey.Extensions;

internal static class TaskEx
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public static void Forget(this Task task)
    {
        task.ContinueWith(x =>
        {
            if (x.Exception != null)
            {
                Logger.Error(x.Exception, "Error in forget task");
            }
        });
    }
}
