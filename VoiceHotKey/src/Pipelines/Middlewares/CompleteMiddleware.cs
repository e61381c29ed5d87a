/*
 * Wraps the rest of the pipeline and, once it returns, marks the context Completed unless it ended
 * cancelled or with an error. Because it checks after next, only the outcome of the middlewares
 * after it affects the status it sets.
 */
using System.Threading.Tasks;
using NLog;

namespace VoiceHotKey.Pipelines.Middlewares
{
    // Set context status to complete if there was no error and context wasn't cancelled
    internal class CompleteMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            // The inner middlewares run first, and the final status is decided on the way back
            // out.
            var result = await next(context);
            if (context.IsCancelledOrError())
            {
                Logger.Trace($"context is in status {context.CurrentStatus}. don't set to Completed");
                return result;
            }
            Logger.Trace($"Set status to Completed from {context.CurrentStatus}");
            context.SetStatus(PipelineContextStatus.Completed);
            return result;
        }
    }
}
