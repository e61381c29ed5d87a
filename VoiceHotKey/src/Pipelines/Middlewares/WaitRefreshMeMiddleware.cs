using System;
using System.Threading.Tasks;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Waits for refresh me event execution if it was called. It's required to recapture clipboard to
    /// show the latest grabbed info in clipboard (when hot key has special token @ClipboardDynamic)
    /// </summary>
    internal class WaitRefreshMeMiddleware : IPipelineMiddleware<PipelineContext>
    {
        public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            // Awaited on every run. This assumes GetTask returns a finished task when RefreshMe
            // was never triggered.
            await context.GetTask("RefreshMe");
            return await next(context);
        }
    }
}
