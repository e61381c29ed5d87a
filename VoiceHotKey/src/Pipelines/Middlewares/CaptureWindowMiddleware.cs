using System.Threading.Tasks;
using VoiceHotKey.Platforms;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Capture current window to paste to it later once activation stopped
    /// </summary>
    internal class CaptureWindowMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private readonly IPlatform _platform;
        public CaptureWindowMiddleware(IPlatform platform)
        {
            _platform = platform;
        }

        /// <summary>
        /// Must run before anything that shows a window of its own, so the window the user was in
        /// is the one recorded. Null is allowed, and ActivateWindowMiddleware then skips its work.
        /// </summary>
        public Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            context.PlatformWindow = _platform.GetActiveWindowOrDefault();
            return next(context);
        }
    }
}
