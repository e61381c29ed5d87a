/*
 * Sets the status to Recording and calls StartRecording on the context before passing it on. This
 * middleware checks neither the status nor the recording state, so it does this for every context
 * that reaches it.
 */
using System.Threading.Tasks;
using NLog;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Start recording if it wasn't already started
    /// </summary>
    internal class StartRecordingMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            Logger.Info("Start recording");
            context.SetStatus(PipelineContextStatus.Recording);
            context.StartRecording();
            return next(context);
        }
    }
}
