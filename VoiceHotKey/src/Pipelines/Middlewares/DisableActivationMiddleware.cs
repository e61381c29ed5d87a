/*
 * Blocks hot key activation while the inner pipeline runs. Split contexts skip the block entirely.
 * The block token is stored in the context under "DisableActivation" so a later middleware can
 * dispose it early, and the finally block disposes it here once next completes or throws.
 */
using System;
using System.Threading.Tasks;
using NLog;
using VoiceHotKey.Activation;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Disable activation while recording
    /// </summary>
    internal class DisableActivationMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ActivationMonitor _activationMonitor;
        
        public DisableActivationMiddleware(ActivationMonitor activationMonitor)
        {
            _activationMonitor = activationMonitor;
        }

        public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            if (context.Split)
            {
                return await next(context);
            }
            Logger.Info("Disable activate");
            var token = _activationMonitor.Disable();
            // The key "DisableActivation" must match the name ActionSelectorMiddleware passes to
            // DisposeToken.
            context.AddToken("DisableActivation", token);
            try
            {
                return await next(context);
            }
            finally
            {
                Logger.Info("Enable activation");
                token.Dispose();
            }
        }
    }
}
