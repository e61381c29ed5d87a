/*
 * Drives the Account tab through the three AccountStates. Unauthorized asks for an e-mail,
 * SubmitAuthRequest waits for the mailed code, and Authorized shows the licence read from
 * AccountOptions. Sign-in finishes through IAccountService.AuthCompleted, which fires both for a
 * submitted code and for the mail link, so the switch to Authorized happens in OnAuthCompleted and
 * not in SubmitCodeAsync. The licence properties are computed from AccountOptions on each read, so
 * RaiseAccountChanged re-notifies them after anything that may change the account. Dispose
 * detaches the two service events that the constructor attaches.
 */
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Threading;
using NLog;
using ReactiveUI;
using VoiceHotKey.Lang;
using VoiceHotKey.Services;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.Utils;

namespace VoiceHotKey.UI.Account;

/// <summary>
/// Sign-in by e-mail (then the mailed code or the mail link), the licence fields, refresh, logout
/// and the subscription links. The licence itself is only read from AccountOptions.
/// </summary>
internal sealed class AccountViewModel : ReactiveObject, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IAccountService _accountService;
    private readonly IAppOptionsManager _appOptionsManager;
    private readonly NotificationService _notificationService;
    /// <summary>
    /// Set from AuthRequestAsync; SubmitCodeAsync pairs the entered code with it, so it must come
    /// from the latest e-mail submission.
    /// </summary>
    private Guid _authRequestUuid;
    private bool _isBusy;
    private bool _isRefreshing;
    private string? _email;
    private string? _code;
    private AccountStates _state;

    public AccountViewModel(IAccountService accountService, IAppOptionsManager appOptionsManager, NotificationService notificationService)
    {
        _accountService = accountService;
        _appOptionsManager = appOptionsManager;
        _notificationService = notificationService;

        // Prefills the e-mail from the stored user; it is null when no user is stored.
        _email = appOptionsManager.AccountOptions.Load().User?.Email;
        _state = accountService.IsAuthed ? AccountStates.Authorized : AccountStates.Unauthorized;

        // Both handlers are detached in Dispose; until then the services keep calling into this
        // instance.
        _accountService.AuthCompleted += OnAuthCompleted;
        _notificationService.LicenseErrorChanged += OnLicenseErrorChanged;

        SubmitEmailCommand = ReactiveCommand.CreateFromTask(() => RunBusyAsync(SubmitEmailAsync));
        SubmitCodeCommand = ReactiveCommand.CreateFromTask(() => RunBusyAsync(SubmitCodeAsync));
        // Only returns to the e-mail step; the old request uuid is replaced by the next e-mail
        // submission.
        CancelCommand = ReactiveCommand.Create(() => { State = AccountStates.Unauthorized; });
        // Not wrapped in RunBusyAsync: refresh has its own IsRefreshing flag and reports its own
        // errors.
        RefreshCommand = ReactiveCommand.CreateFromTask(RefreshMeAsync);
        LogoutCommand = ReactiveCommand.CreateFromTask(() => RunBusyAsync(LogoutAsync));
        BuySubscriptionCommand = ReactiveCommand.Create(() => BrowserUtils.OpenLink(_accountService.GetSubscribeLink()));
        ManageSubscriptionCommand = ReactiveCommand.Create(() => BrowserUtils.OpenLink(_accountService.GetManageSubscriptionLink()));
    }

    public ICommand SubmitEmailCommand { get; }
    public ICommand SubmitCodeCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand LogoutCommand { get; }
    public ICommand BuySubscriptionCommand { get; }
    public ICommand ManageSubscriptionCommand { get; }

    public bool IsBusy
    {
        get => _isBusy;
        private set => this.RaiseAndSetIfChanged(ref _isBusy, value);
    }

    public bool IsRefreshing
    {
        get => _isRefreshing;
        private set => this.RaiseAndSetIfChanged(ref _isRefreshing, value);
    }

    public AccountStates State
    {
        get => _state;
        private set => this.RaiseAndSetIfChanged(ref _state, value);
    }

    public string? Email
    {
        get => _email;
        set => this.RaiseAndSetIfChanged(ref _email, value);
    }

    public string? Code
    {
        get => _code;
        set => this.RaiseAndSetIfChanged(ref _code, value);
    }

    public string CodeWatermark => Resources.EnterCodeFromEmail;

    /// <summary>
    /// The licence message NotificationService got from the last licence error.
    /// </summary>
    public string? SubscriptionRequiredMessage => _notificationService.LicenseError;

    public bool IsSubscriptionRequired => SubscriptionRequiredMessage is not null;

    public bool CanBuySubscription => _accountService.CanBuySubscription;

    public bool CanManageSubscription => _accountService.CanManageSubscription;

    /// <summary>
    /// Loaded from AccountOptions on each access, so the licence properties below only update on
    /// screen when RaiseAccountChanged notifies the view.
    /// </summary>
    private UserLicenseDto? License => _appOptionsManager.AccountOptions.Load().License;

    public string? LicenseName => License?.Name;

    /// <summary>
    /// Converted to local time and formatted with the current culture's short date pattern; null
    /// when there is no licence or no expiration.
    /// </summary>
    public string? ValidBy => License?.ExpirationTimestamp?.ToLocalTime().ToString("d");

    public bool IsCancelled => License?.IsCancelled ?? false;

    public bool IsExpired => License?.IsExpired() ?? false;

    /// <summary>
    /// License! is safe to dereference here because IsExpired is true only when License is not
    /// null.
    /// </summary>
    public string? ExpiredMessage => !IsExpired ? null :
        License!.IsTrial() ? Resources.TrialLicenseExpired : Resources.LicenseExpiredErrorMessage;

    /// <summary>
    /// Reloads the user and licence from the backend, then shows what AccountOptions holds.
    /// </summary>
    public async Task RefreshMeAsync()
    {
        IsRefreshing = true;
        try
        {
            if (_accountService.IsAuthed)
            {
                // Task.Run moves MeAsync off the UI thread; when the user is not signed in nothing
                // is fetched, but the finally block still refreshes the properties.
                await Task.Run(_accountService.MeAsync);
            }
        }
        catch (Exception e)
        {
            _notificationService.Error(e);
        }
        finally
        {
            IsRefreshing = false;
            // Runs even on failure, so the view shows whatever AccountOptions now holds.
            RaiseAccountChanged();
        }
    }

    private async Task SubmitEmailAsync()
    {
        var email = Email?.Trim();
        // MailAddress.TryCreate rejects malformed input; for example "name@" fails here and the
        // state stays Unauthorized.
        if (string.IsNullOrEmpty(email) || !MailAddress.TryCreate(email, out _))
        {
            _notificationService.Error(Resources.InvalidEmailError);
            return;
        }

        // If the request throws, RunBusyAsync reports the error and the state does not move to the
        // code step.
        var response = await _accountService.AuthRequestAsync(email);
        _authRequestUuid = response.Uuid;
        // Clears any old code so the code step starts empty.
        Code = null;
        State = AccountStates.SubmitAuthRequest;
    }

    /// <summary>
    /// A right code raises AuthCompleted, which signs in; a wrong one throws the backend's error.
    /// </summary>
    private async Task SubmitCodeAsync()
    {
        // A null code is sent as an empty string and left for the backend to reject.
        await _accountService.SubmitCodeRequestAsync(_authRequestUuid, Code?.Trim() ?? string.Empty);
    }

    private async Task LogoutAsync()
    {
        await _accountService.LogoutAsync();
        Code = null;
        State = AccountStates.Unauthorized;
        RaiseAccountChanged();
    }

    /// <summary>
    /// Errors from the action are shown to the user and not rethrown, so the wrapped commands do
    /// not fault; IsBusy is reset in finally either way.
    /// </summary>
    private async Task RunBusyAsync(Func<Task> action)
    {
        IsBusy = true;
        try
        {
            await action();
        }
        catch (Exception e)
        {
            _notificationService.Error(e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Raised by a submitted code or by the link in the mail, possibly off the UI thread.
    /// </summary>
    private void OnAuthCompleted(object? sender, AuthResult result)
    {
        // Posted to the UI thread because the bound properties below must change there.
        Dispatcher.UIThread.Post(() =>
        {
            if (!result.IsSuccess)
            {
                Logger.Warn(result.Error, "sign-in failed");
                // The error is shown only while the view waits for a code; in the other states a
                // failed sign-in is just logged.
                if (State == AccountStates.SubmitAuthRequest && result.Error is not null)
                {
                    _notificationService.Error(result.Error);
                }

                return;
            }

            // A successful result is expected to carry a user.
            Email = result.User!.Email;
            Code = null;
            State = AccountStates.Authorized;
            RaiseAccountChanged();
        });
    }

    private void OnLicenseErrorChanged(object? sender, EventArgs e)
    {
        // Both properties derive from NotificationService.LicenseError, so both are re-notified.
        this.RaisePropertyChanged(nameof(SubscriptionRequiredMessage));
        this.RaisePropertyChanged(nameof(IsSubscriptionRequired));
    }

    private void RaiseAccountChanged()
    {
        // The stored e-mail wins when present; otherwise the one already shown is kept.
        if (_accountService.IsAuthed)
        {
            Email = _appOptionsManager.AccountOptions.Load().User?.Email ?? Email;
        }

        this.RaisePropertyChanged(nameof(LicenseName));
        this.RaisePropertyChanged(nameof(ValidBy));
        this.RaisePropertyChanged(nameof(IsCancelled));
        this.RaisePropertyChanged(nameof(IsExpired));
        this.RaisePropertyChanged(nameof(ExpiredMessage));
        this.RaisePropertyChanged(nameof(CanBuySubscription));
        this.RaisePropertyChanged(nameof(CanManageSubscription));
    }

    public void Dispose()
    {
        _accountService.AuthCompleted -= OnAuthCompleted;
        _notificationService.LicenseErrorChanged -= OnLicenseErrorChanged;
    }
}
