/*
 * Points RecordingFilePath at the item HistoryService.FirstOrDefaultAsync returns, so later steps
 * transcribe that file instead of a new recording. The status is set to Transcribing before the
 * lookup. When the history is empty, an info message is shown and the pipeline continues with
 * RecordingFilePath unchanged and no cancellation or error set.
 */
using System.Threading.Tasks;
using NLog;
using VoiceHotKey.Lang;
using VoiceHotKey.Services.History;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Load last recording history item into context to transcribe it.
    /// </summary>
    internal class LoadLastHistoryItemIntoContextMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        
        private readonly HistoryService _historyService;
        private readonly NotificationService _notificationService;

        public LoadLastHistoryItemIntoContextMiddleware(HistoryService historyService, NotificationService notificationService)
        {
            _historyService = historyService;
            _notificationService = notificationService;
        }


        public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            if (context.IsCancelledOrError())
            {
                return await next(context);
            }

            // The Transcribing status is set even when the history turns out to be empty.
            context.SetStatus(PipelineContextStatus.Transcribing);
            var lastItem = await _historyService.FirstOrDefaultAsync();
            if (lastItem == null)
            {
                _notificationService.Info(Resources.YourRecordingHistoryIsEmpty);
                return await next(context);
            }
            
            context.RecordingFilePath = lastItem.FilePath;
            
            return await next(context);
        }
    }
}
