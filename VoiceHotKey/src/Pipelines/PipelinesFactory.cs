/*
 * Creates pipeline contexts and builds a middleware chain for each entry point, listed outermost
 * first. Build creates every middleware type through the service provider. It then wraps the
 * middlewares from the innermost outward, so each one receives the rest of the chain as next. The
 * resulting pipeline runs on the thread pool, logs any exception that escapes, and hands the
 * context to onCompleted in every case. Recording contexts call NewRecordingPath once per pass to
 * name that pass's file, in the chosen recordings folder or the default one.
 */
using Microsoft.Extensions.DependencyInjection;
using NLog;
using VoiceHotKey.Pipelines.Middlewares;
using VoiceHotKey.Platforms.Audio;

namespace VoiceHotKey.Pipelines;

/// <summary>
/// Makes the contexts and builds the pipelines (outer middleware first) of the hotkeys, the Files
/// tab and History.
/// </summary>
internal class PipelinesFactory
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IServiceProvider _serviceProvider;
    private readonly IAudioFactory _audioFactory;
    private readonly IAppOptionsManager _appOptionsManager;
    private readonly Pathes _pathes;
    private readonly NotificationService _notificationService;

    public PipelinesFactory(IServiceProvider serviceProvider, IAudioFactory audioFactory, IAppOptionsManager appOptionsManager,
        Pathes pathes, NotificationService notificationService)
    {
        _serviceProvider = serviceProvider;
        _audioFactory = audioFactory;
        _appOptionsManager = appOptionsManager;
        _pathes = pathes;
        _notificationService = notificationService;
    }

    /// <summary>
    /// Each call returns a fresh context. AutoTranscribe reuses one context for all its passes, and
    /// NewRecordingPath is called again on every StartRecording.
    /// </summary>
    public PipelineContext RecordingContext()
    {
        return new PipelineContext(_audioFactory, _appOptionsManager, NewRecordingPath);
    }

    /// <summary>
    /// This context has no recorder. Its recording counts as complete from the start, and it is
    /// transcribed as a file.
    /// </summary>
    public PipelineContext FileContext(string path)
    {
        return new PipelineContext(path);
    }

    /// <summary>
    /// Hotkeys Transcribe, AI, TranscribeLowerCase, Caps and AutoTranscribe.
    /// </summary>
    public Pipeline<PipelineContext> RecordingPipeline() => Build(
        typeof(KeyboardReleasedMiddleware),
        typeof(StatusMiddleware),
        typeof(ShowTrialLicenseExpireSoonMiddleware),
        typeof(CompletionNotificationMiddleware),
        typeof(SaveHistoryMiddleware),
        typeof(ErrorMiddleware),
        typeof(CompleteMiddleware),
        typeof(CaptureWindowMiddleware),
        typeof(DisableActivationMiddleware),
        typeof(EnsureHasTokenMiddleware),
        typeof(RefreshBalancersMiddleware),
        typeof(StartRefreshMeMiddleware),
        typeof(StartRecordingMiddleware),
        typeof(StopRecordingMiddleware),
        typeof(WaitRefreshMeMiddleware),
        typeof(TranscribeMiddleware),
        typeof(TextProcessingMiddleware),
        typeof(ActionSelectorMiddleware),
        typeof(StartLowerCaseOrCapsMiddleware),
        typeof(ActivateWindowMiddleware),
        typeof(PasteMiddleware));

    /// <summary>
    /// CopyAI: the selection instead of a recording, so no substitutions and no history.
    /// </summary>
    public Pipeline<PipelineContext> SelectedTextAIPipeline() => Build(
        typeof(KeyboardReleasedMiddleware),
        typeof(StatusMiddleware),
        typeof(ErrorMiddleware),
        typeof(CompleteMiddleware),
        typeof(CaptureWindowMiddleware),
        typeof(DisableActivationMiddleware),
        typeof(EnsureHasTokenMiddleware),
        typeof(StartRefreshMeMiddleware),
        typeof(WaitRefreshMeMiddleware),
        typeof(CopyToClipboardMiddleware),
        typeof(ActionSelectorMiddleware),
        typeof(ActivateWindowMiddleware),
        typeof(PasteMiddleware));

    /// <summary>
    /// TranscribeLast: the newest history item transcribed again, pasted, and its item updated.
    /// </summary>
    public Pipeline<PipelineContext> TranscribeLastPipeline() => Build(
        typeof(KeyboardReleasedMiddleware),
        typeof(StatusMiddleware),
        typeof(CompletionNotificationMiddleware),
        typeof(SaveHistoryMiddleware),
        typeof(ErrorMiddleware),
        typeof(CompleteMiddleware),
        typeof(CaptureWindowMiddleware),
        typeof(DisableActivationMiddleware),
        typeof(EnsureHasTokenMiddleware),
        typeof(RefreshBalancersMiddleware),
        typeof(StartRefreshMeMiddleware),
        typeof(WaitRefreshMeMiddleware),
        typeof(LoadLastHistoryItemIntoContextMiddleware),
        typeof(TranscribeMiddleware),
        typeof(TextProcessingMiddleware),
        typeof(StartLowerCaseOrCapsMiddleware),
        typeof(ActivateWindowMiddleware),
        typeof(PasteMiddleware));

    /// <summary>
    /// Files tab file and History's Transcribe: no paste.
    /// </summary>
    public Pipeline<PipelineContext> TranscribeFilePipeline() => Build(
        typeof(StatusMiddleware),
        typeof(SaveHistoryMiddleware),
        typeof(ErrorMiddleware),
        typeof(CompleteMiddleware),
        typeof(EnsureHasTokenMiddleware),
        typeof(RefreshBalancersMiddleware),
        typeof(StartRefreshMeMiddleware),
        typeof(WaitRefreshMeMiddleware),
        typeof(TranscribeMiddleware),
        typeof(TextProcessingMiddleware));

    /// <summary>
    /// Files tab microphone: the tab completes the recording itself; no paste.
    /// </summary>
    public Pipeline<PipelineContext> RecordingFilePipeline() => Build(
        typeof(StatusMiddleware),
        typeof(SaveHistoryMiddleware),
        typeof(ErrorMiddleware),
        typeof(CompleteMiddleware),
        typeof(EnsureHasTokenMiddleware),
        typeof(RefreshBalancersMiddleware),
        typeof(StartRefreshMeMiddleware),
        typeof(StartRecordingMiddleware),
        typeof(StopRecordingMiddleware),
        typeof(WaitRefreshMeMiddleware),
        typeof(TranscribeMiddleware),
        typeof(TextProcessingMiddleware));

    /// <summary>
    /// The middleware objects are created each time Build runs, so every call to a pipeline method
    /// yields its own instances. Their constructor arguments are resolved from the service
    /// provider.
    /// </summary>
    private Pipeline<PipelineContext> Build(params Type[] middlewareTypes)
    {
        var middlewares = middlewareTypes
            .Select(x => (IPipelineMiddleware<PipelineContext>)ActivatorUtilities.CreateInstance(_serviceProvider, x))
            .ToArray();

        // The innermost step returns the context unchanged, which ends the chain after the last
        // middleware.
        PipelineDelegate<PipelineContext> app = c => Task.FromResult(c);
        // Wrapping in reverse makes the first listed type the outermost. For types A and B, the
        // loop first makes app = c => B(c, end), then app = c => A(c, that). So A runs first, and
        // its next calls B.
        foreach (var middleware in middlewares.Reverse())
        {
            // Copied into a local so each lambda captures the delegate of this iteration.
            // Capturing app directly would make every middleware call the outermost chain.
            var next = app;
            app = c => middleware.InvokeAsync(c, next);
        }

        // Task.Run keeps the caller's thread free. The task is not returned, so completion is
        // reported only through onCompleted.
        return (context, onCompleted) => Task.Run(async () =>
        {
            // Starts as the input context, so onCompleted still receives it when the chain throws
            // before producing a result.
            var result = context;
            try
            {
                result = await app(context);
            }
            catch (Exception e)
            {
                // Exceptions no middleware handled end up here. They are logged and not rethrown.
                Logger.Error(e, "Pipeline failed");
            }
            finally
            {
                // Runs after success and failure alike. InvokeAsync depends on this call to
                // complete its task.
                onCompleted(result);
            }
        });
    }

    /// <summary>
    /// &lt;recordings&gt;/yyyy/MM/dd/rec-HHmmss.fff.ogg, numbered when that file exists.
    /// </summary>
    private string NewRecordingPath()
    {
        // If the chosen folder cannot be created, the callback logs the failure and shows an
        // error, and the default folder is used instead.
        var recordingsDir = _pathes.RecordingsDir(_appOptionsManager.Recording, (d, e) =>
        {
            var message = $"Failed to use '{d}' for recording. Fallback to default {_pathes.DefaultRecordingsDir}";
            Logger.Error(e, message);
            _notificationService.Error(e, message);
        });
        // The time is read once so the yyyy/MM/dd folders and the file name agree. For example, at
        // 14:05:09.123 the file is named rec-140509.123.ogg.
        var now = DateTime.Now;
        var directory = Path.Join(recordingsDir, now.ToString("yyyy"), now.ToString("MM"), now.ToString("dd"));
        Directory.CreateDirectory(directory);

        var pathToFile = Path.Join(directory, $"rec-{now:HHmmss.fff}.ogg");
        // A name already taken gets a counter: rec-140509.123.ogg, then rec-140509.123-1.ogg, then
        // -2, and so on until a free name is found.
        for (var i = 1; File.Exists(pathToFile); i++)
        {
            pathToFile = Path.Join(directory, $"rec-{now:HHmmss.fff}-{i}.ogg");
        }

        return pathToFile;
    }
}
