/*
 * Keeps the account session current and runs the email sign-in flow against the backend client. An
 * hourly timer calls RefreshTokenInternalAsync, which asks for a non-registered session when no
 * user is stored and otherwise calls MeAsync; the constructor makes one MeAsync call, and only
 * when a user is stored. The license and user properties call AccountOptions.Load() on every read,
 * so they report whatever the stored options hold at that moment. AuthRequestAsync starts a
 * background wait tracked by _waitRequestCancellationTokenSource, and that wait or a successful
 * SubmitCodeRequestAsync raises AuthCompleted.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace VoiceHotKey.Services;

internal class AccountService : IAccountService, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly VoiceHotKeyService.VoiceHotKeyBackendClient _backendClient;
    private readonly IAppOptionsManager _appOptionsManager;

    /// <summary>
    /// The interval is 3,600,000 ms, and Elapsed repeats because AutoReset defaults to true.
    /// </summary>
    private readonly System.Timers.Timer _timer;

    /// <summary>
    /// Source for the one pending auth wait; AuthRequestAsync sets it and CancelWaiting takes it
    /// back to null.
    /// </summary>
    private CancellationTokenSource? _waitRequestCancellationTokenSource;

    public AccountService(VoiceHotKeyService.VoiceHotKeyBackendClient backendClient, IAppOptionsManager appOptionsManager)
    {
        _backendClient = backendClient;
        _appOptionsManager = appOptionsManager;

        _timer = new System.Timers.Timer(TimeSpan.FromHours(1).TotalMilliseconds);
        _timer.Elapsed += TimerOnElapsed;
        _timer.Start();

        // Runs off the constructor's thread so construction does not wait on the network; this
        // path returns without contacting the backend when no user is stored.
        Task.Run(async () => { await RefreshTokenInternalForAuthedAsync(); });
    }

    /// <summary>
    /// The handler is async void because the Elapsed signature requires it;
    /// RefreshTokenInternalAsync catches its own exceptions, so none escape here.
    /// </summary>
    private async void TimerOnElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        await RefreshTokenInternalAsync();
    }

    private async Task RefreshTokenInternalForAuthedAsync()
    {
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(25));
            if (!IsAuthed)
            {
                return;
            }
            await _backendClient.MeAsync(cts.Token);
        }
        catch
        {
            // failures are ignored, the timer tries again later
        }
    }

    private async Task RefreshTokenInternalAsync()
    {
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(25));
            // Without a stored user, the timer path obtains a non-registered session instead of
            // calling MeAsync.
            if (!IsAuthed)
            {
                await _backendClient.AuthNonRegisteredAsync(cts.Token);
                return;
            }
            await _backendClient.MeAsync(cts.Token);
        }
        catch
        {
            // failures are ignored, the timer tries again later
        }
    }

    public bool IsTrial =>
        _appOptionsManager.AccountOptions.Load().License?.IsTrial() ?? false;

    public bool IsExpired =>
        _appOptionsManager.AccountOptions.Load().License?.IsExpired() ?? false;

    public bool IsAuthed =>
        _appOptionsManager.AccountOptions.Load().User != null;

    /// <summary>
    /// True when either license flag is set; a missing license or a null CanPurchaseSubscription
    /// counts as false.
    /// </summary>
    public bool CanBuySubscription
    {
        get
        {
            var license = _appOptionsManager.AccountOptions.Load().License;
            if (license == null)
            {
                return false;
            }

            if (license.CanBuySubscription)
            {
                return true;
            }

            if (license.CanPurchaseSubscription ?? false)
            {
                return true;
            }

            return false;
        }
    }

    public bool CanManageSubscription =>
        _appOptionsManager.AccountOptions.Load().License?.CanManageSubscription ?? false;

    public bool AllowVideo => _appOptionsManager.AccountOptions.Load().License?.AllowVideo ?? false;

    public async Task<VoiceHotKeyService.UserResponse> SubmitCodeRequestAsync(Guid uuid, string code)
    {
        // The default token puts no time limit on this call. If it throws, the pending wait keeps
        // running and no event is raised.
        var userResponse = await _backendClient.SubmitCodeRequestAsync(uuid, code, default);
        CancelWaiting();

        RaiseAuthCompleted(new AuthResult(userResponse.User, userResponse.License, null));

        return userResponse;
    }

    public string GetSubscribeLink()
    {
        // Falls back to "en" when no interface culture is set; the timestamp is UTC ticks, in
        // 100-nanosecond units.
        var localeFromOptions = Settings.UIOptions.Instance.CultureName ?? "en";
        var timestamp = DateTime.UtcNow.Ticks;
        var baseUrl = VoiceHotKeyService.VoiceHotKeyBackendClient.VoiceHotKeyBackendBaseAddress;
        var token = _appOptionsManager.AccountOptions.Load().Token;
        return $"{baseUrl}/subscription/plans?locale={localeFromOptions}&timestamp={timestamp}&token={token}";
    }

    public string GetManageSubscriptionLink()
    {
        var localeFromOptions = Settings.UIOptions.Instance.CultureName ?? "en";
        var timestamp = DateTime.UtcNow.Ticks;
        var baseUrl = VoiceHotKeyService.VoiceHotKeyBackendClient.VoiceHotKeyBackendBaseAddress;
        var token = _appOptionsManager.AccountOptions.Load().Token;
        return $"{baseUrl}/subscription/plans?locale={localeFromOptions}&timestamp={timestamp}&token={token}";
    }

    public bool IsAISupported()
    {
        var license = _appOptionsManager.AccountOptions.Load().License;
        if (license == null)
        {
            return false;
        }

        return license.ResolveCanAI();
    }

    public async Task<VoiceHotKeyService.AuthRequestResponse> AuthRequestAsync(string email)
    {
        // If this throws, an earlier wait stays active; otherwise the old wait is cancelled before
        // the new source replaces it.
        var request = await _backendClient.AuthRequestAsync(email, default);
        CancelWaiting();

        var cts = new CancellationTokenSource(TimeSpan.FromHours(1));
        _waitRequestCancellationTokenSource = cts;
        // Not awaited: the request is returned at once while the wait goes on, and it is given up
        // after one hour.
        WaitForAuth(request, cts.Token);

        return request;
    }

    private void WaitForAuth(VoiceHotKeyService.AuthRequestResponse request,
        CancellationToken token)
    {
        // CancellationToken.None makes the continuation run in every outcome. A cancelled wait
        // raises nothing, and a faulted one raises an AuthResult with Error set and no user, so
        // IsSuccess is false.
        _backendClient.WaitRequestAsync(request.Uuid, token).ContinueWith(r =>
        {
            if (r.IsCanceled)
            {
                return;
            }

            if (r.Exception != null)
            {
                Logger.Error(r.Exception, "error on waiting for auth");
                RaiseAuthCompleted(new AuthResult(null, null, r.Exception));

                return;
            }

            RaiseAuthCompleted(new AuthResult(r.Result.User, r.Result.License, null));
        }, CancellationToken.None);
    }

    private void CancelWaiting()
    {
        // Because the field is cleared before cancelling, a second call finds null and does
        // nothing.
        var cts = _waitRequestCancellationTokenSource;
        _waitRequestCancellationTokenSource = null;
        if (cts != null && !cts.IsCancellationRequested) cts.Cancel();
    }

    public event EventHandler<AuthResult>? AuthCompleted;

    private void RaiseAuthCompleted(AuthResult authResult)
    {
        // Handlers run on the thread that raised the event: the wait's continuation or the caller
        // of SubmitCodeRequestAsync.
        AuthCompleted?.Invoke(this, authResult);
    }

    public async Task LogoutAsync()
    {
        await _backendClient.LogoutAsync();
        // Logout is followed by a refresh: a non-registered session if no user is stored
        // afterwards, otherwise a MeAsync call.
        await RefreshTokenInternalAsync();
    }

    public async Task<VoiceHotKeyService.UserResponse> MeAsync()
    {
        return await _backendClient.MeAsync(default);
    }

    public void Dispose()
    {
        _timer.Dispose();
        _waitRequestCancellationTokenSource?.Dispose();
    }
}
