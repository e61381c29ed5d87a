using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using VoiceHotKey.Exceptions;
using VoiceHotKey.Lang;
using VoiceHotKey.Services;
using VoiceHotKey.UI;
using VoiceHotKey.UI.Notifications;
using VoiceHotKey.UI.Plan;
using VoiceHotKey.Utils;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey;

/// <summary>
/// Shows messages, questions, the reminder and licence notices. Callers may be on any thread; the
/// windows are always made on the UI thread.
/// </summary>
public sealed class NotificationService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private static readonly TimeSpan PopupDuration = TimeSpan.FromSeconds(2);

    private readonly IServiceProvider _serviceProvider;
    private RemindWindow? _remindWindow;

    public NotificationService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// The licence message the Account tab shows; null when there is none.
    /// </summary>
    public string? LicenseError { get; private set; }

    /// <summary>
    /// Raised on the UI thread when LicenseError changes.
    /// </summary>
    public event EventHandler? LicenseErrorChanged;

    public void Error(Exception exception, string? message = null)
    {
        Logger.Error(exception, message);
        Error(message ?? exception.Message);
    }

    public void Error(string message)
    {
        Dispatcher.UIThread.Post(() => new NotificationWindow(Resources.Error, message, "Error", false).Show());
    }

    public void Info(string message)
    {
        Dispatcher.UIThread.Post(() => new NotificationWindow(Resources.Info, message, null, false).Show());
    }

    /// <summary>
    /// A short toast without buttons that closes by itself or on a tap.
    /// </summary>
    public void Popup(string message)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var window = new NotificationWindow(Resources.Info, message, null, null);
            window.Show();
            DispatcherTimer.RunOnce(window.Close, PopupDuration);
        });
    }

    /// <summary>
    /// Asks a yes/no question; closing the window counts as No.
    /// </summary>
    public async Task<bool> Confirm(string message)
    {
        var closed = new TaskCompletionSource<bool>();
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            var window = new NotificationWindow(Resources.Confirmation, message, null, true);
            window.Closed += (_, _) => closed.TrySetResult(window.Confirmed);
            if (AvaloniaUtils.GetMainWindowOrDefault() is { } owner)
            {
                window.ShowDialog(owner);
            }
            else
            {
                window.Show();
            }
        });

        return await closed.Task;
    }

    public void Remind()
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (_remindWindow is not null)
            {
                return;
            }

            var remindWindow = new RemindWindow();
            remindWindow.Closed += (_, _) => _remindWindow = null;
            _remindWindow = remindWindow;
            remindWindow.Show();
        });
    }

    public void CloseRemind()
    {
        Dispatcher.UIThread.Post(() => _remindWindow?.Close());
    }

    /// <summary>
    /// Puts the licence message on the Account tab and opens the main window there.
    /// </summary>
    public void ShowLicenseError(LicenseApiException exception)
    {
        Logger.Warn(exception, "license error");
        var message = exception switch
        {
            TrialEndApiException => Resources.TrialEndErrorMessage,
            LicenseExpiredApiException => Resources.LicenseExpiredErrorMessage,
            _ => exception.Message
        };
        Dispatcher.UIThread.Post(() =>
        {
            SetLicenseError(message);
            ApplicationViewModel.Show(MainWindowTabs.Main);
        });
    }

    public void ClearLicenseError()
    {
        Dispatcher.UIThread.Post(() => SetLicenseError(null));
    }

    public void ShowUpgradePlanDialog(UpgradePlanApiException exception)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var viewModel = new UpgradePlanWindowViewModel(_serviceProvider.GetRequiredService<IAccountService>())
            {
                ErrorMessage = exception.Message
            };
            var window = new UpgradePlanWindowView { DataContext = viewModel };
            viewModel.UpgradePlanClicked += (_, _) => window.Close();
            window.Show();
        });
    }

    private void SetLicenseError(string? message)
    {
        if (LicenseError == message)
        {
            return;
        }

        LicenseError = message;
        LicenseErrorChanged?.Invoke(this, EventArgs.Empty);
    }
}
