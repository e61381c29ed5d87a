/*
 * Pipeline step that, when a focus-triggered refresh is pending or the account has expired, adds a
 * background task to the context that refreshes user info. It then passes control on without
 * waiting for that task. An authenticated account gets a fast profile fetch. Otherwise a
 * non-registered auth runs through a client created without policy. Failures are only logged, and
 * the pending-refresh flag is cleared only on success.
 */
using NLog;
using VoiceHotKey.Services;
using VoiceHotKey.Services.VoiceHotKeyService;

namespace VoiceHotKey.Pipelines.Middlewares;

internal class StartRefreshMeMiddleware : IPipelineMiddleware<PipelineContext>
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly VoiceHotKeyBackendClient _backendClient;
    private readonly IAccountService _accountService;

    public StartRefreshMeMiddleware(VoiceHotKeyBackendClient backendClient, IAccountService accountService)
    {
        _backendClient = backendClient;
        _accountService = accountService;
    }

    public Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
    {
        if (Global.RefreshOnFocus || _accountService.IsExpired)
        {
            // The task starts here and is stored on the context under a name. This method returns
            // the next step's task without awaiting it, so the refresh runs alongside the rest of
            // the pipeline.
            context.AddTask("RefreshMe", RefreshMeTask());
        }

        return next.Invoke(context);
    }

    private async Task RefreshMeTask()
    {
        try
        {
            if (_accountService.IsAuthed)
            {
                await _backendClient.FastMeAsync();
            }
            else
            {
                await _backendClient.AuthNonRegisteredAsync(_backendClient.CreateNoPolicyClient());
            }

            Logger.Debug("RefreshMe Success");
            // The flag is cleared only after a successful call, so a failure leaves it set and the
            // next invocation adds the task again.
            Global.RefreshOnFocus = false;
        }
        catch (Exception e)
        {
            Logger.Error(e, "failed to refresh user info");
        }
    }
}
