/*
 * Mirrors a pipeline run's status into the status window and lets the window's cancel action
 * cancel the run. It subscribes to the context's status event and to the window's cancel event
 * before calling the rest of the pipeline. It removes both in a finally block once the downstream
 * steps finish or throw. The two Cast methods map between the pipeline and UI status enums, and
 * any unlisted value falls back to idle.
 */
using NLog;
using VoiceHotKey.UI;
using VoiceHotKey.ViewModels;
using Status = VoiceHotKey.UI.Status;

namespace VoiceHotKey.Pipelines.Middlewares;

internal class StatusMiddleware : IPipelineMiddleware<PipelineContext>
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly StatusWindowManager _statusWindowManager;

    public StatusMiddleware(StatusWindowManager statusWindowManager)
    {
        _statusWindowManager = statusWindowManager;
    }

    public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
    {
        Logger.Info("Subcribe to status changing");
        context.StatusChanged += OnContextStatusChanged;

        // The handler is kept in a local so the same delegate instance can be removed in the
        // finally block; a new lambda there would not unsubscribe anything.
        EventHandler userCancelledHandler = (sender, e) => { context.UserCancel(); };
        _statusWindowManager.UserCancelled += userCancelledHandler;

        try
        {
            return await next.Invoke(context);
        }
        finally
        {
            Logger.Info("Unsubcribe to status changing");
            // Unsubscribing on every exit path keeps later window cancels and status events from
            // reaching a run that has already ended.
            context.StatusChanged -= OnContextStatusChanged;
            _statusWindowManager.UserCancelled -= userCancelledHandler;
        }
    }

    /// <summary>
    /// The method is async void because it is an event handler, so an exception from SetAsync is
    /// not seen by the pipeline's await.
    /// </summary>
    private async void OnContextStatusChanged(object? sender, PipelineContextStatus status)
    {
        Logger.Info("Status change to {status}", status);
        // Events from a sender that is not a pipeline context are ignored, because the window
        // entry is keyed by the context's Guid.
        var context = sender as IPipelineContext;
        if (context == null)
        {
            return;
        }

        await _statusWindowManager.SetAsync(context.Guid, Cast(status));
    }

    /// <summary>
    /// Pipeline statuses with no listed UI counterpart, such as Cancelled or Error, are shown as
    /// Idle.
    /// </summary>
    public static Status Cast(PipelineContextStatus status) => status switch
    {
        PipelineContextStatus.Recording => Status.Record,
        PipelineContextStatus.Transcribing => Status.Transcribe,
        PipelineContextStatus.AI => Status.AI,
        _ => Status.Idle
    };

    public static PipelineContextStatus Cast(Status status) => status switch
    {
        Status.Transcribe => PipelineContextStatus.Transcribing,
        Status.AI => PipelineContextStatus.AI,
        Status.Record => PipelineContextStatus.Recording,
        _ => PipelineContextStatus.Idle
    };
}
