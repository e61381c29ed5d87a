/*
 * Runs one predefined AI action by sending the text to the backend as a completion request and
 * handing the completion, or the failure, to the caller's callbacks. The constructor copies the
 * id, name, parameter and visibility from the definition. Activate builds the request from the
 * text, the UI culture, the text language, the id and the parameter, and returns at once while the
 * request runs.
 */
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.Settings;
using VoiceHotKey.Utils;

namespace VoiceHotKey.UI.ActionSelection
{
    internal class AIServerDefaultActionViewModel : ActionViewModel
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly Definitions.AIDefaultActionDefinition _definition;
        private readonly AIServersManager _aiServersManager;
        private readonly VoiceHotKeyBackendClient _backendClient;
        private readonly IAppOptionsManager _appOptionsManager;

        public AIServerDefaultActionViewModel(
            Definitions.AIDefaultActionDefinition definition,
            AIServersManager aiServersManager,
            VoiceHotKeyBackendClient backendClient,
            IAppOptionsManager appOptionsManager)
        {
            _definition = definition;
            _aiServersManager = aiServersManager;
            _backendClient = backendClient;
            _appOptionsManager = appOptionsManager;

            Id = definition.Id;
            DisplayName = definition.Name;
            Param = definition.Param;
            IsVisible = definition.IsVisible;
        }

        public string Id { get; }

        public string? Param { get; init; }

        /// <summary>
        /// Joins id and parameter so that actions sharing an id stay distinct: Id "a" with Param
        /// "b" gives "a_b", and a null or empty Param gives just "a".
        /// </summary>
        public override string ResolveId() => string.IsNullOrEmpty(Param) ? Id : Id + "_" + Param;

        public override void Activate(string text, string textLang, Action<string> callback, Action<Exception> errorCallback)
        {
            Logger.Trace("AI predefined request name {name} Id {id} Text {text}", DisplayName, Id, text);

            var request = new CompletionRequest(
                text,
                UIOptions.Instance.CultureName,
                textLang,
                null,
                Id,
                Param,
                null);

            // No scheduler is passed to ContinueWith, so the callbacks are not marshalled to the
            // UI thread here; ActionSelectorViewModel moves its own updates onto the UI thread.
            _backendClient.CompleteAsync(_aiServersManager, request, Constants.CompletionTimeout)
                .ContinueWith(x =>
                {
                    if (x.Exception != null || x.IsCanceled)
                    {
                        // The fault arrives as an AggregateException wrapping the real error; a
                        // cancelled request, which has none, as a TaskCanceledException.
                        errorCallback.Invoke(x.Exception ?? (Exception)new TaskCanceledException(x));
                        return;
                    }

                    // Result is read only after the fault and cancel checks, so it cannot throw
                    // here.
                    callback.Invoke(x.Result.Completion);
                });
        }
    }
}
