/*
 * Turns the run's text into its final form through the text preprocessor, preferring an AI
 * completion over the raw transcription. Cancelled or failed runs, and runs with neither text,
 * pass through with FinalText left as it was.
 */
using NLog;

namespace VoiceHotKey.Pipelines.Middlewares;

internal class TextProcessingMiddleware : IPipelineMiddleware<PipelineContext>
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly TextPreprocessor _textPreprocessor;

    public TextProcessingMiddleware(TextPreprocessor textPreprocessor)
    {
        _textPreprocessor = textPreprocessor;
    }
        
    public Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
    {
        if (context.IsCancelledOrError())
        {
            return next.Invoke(context);
        }

        // The completion wins: when both a transcription and a completion exist, only the
        // completion is processed.
        var initial = context.CompletionText;
        if (string.IsNullOrEmpty(initial))
        {
            initial = context.TranscribedText;
        }

        // An AutoTranscribe chunk too short to transcribe has no text to process.
        if (string.IsNullOrEmpty(initial))
        {
            return next.Invoke(context);
        }
            
        context.FinalText = _textPreprocessor.Process(initial);
        Logger.Info("Text processed '{from}' => '{to}", initial, context.FinalText);
        return next.Invoke(context);
    }
}
