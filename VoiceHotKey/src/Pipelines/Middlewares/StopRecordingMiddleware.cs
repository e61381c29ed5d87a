/*
 * Waits for the signal that recording should end, optionally waits a configured extra delay, and
 * stops the recorder. If the run was cancelled or failed, it discards the audio file before
 * handing off to the next step. Deletion errors are logged and do not stop the pipeline.
 */
using NLog;

namespace VoiceHotKey.Pipelines.Middlewares;

internal class StopRecordingMiddleware : IPipelineMiddleware<PipelineContext>
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly IAppOptionsManager _appOptionsManager;

    public StopRecordingMiddleware(IAppOptionsManager appOptionsManager)
    {
        _appOptionsManager = appOptionsManager;
    }

    public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
    {
        Logger.Info("awaiting recording completion");
        await context.CompleteRecordingTask;
        // The value goes to Task.Delay as milliseconds. Zero or negative skips the wait, while for
        // example 300 keeps recording for another 300 ms before the stop.
        var delay = _appOptionsManager.Recording.DelayBeforeStop;
        if (delay > 0)
        {
            await Task.Delay(delay);
        }

        Logger.Info("recording completed");
        await context.StopRecordingAsync();

        try
        {
            // The file is removed only on cancel or error, so later steps of a normal run can
            // still read it.
            if (context.IsCancelledOrError() &&
                !String.IsNullOrEmpty(context.RecordingFilePath) &&
                File.Exists(context.RecordingFilePath))
            {
                File.Delete(context.RecordingFilePath);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "failed to delete " + context.RecordingFilePath);
        }
            
        Logger.Info("recording stopped");
        return await next.Invoke(context);
    }
}
