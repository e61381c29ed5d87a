/*
 * Pastes FinalText into the focused window through the platform once earlier steps have produced
 * it. Cancelled or failed contexts and blank text are skipped. For non-split contexts, activation
 * is disabled for the duration of the paste, and the token is disposed in finally even if the
 * paste throws.
 */
using System;
using System.Threading.Tasks;
using NLog;
using VoiceHotKey.Activation;
using VoiceHotKey.Extensions;
using VoiceHotKey.Platforms;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Paste text to the original window
    /// </summary>
    internal class PasteMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IPlatform _platform;
        private readonly ActivationMonitor _activationMonitor;

        public PasteMiddleware(IPlatform platform, ActivationMonitor activationMonitor)
        {
            _platform = platform;
            _activationMonitor = activationMonitor;
        }


        public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            if (context.IsCancelledOrError())
            {
                return await next(context);
            }

            if (string.IsNullOrWhiteSpace(context.FinalText))
            {
                return await next(context);
            }

            Logger.Trace("pasting '{FinalText}' from {RecordingFilePath}. lang {Lang} original text '{TranscribedText}'", context.FinalText, context.RecordingFilePath, context.TranscribedLang, context.TranscribedText);
            IDisposable? disableToken = null;
            // Split contexts leave disableToken null, and the null-conditional dispose then does
            // nothing.
            if (!context.Split)
            {
                disableToken = _activationMonitor.Disable();
            }
            
            try
            { 
                await _platform.PasteAsync(context.FinalText);
            }
            finally 
            {
                disableToken?.Dispose();
            }

            return await next(context);
        }
    }
}
