/*
 * After a successful pipeline run, starts a check for a trial-expiry reminder without awaiting it,
 * and any failure is logged by the continuation. ShowTrialLicenseExpireSoonDialog shows the window
 * only for a trial license that will expire within seven days, and at most once per day. That
 * limit is tracked by TrialLicenseExpireSoonTimestamp, which is saved in the account options
 * before the window opens. The window is built on the UI thread and closes itself when the view
 * model raises SubscribeClicked.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using NLog;
using VoiceHotKey.Services;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.UI.Trial;
using VoiceHotKey.Utils;

namespace VoiceHotKey.Pipelines.Middlewares
{
    /// <summary>
    /// Shows window in 7 days before Trial license expired
    /// </summary>
    internal class ShowTrialLicenseExpireSoonMiddleware : IPipelineMiddleware<PipelineContext>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IAppOptionsManager _appOptionsManager;
        private readonly IAccountService _accountService;

        public ShowTrialLicenseExpireSoonMiddleware(IAppOptionsManager appOptionsManager, IAccountService accountService)
        {
            _appOptionsManager = appOptionsManager;
            _accountService = accountService;
        }

        public async Task<PipelineContext> InvokeAsync(PipelineContext context, PipelineDelegate<PipelineContext> next)
        {
            var nextResult = await next(context);
            // The result returned by next is checked, so failures in any inner middleware suppress
            // the reminder.
            if (nextResult.IsCancelledOrError())
            {
                return nextResult;
            }

            ShowTrialLicenseExpireSoonDialog().ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    Logger.Error(t.Exception, "failed to show expire soon dialog");
                }
            });
            
            return nextResult;
        }

        /// <summary>
        /// Each skip condition returns early without touching the UI. Exceptions while loading or
        /// saving the options are logged and swallowed here, so the caller's continuation only sees
        /// failures from the UI part.
        /// </summary>
        public async Task ShowTrialLicenseExpireSoonDialog()
        {
            UserLicenseDto license;
            try
            {
                var accOptions = await _appOptionsManager.AccountOptions.LoadAsync();
                license = accOptions.License;
                if (license == null)
                {
                    return;
                }

                if (!license.IsTrial())
                {
                    return;
                }

                if (!license.WillExpireIn(TimeSpan.FromDays(7)))
                {
                    return;
                }

                var now = DateTime.UtcNow;
                if (accOptions.TrialLicenseExpireSoonTimestamp != null)
                {
                    // For example, a reminder shown at 10:00 and a run at 20:00 the same day is 10
                    // hours apart, less than one day, so it is skipped. A run at 11:00 the next
                    // day is 25 hours later and shows the reminder again.
                    if ((now - accOptions.TrialLicenseExpireSoonTimestamp) < TimeSpan.FromDays(1))
                    {
                        return;
                    }
                }

                // The timestamp is saved before the window is shown, so a failure to show it still
                // counts as that day's reminder.
                accOptions.TrialLicenseExpireSoonTimestamp = now;
                await _appOptionsManager.AccountOptions.SaveAsync();
            }
            catch (Exception e)
            {
                Logger.Error(e, "failed to show trial license expire soon dialog");
                return;
            }

            Dispatcher.UIThread.Invoke(() =>
            {
                var viewModel = new TrialLicenseExpireSoonWindowViewModel(_accountService, license);
                var trialLicenseExpireSoonWindow = new TrialLicenseExpireSoonWindowView()
                {
                    DataContext = viewModel
                };

                EventHandler subscribeClickedHandler = (sender, e) =>
                {
                    try
                    {
                        // Exceptions from Close are ignored so a failing close can't break the
                        // SubscribeClicked handler.
                        trialLicenseExpireSoonWindow.Close();
                    }
                    catch
                    {
                        // ignore
                    }
                };

                viewModel.SubscribeClicked += subscribeClickedHandler;

                // Unsubscribing on Closing drops the view model's reference to the handler, and
                // through it to the window.
                trialLicenseExpireSoonWindow.Closing += (c, d) =>
                {
                    viewModel.SubscribeClicked -= subscribeClickedHandler;
                };

                var mw = AvaloniaUtils.GetMainWindowOrDefault();
                if (mw != null)
                {
                    // Opens as a dialog owned by the main window when one exists. The task
                    // ShowDialog returns isn't awaited, so Invoke returns once the window is open.
                    trialLicenseExpireSoonWindow.ShowDialog(mw);
                }
                else
                {
                    trialLicenseExpireSoonWindow.Show();
                }
            });
        }
    }
}
