/*
 * Decides whether a finished transcription should be reworked by an AI action, and if so gets the
 * new text. InvokeAsync passes the context on unchanged unless the last hot key activation needs
 * AI. It then checks the plan, ends the activation block and tries three routes in turn: a
 * translate context action, a preset option found by id, and the action selector window. Each
 * route waits on a TaskCompletionSource that a success callback, an error callback or the window's
 * Closed event completes. The static _canShow flag is shared by every instance and keeps a second
 * window from opening while one is shown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using NLog;
using VoiceHotKey.Activation;
using VoiceHotKey.Exceptions;
using VoiceHotKey.Platforms;
using VoiceHotKey.Services;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.Settings;
using VoiceHotKey.UI.ActionSelection;
using VoiceHotKey.UI.ActionSelection.Definitions;
using VoiceHotKey.Utils;

namespace VoiceHotKey.Pipelines.Middlewares
{
    internal class ActionSelectorMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger(); 
        private readonly IAppOptionsManager _appOptionsManager;
        private readonly IPlatform _platform;
        private readonly AIServersManager _aiServersManager;
        private readonly VoiceHotKeyBackendClient _backendClient;
        private readonly IAccountService _accountService;
        private readonly AIModelsManager _aiModelsManager;
        private readonly AIActionsProvider _aiActionsProvider;

        // Don't open window if it already opened
        private static bool _canShow = true;
        public ActionSelectorMiddleware(IAppOptionsManager appOptionsManager, IPlatform platform, AIServersManager aiServersManager, VoiceHotKeyBackendClient backendClient, IAccountService accountService, AIModelsManager aiModelsManager, AIActionsProvider aiActionsProvider)
        {
            _appOptionsManager = appOptionsManager;
            _platform = platform;
            _aiServersManager = aiServersManager;
            _backendClient = backendClient;
            _accountService = accountService;
            _aiModelsManager = aiModelsManager;
            _aiActionsProvider = aiActionsProvider;
        }

        /// <summary>
        /// Every branch ends by awaiting next, so later middlewares always run. This method only
        /// changes FinalText, the status or the error on the context.
        /// </summary>
        public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            // Passes through when the context has already failed or been cancelled, a selector
            // window is open, there is no text to work on, or there is no activation context.
            if (context.IsCancelledOrError() || !_canShow || string.IsNullOrWhiteSpace(context.FinalText) || context.ActivationContext == null)
            {
                return await next(context);
            }

            if (!string.IsNullOrWhiteSpace(context.CompletionText))
            {
                return await next(context);
            }

            // Only the last activation that carries a hot key decides the action. Without one
            // there is nothing to choose, so the text passes through as transcribed.
            if (!context.ActivationContext.TryGetLastWithHotKey(out var item))
            {
                return await next(context);
            }
            
            if (!HotKeyRecord.Actions.IsAIRequired(item.Action))
            {
                return await next(context);
            }

            // The plan is checked only after the hot key is known to need AI, so users without AI
            // see the upgrade error only for AI hot keys. The error travels with the context to
            // the next middlewares rather than being thrown.
            if (!_accountService.IsAISupported())
            {
                context.SetError(UpgradePlanApiException.Create(VoiceHotKey.Lang.Resources.YourPlanDoesntSupportAI));
                return await next(context);
            }

            // The status goes back to Idle while the user chooses. The option and translate routes
            // switch it to AI only while a request runs.
            context.SetStatus(PipelineContextStatus.Idle);
            
            // Before hiding keyboard cursor store it because it'll change
            var lastPosition = _platform.GetKeyboardCursorPosition();

            // Disposes the token that DisableActivationMiddleware stored under this key, ending
            // its activation block before any action or window runs.
            context.DisposeToken("DisableActivation");
            Logger.Trace("Show action selector window");

            // A translate context action on the hot key overrides both OptionId and the window.
            if (await TryHandleTranslateContextActionAsync(context, item.HotKeyRecord))
            {
                return await next(context);
            }

            // The option route and the window route share this source, but only one of them runs
            // per call, so it is completed once.
            var tcs = new TaskCompletionSource();
            // The view model is built before the OptionId branch because that branch looks up its
            // actions in viewModel.Rows.
            var viewModel = new ActionSelectorViewModel(_aiActionsProvider, _appOptionsManager, _aiServersManager, _aiModelsManager, _backendClient)
            {
                FinalText = context.FinalText,
                TextLang = context.TranscribedLang
            };


            // If hot key has option id then select it and activate
            if (!string.IsNullOrEmpty(item.HotKeyRecord.OptionId) && item.HotKeyRecord.OptionId != "default")
            {
                Logger.Trace("Use action: {action}", item.HotKeyRecord.OptionId);
                // Flattens all rows and takes the first item whose ResolveId equals OptionId. If
                // two items resolve to the same id, the one in the earlier row is used.
                var option = viewModel.Rows.SelectMany(x => x.Items).FirstOrDefault(x => x.ResolveId() == item.HotKeyRecord.OptionId);

                if (option != null)
                {
                    context.SetStatus(PipelineContextStatus.AI);
                    // Both callbacks complete tcs, so the await below ends on success or failure.
                    // On success the action's output replaces FinalText; on failure the exception
                    // is set on the context.
                    option.Activate(context.FinalText, context.TranscribedLang, t =>
                    {
                        context.FinalText = t;
                        tcs.SetResult();
                    }, ex =>
                    {
                        context.SetError(ex);
                        tcs.SetResult();
                    });
                    await tcs.Task;
                    context.SetStatus(PipelineContextStatus.Idle);
                    return await next(context);
                }

                // An OptionId with no matching item falls through to the interactive window.
                Logger.Trace("Action not found, so let's show dialog as usual");
            }
            
            // The AI options are loaded before entering the UI thread so that the CursorPosition
            // setting can be read inside it.
            var options = await _appOptionsManager.AI.LoadAsync();
            
            // Dispatcher.Invoke returns once the window is shown, not when it closes. The await on
            // tcs further down is what waits for the user.
            Dispatcher.UIThread.Invoke(() =>
            {
                var selectorView = new ActionSelectorView()
                {
                    DataContext = viewModel,
                    PlatformWindow = context.PlatformWindow,
                };
                // The stored cursor position is applied only when the CursorPosition option is on
                // and the platform lookup reported success.
                if (options.CursorPosition && lastPosition != null && lastPosition.Success)
                {
                    selectorView.KeyboardCursorPosition = lastPosition;
                }

                // Closing the window is the only thing that completes tcs on this route and resets
                // _canShow for the next activation.
                selectorView.Closed += (_, _) =>
                {
                    _canShow = true;
                    tcs.SetResult();
                };

                selectorView.Show();
                _canShow = false;
            });

            await tcs.Task;

            // After the window closes, an error in the view model takes precedence. Otherwise the
            // view model's FinalText replaces the context text.
            if (viewModel.Error != null)
            {
                context.SetError(viewModel.Error);
            }
            else
            {
                context.FinalText = viewModel.FinalText;
                Logger.Trace("Action selector window closed");
            }
            
            return await next(context);
        }

        /// <summary>
        /// Returns false with no side effects unless ContextOptionId is exactly "translate" and
        /// ContextOptionParam is non-empty. Otherwise it builds a default action definition from
        /// that id and parameter and runs it on FinalText. It returns true whether the action
        /// succeeded or set an error, so the caller skips the other routes either way.
        /// </summary>
        private async Task<bool> TryHandleTranslateContextActionAsync(PipelineContext context, HotKeyRecord hotKeyRecord)
        {
            var actionId = hotKeyRecord.ContextOptionId;
            var param = hotKeyRecord.ContextOptionParam;
            if (actionId != "translate" || string.IsNullOrEmpty(param))
            {
                return false;
            }

            Logger.Trace("Use context action: {action} {param}", actionId, param);
            var tcs = new TaskCompletionSource();
            
            var action = new AIServerDefaultActionViewModel(new AIDefaultActionDefinition(null, actionId, actionId, param, true), _aiServersManager, _backendClient, _appOptionsManager);
            context.SetStatus(PipelineContextStatus.AI);
            action.Activate(context.FinalText, context.TranscribedLang, t =>
            {
                context.FinalText = t;
                tcs.SetResult();
            }, ex =>
            {
                context.SetError(ex);
                tcs.SetResult();
            });
            await tcs.Task;
            context.SetStatus(PipelineContextStatus.Idle);

            return true;
        }
    }
}
