/*
 * Sends the finished recording to the backend for transcription, optionally with an AI completion
 * request, and stores the text, language and completion on the context. It first checks the file
 * path, the file's existence and a minimum duration. When a check fails, it marks the run
 * cancelled or failed instead of calling the backend. The timeout scales with the recording's
 * duration, and backend status updates are relayed through StatusMiddleware's mapping. Every path
 * still calls the next middleware, so later steps read the context status to decide whether to
 * act.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using VoiceHotKey.Activation;
using VoiceHotKey.Lang;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.Settings;
using VoiceHotKey.UI;
using VoiceHotKey.UI.ActionSelection;
using VoiceHotKey.UI.ActionSelection.Definitions;

namespace VoiceHotKey.Pipelines.Middlewares;

internal class TranscribeMiddleware : IPipelineMiddleware<PipelineContext>
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly VoiceHotKeyBackendClient _backendClient;
    private readonly BalancersManager _balancersManager;
    private readonly IAppOptionsManager _appOptionsManager;
    private readonly Services.IAccountService _accountService;
    private readonly AIActionsProvider _aiActionsProvider;

    public TranscribeMiddleware(
        VoiceHotKeyBackendClient backendClient,
        BalancersManager balancersManager,
        IAppOptionsManager appOptionsManager,
        Services.IAccountService accountService,
        AIActionsProvider aiActionsProvider
        )
    {
        _backendClient = backendClient;
        _balancersManager = balancersManager;
        _appOptionsManager = appOptionsManager;
        _accountService = accountService;
        _aiActionsProvider = aiActionsProvider;
    }

    public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
    {
        if (context.IsCancelledOrError())
        {
            return await next.Invoke(context);
        }

        // A missing path counts as a cancel, while a path whose file is absent is an error
        // carrying a localized message.
        if (string.IsNullOrEmpty(context.RecordingFilePath))
        {
            Logger.Error("Recording file path is empty");
            context.SetStatus(PipelineContextStatus.Cancelled);
            return await next.Invoke(context);
        }
        if (!File.Exists(context.RecordingFilePath))
        {
            Logger.Error("file not exists after stop. " + context.RecordingFilePath);
            context.SetError(
                new FileNotFoundException(string.Format(Resources.FailedToRecordFile_0_NotFound,
                    context.RecordingFilePath)));
            return await next.Invoke(context);
        }

        var durThresh = _appOptionsManager.Transcribe.DurationThreshold;
        // A negative Duration skips this check. For example, with a threshold of 500, a duration
        // of 300 stops here and 600 goes on.
        if (context.Duration >= 0 && context.Duration < durThresh)
        {
            Logger.Info($"Recording duration {context.Duration} is less than threshold {durThresh}");

            // In split mode a short chunk is skipped without cancelling, so the run itself
            // continues.
            if (!context.Split)
            {
                context.SetStatus(PipelineContextStatus.Cancelled);
            }

            return await next.Invoke(context);
        }

        context.SetStatus(PipelineContextStatus.Transcribing);
        // Duration is read as milliseconds here. A value below 1 uses the file timeout constant,
        // and any result is raised to at least TranscribeTimeout, so a 2000 ms recording gets the
        // larger of 2 s and TranscribeTimeout.
        var timeout = context.Duration < 1 ? Constants.TranscribeFileTimeout : TimeSpan.FromMilliseconds(context.Duration);
        if (timeout < Constants.TranscribeTimeout)
        {
            timeout = Constants.TranscribeTimeout;
        }

        // Null means plain transcription with no completion request.
        var completionData = ResolveTranscribeCompletionData(context);
        Logger.Info("Transcribe file {RecordingFilePath}. Timeout: {timeout}", context.RecordingFilePath, timeout);
        var result = await _backendClient.TranscribeAsync(_balancersManager, context.RecordingFilePath,
            completionData, context.TranscribeOptions,
            context.UploadProgress,
            context.TranscribeProgress, timeout,
            s => context.SetStatus(StatusMiddleware.Cast(s)),
            context.UserCancellationToken);
        context.TranscribedText = result.Text;
        context.TranscribedLang = result.Language;
        // An empty completion leaves any earlier CompletionText in place rather than clearing it.
        if (!string.IsNullOrEmpty(result.Completion))
        {
            context.CompletionText = result.Completion;
        }
        Logger.Info(
            "Transribe finished Lang {Language}. with result: {Text}. completion: {Completion}",
            result.Language, result.Text, result.Completion);

        // In split mode each non-empty text gets a trailing space, so texts from successive chunks
        // stay separated if they are joined.
        if (context.Split)
        {
            if (!String.IsNullOrEmpty(context.TranscribedText))
            {
                context.TranscribedText += " ";
            }
            if (!String.IsNullOrEmpty(context.CompletionText))
            {
                context.CompletionText += " ";
            }
        }
        // An empty transcription marks a whole recording as an error, but in split mode it only
        // yields an empty chunk.
        if (!context.Split && string.IsNullOrEmpty(result.Text))
        {
            context.SetStatus(PipelineContextStatus.Error);
        }

        return await next.Invoke(context);
    }

    /// <summary>
    /// Builds the completion request from the last hotkey activation. It returns null unless that
    /// action needs AI, the account supports AI, and an option other than empty or "default" is
    /// chosen.
    /// </summary>
    private TranscribeCompletionData? ResolveTranscribeCompletionData(PipelineContext context)
    {
        if (context.ActivationContext?.TryGetLastWithHotKey(out var item) != true)
        {
            return null;
        }

        if (!HotKeyRecord.Actions.IsAIRequired(item.Action) ||
            !_accountService.IsAISupported())
        {
            return null;
        }

        var optionId = item.HotKeyRecord.OptionId;
        if (String.IsNullOrEmpty(optionId) || optionId == "default")
        {
            return null;
        }

        // Built-in actions are searched first across all groups, so a custom action with the same
        // resolved id is never reached.
        var aiAction = _aiActionsProvider.GetActions()
            .SelectMany(x => x)
            .OfType<AIDefaultActionDefinition>()
            .FirstOrDefault(x => x.ResolveId() == optionId);
        if (aiAction != null)
        {
            return new TranscribeCompletionData(UIOptions.Instance.CultureName, null, aiAction.Id, aiAction.Param, null);
        }
        var customAction = _aiActionsProvider.GetCustom().FirstOrDefault(x => x.ResolveId() == optionId);
        if (customAction != null)
        {
            // A custom action sends its own prompt and model, where a built-in one sends its id
            // and parameter.
            return new TranscribeCompletionData(UIOptions.Instance.CultureName, customAction.Item.Prompt, null, null, customAction.Item.Model);
        }
        // An option id that matches neither list falls back to plain transcription.
        return null;
    }
}
