/*
 * Shows an info notification that transcription completed, after the rest of the pipeline has
 * returned. It checks the context only at that point, so any cancellation or error set by a later
 * middleware suppresses the message.
 */
using System.Threading.Tasks;
using VoiceHotKey.Lang;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Show notification that everything was successful
    /// </summary>
    internal class CompletionNotificationMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private readonly NotificationService _notificationService;

        public CompletionNotificationMiddleware(NotificationService notificationService)
        {
            _notificationService = notificationService;
        }

        public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            // The context is checked only after next, so the notification reflects the final
            // state.
            var result = await next(context);
            if (context.IsCancelledOrError())
            {
                return result;
            }
            _notificationService.Info(Resources.TranscribeCompleted);
            return result;
        }
    }
}
