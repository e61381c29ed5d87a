/*
 * Backs the About tab with three commands: opening the website, checking for updates through
 * IUpdatesManagement, and sending a problem report through ProblemReportService. Each command
 * reports its outcome through status properties the view reads: UpdatesStatus for the update
 * check, and ReportStatus with IsReportError for the report. Both are cleared before the work
 * starts, so an old message does not stay on screen during a new attempt. Failures are logged and
 * turned into localized messages; they do not escape the command.
 */
using System.Reactive;
using NLog;
using ReactiveUI;
using VoiceHotKey.Lang;
using VoiceHotKey.Services;
using VoiceHotKey.Utils;

namespace VoiceHotKey.UI.About;

/// <summary>
/// The About tab: the version, the update check, the website link and the problem report form.
/// </summary>
internal sealed class AboutViewModel : ReactiveObject
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// The product's site, the host the subscription pages live on.
    /// </summary>
    public const string WebsiteUrl = "https://api.dictation-app.example";

    private readonly IUpdatesManagement _updatesManagement;
    private readonly ProblemReportService _problemReportService;
    private string? _updatesStatus;
    private string _reportText = string.Empty;
    private string _reportPhone = string.Empty;
    private string? _reportStatus;
    private bool _isReportError;

    public AboutViewModel(IUpdatesManagement updatesManagement, ProblemReportService problemReportService)
    {
        _updatesManagement = updatesManagement;
        _problemReportService = problemReportService;

        // Has no can-execute condition, so the link opens on every execution.
        OpenWebsiteCommand = ReactiveCommand.Create(() => BrowserUtils.OpenLink(WebsiteUrl));
        // A ReactiveCommand built with CreateFromTask cannot execute while a run is in flight, so
        // a second click during a check or a send is ignored.
        CheckForUpdatesCommand = ReactiveCommand.CreateFromTask(CheckForUpdatesAsync);
        SendReportCommand = ReactiveCommand.CreateFromTask(SendReportAsync);
    }

    /// <summary>
    /// Read on each binding request; no change notification is ever raised for it.
    /// </summary>
    public string Version => _updatesManagement.GetFormattedVersion();

    public string Website => WebsiteUrl;

    public ReactiveCommand<Unit, Unit> OpenWebsiteCommand { get; }

    public ReactiveCommand<Unit, Unit> CheckForUpdatesCommand { get; }

    public ReactiveCommand<Unit, Unit> SendReportCommand { get; }

    public string? UpdatesStatus
    {
        get => _updatesStatus;
        private set => this.RaiseAndSetIfChanged(ref _updatesStatus, value);
    }

    public string ReportText
    {
        get => _reportText;
        set => this.RaiseAndSetIfChanged(ref _reportText, value);
    }

    public string ReportPhone
    {
        get => _reportPhone;
        set => this.RaiseAndSetIfChanged(ref _reportPhone, value);
    }

    public string? ReportStatus
    {
        get => _reportStatus;
        private set => this.RaiseAndSetIfChanged(ref _reportStatus, value);
    }

    public bool IsReportError
    {
        get => _isReportError;
        private set => this.RaiseAndSetIfChanged(ref _isReportError, value);
    }

    /// <summary>
    /// Downloads an update when there is one and restarts into it; otherwise says the version is up
    /// to date.
    /// </summary>
    private async Task CheckForUpdatesAsync()
    {
        // Cleared first so the previous result disappears while the check runs.
        UpdatesStatus = null;
        try
        {
            if (await _updatesManagement.DownloadUpdatesAsync())
            {
                // A successful download leads straight to the restart, so no status is set on this
                // path.
                _updatesManagement.ApplyUpdatesAndRestart();
                return;
            }

            UpdatesStatus = Resources.VersionUpToDate;
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to check for updates");
            UpdatesStatus = Resources.FailedToCheckForUpdates;
        }
    }

    private async Task SendReportAsync()
    {
        // The text is checked before the phone, so when both are empty only the text message
        // shows.
        if (string.IsNullOrWhiteSpace(ReportText))
        {
            SetReportStatus(Resources.PleaseSpecifyReportText, true);
            return;
        }

        if (string.IsNullOrWhiteSpace(ReportPhone))
        {
            SetReportStatus(Resources.PleaseSpecifyReportPhone, true);
            return;
        }

        // Clears any earlier validation or result message before sending.
        SetReportStatus(null, false);
        try
        {
            // The values are sent trimmed, but the bound properties keep what the user typed.
            await _problemReportService.SendAsync(ReportText.Trim(), ReportPhone.Trim());
            // Only the text is reset after success, so the phone stays filled for the next report.
            ReportText = string.Empty;
            SetReportStatus(Resources.ReportWasSent, false);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to send the problem report");
            SetReportStatus(Resources.SomethingWentWrongTryAgain, true);
        }
    }

    /// <summary>
    /// The message and the error flag are always set together, so the view's error styling matches
    /// the current message.
    /// </summary>
    private void SetReportStatus(string? status, bool isError)
    {
        ReportStatus = status;
        IsReportError = isError;
    }
}
