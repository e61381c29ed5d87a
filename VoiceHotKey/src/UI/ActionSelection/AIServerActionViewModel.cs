/*
 * Sends the spoken text to an AI backend with the item's prompt and model, and hands the
 * completion to a callback. The constructor stores the item and its services and takes the display
 * name from the item. Activate clears the model cache, builds a request with the UI culture and
 * the text's language, and starts the backend call with a fixed timeout.
 */
using System;
using System.Threading.Tasks;
using NLog;
using VoiceHotKey.Settings;
using VoiceHotKey.Services.VoiceHotKeyService;

namespace VoiceHotKey.UI.ActionSelection;

internal class AIServerActionViewModel : ActionViewModel
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly AIItemDto _aiItemDto;
    private readonly AIModelsManager _aiModelsManager;
    private readonly AIServersManager _aiServersManager;
    private readonly VoiceHotKeyBackendClient _backendClient;

    private readonly IAppOptionsManager _appOptionsManager;

    public AIServerActionViewModel(
        AIItemDto aiItemDto,
        AIModelsManager aiModelsManager,
        AIServersManager aiServersManager,
        VoiceHotKeyBackendClient backendClient,
        IAppOptionsManager appOptionsManager)
    {
        _aiItemDto = aiItemDto;
        _aiModelsManager = aiModelsManager;
        _aiServersManager = aiServersManager;
        _backendClient = backendClient;
        _appOptionsManager = appOptionsManager;
        DisplayName = aiItemDto.Name;
    }

    public override string ResolveId()
    {
        return _aiItemDto.Id;
    }

    public override void Activate(string text, string textLang, Action<string> callback, Action<Exception> errorCallback)
    {
        _aiModelsManager.InvalidateModels();

        // The trace entry holds the full prompt and the user's text, not just the item's name.
        Logger.Trace("AI request name {name} Model {model} Prompt {prompt} Text {text}",
            _aiItemDto.Name,
            _aiItemDto.Model,
            _aiItemDto.Prompt,
            text);

        // The UI culture name comes before textLang, the language of the dictated text, so
        // swapping them would mix up the two languages; both null arguments stay unset.
        var request = new CompletionRequest(
            text,
            UIOptions.Instance.CultureName,
            textLang,
            _aiItemDto.Prompt,
            null,
            null,
            _aiItemDto.Model);

        // Activate does not wait for this task and returns at once, so the caller learns the
        // outcome only through callback or errorCallback.
        _backendClient.CompleteAsync(_aiServersManager, request, Constants.CompletionTimeout)
            .ContinueWith(
                x =>
                {
                    // Exception and IsCanceled are checked before Result because reading Result on
                    // a faulted or cancelled task throws. errorCallback gets the AggregateException
                    // wrapping the backend failure, or a TaskCanceledException.
                    if (x.Exception != null || x.IsCanceled)
                    {
                        errorCallback(x.Exception ?? (Exception)new TaskCanceledException(x));
                        return;
                    }

                    // Only the Completion string is passed on, and an empty completion is
                    // forwarded unchanged.
                    callback(x.Result.Completion);
                }
            );
    }
}
