/*
 * Prepares the trial-expiry window: the whole days left on the license, whether the account is
 * authenticated, and a subscribe command.
 */
using System;
using System.Windows.Input;
using ReactiveUI;
using VoiceHotKey.Services;
using VoiceHotKey.Utils;

namespace VoiceHotKey.UI.Trial;

using VoiceHotKey.Services.VoiceHotKeyService;

internal class TrialLicenseExpireSoonWindowViewModel : ReactiveObject
{
    public TrialLicenseExpireSoonWindowViewModel(IAccountService accountService, UserLicenseDto license)
    {
        var e = license.ExpirationTimestamp!.Value - DateTime.UtcNow;
        // Days are rounded half away from zero: 2.5 days left gives 3, and -0.5 gives -1, which
        // makes IsOver true. ExpirationTimestamp must be set, or Value throws.
        RemainingDays = (int) Math.Round(e.TotalDays, MidpointRounding.AwayFromZero);
        IsAuthed = accountService.IsAuthed;
        SubscribeCommand = ReactiveCommand.Create(() =>
        {
            // Unauthenticated users are sent to the email field on the main tab instead of the
            // subscribe link. IsAuthed is read once, at construction.
            if (!IsAuthed)
            {
                SubscribeClicked?.Invoke(this, EventArgs.Empty);
                ViewModels.ApplicationViewModel.Show(ViewModels.MainWindowTabs.Main).FocusEmail();
                return;
            }

            BrowserUtils.OpenLink(accountService.GetSubscribeLink());
            SubscribeClicked?.Invoke(this, EventArgs.Empty);
        });
    }

    public bool IsAuthed { get; }
    public int RemainingDays { get; }
    public bool IsOver => RemainingDays < 0;
    public event EventHandler? SubscribeClicked;
    public ICommand SubscribeCommand { get; }
}
