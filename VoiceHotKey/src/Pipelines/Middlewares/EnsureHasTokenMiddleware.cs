/*
 * Starts fetching a backend token without awaiting it, so the pipeline continues at once while the
 * request runs alongside. A failure is only logged by the continuation. It never reaches the
 * context and never stops the chain.
 */
using System;
using System.Threading.Tasks;
using NLog;
using VoiceHotKey.Services.VoiceHotKeyService;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Ensures that it has valid token to talk to the ai backend (VoiceHotKey api)
    /// </summary>
    internal class EnsureHasTokenMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly VoiceHotKeyBackendClient _backendClient;

        public EnsureHasTokenMiddleware(VoiceHotKeyBackendClient backendClient)
        {
            _backendClient = backendClient;
        }

        public Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            // The continuation runs on success and failure alike, and logs only when the task
            // carries an exception.
            _backendClient.EnsureHasTokenAsync().ContinueWith(x =>
            {
                if (x.Exception != null)
                {
                    Logger.Error(x.Exception, "failed to get token");
                }
            });

            return next(context);
        }
    }
}
