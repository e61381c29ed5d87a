/*
 * After the pipeline ends, normally or by exception, asks the platform which keys are still held
 * down and logs an error listing them if there are any. It doesn't change the context or the
 * result.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using NLog;
using VoiceHotKey.Platforms;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Debug monitor of keys released
    /// </summary>
    internal class KeyboardReleasedMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IPlatform _platform;
        public KeyboardReleasedMiddleware(IPlatform platform)
        {
            _platform = platform;
        }

        public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            try
            {
                return await next(context);
            }
            finally
            {
                var keys = _platform.GetDownKeys();
                if (keys.Count > 0)
                {
                    Logger.Error("KEYS NOT RELEASED: " + string.Join(", ", keys));
                }
            }
        }
    }
}
