/*
 * Backs a window warning that an evaluation license expires soon: it computes the remaining whole
 * days once, and offers a command that opens the subscribe link and then raises SubscribeClicked.
 */
using System;
using System.Windows.Input;
using ReactiveUI;
using VoiceHotKey.Services;
using VoiceHotKey.Utils;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.UI.Evaluation
{
    class EvaluationLicenseExpireSoonWindowViewModel: ViewModelBase
    {
        public event EventHandler? SubscribeClicked;

        public EvaluationLicenseExpireSoonWindowViewModel(IAccountService accountService, VoiceHotKeyService.UserLicenseDto license)
        {
            // Throws if the license has no expiration timestamp; the value is negative once the
            // license has expired.
            var e = (license.ExpirationTimestamp!.Value - DateTime.UtcNow).TotalDays;
            // For example, 2.5 days rounds to 3 and 2.4 days rounds to 2.
            RemainingDays = (int)Math.Round(e, MidpointRounding.AwayFromZero);

            SubscribeCommand = ReactiveCommand.Create(
                () =>
                {
                    BrowserUtils.OpenLink(accountService.GetSubscribeLink());
                    SubscribeClicked?.Invoke(this, EventArgs.Empty);
                });
        }

        public int RemainingDays { get; }

        public ICommand SubscribeCommand { get; }
    }
}
