/*
 * After the rest of the pipeline returns, saves a HistoryItem describing the recording and its
 * result. Cancelled contexts and contexts without a recording path are not saved. Contexts that
 * ended with an error are still saved, with the error's message. Null text fields are stored as
 * empty strings.
 */
using System.Threading.Tasks;
using NLog;
using VoiceHotKey.Services.History;

namespace VoiceHotKey.Pipelines.Middlewares
{
    internal class SaveHistoryMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        
        private readonly HistoryService _historyService;
        public SaveHistoryMiddleware(HistoryService historyService)
        {
            _historyService = historyService;
        }

        public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            var result = await next(context);
            // Only cancellation is checked here, so failed runs still reach history.
            if (context.IsCancelled())
            {
                return result;
            }
            
            if (string.IsNullOrEmpty(context.RecordingFilePath))
            {
                return result;
            }
            
            var item = new HistoryItem
            {
                Created = context.Timestamp,
                FilePath = context.RecordingFilePath ?? "",
                Duration = context.Duration,
                TranscribedText = context.TranscribedText ?? "",
                TranscribedLang = context.TranscribedLang ?? "",
                Options = context.TranscribeOptions,
                FinalText = context.FinalText ?? "",
                Error = context.Error?.Message
            };

            Logger.Info("Save to history: " + item);

            _historyService.Save(item);

            return result;
        }
    }
}
