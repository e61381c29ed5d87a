/*
 * Runs the whole program through RunningProgram and works its view models, services and windows
 * the way a user would. Results are read back with a new AppOptionsManager, so only what reached
 * disk counts. Sign-in goes through the Account tab with the code that BackendStandIn exposes.
 * Global state that a test changes is put back in finally blocks so later tests start as before:
 * Global flags, the microphone environment variable, the application lifetime, hotkeys and stored
 * devices.
 */
using System.Diagnostics;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.Desktop.Platforms;
using VoiceHotKey.Desktop.Platforms.Audio;
using VoiceHotKey.Desktop.Platforms.Keyboard;
using VoiceHotKey.Desktop.Platforms.Mouse;
using VoiceHotKey.Exceptions;
using VoiceHotKey.Platforms.Keyboard;
using VoiceHotKey.Platforms.Mouse;
using VoiceHotKey.Services;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.Settings;
using VoiceHotKey.UI;
using VoiceHotKey.UI.Account;
using VoiceHotKey.UI.Plan;
using VoiceHotKey.UI.Settings;
using VoiceHotKey.UI.Settings.Dialogs;
using VoiceHotKey.UI.Settings.Fragments;
using VoiceHotKey.UI.Trial;
using VoiceHotKey.ViewModels;
using Xunit;
using Resources = VoiceHotKey.Lang.Resources;

namespace VoiceHotKey.Tests;

/// <summary>
/// The account's refresh, logout and links, the Main tab's tracking and languages, the microphones dialog, the
/// reminder, the trial and upgrade windows and the Velopack hooks.
/// </summary>
public partial class UITests
{
    [AvaloniaFact]
    public async Task Account_refresh_reloads_the_user_a_subscription_link_asks_for_it_and_logout_signs_out()
    {
        await using var program = await RunningProgram.StartAsync();
        var account = program.ViewModel.AccountViewModel;
        // These options come from App.ServiceProvider, which RunningProgram sets up.
        var options = App.ServiceProvider!.GetRequiredService<IAppOptionsManager>().AccountOptions;
        var email = await SignInAsync(account);
        // A stale user is written over the stored one, so the refresh below can show that it
        // reloads the user from the backend.
        options.Load().User = new UserDto("stale@example.com");

        account.ManageSubscriptionCommand.Execute(null);
        // Opening the subscription link sets RefreshOnFocus, and the refresh then clears it.
        Assert.True(Global.RefreshOnFocus);
        account.RefreshCommand.Execute(null);
        await WaitUntilAsync(() => options.Load().User?.Email == email && !account.IsRefreshing);
        Assert.False(Global.RefreshOnFocus);

        account.LogoutCommand.Execute(null);
        // Logout is confirmed by the Account view showing the register-or-login text, then by the
        // state and the cleared user.
        await WaitUntilAsync(() => program.VisibleTexts(program.Window.MainView.AccountView).Contains(Resources.RegisterOrLogin));
        Assert.Equal(AccountStates.Unauthorized, account.State);
        Assert.Null(options.Load().User);
    }

    [AvaloniaFact]
    public async Task Main_tab_tracking_toggles_hook_and_store_and_a_chosen_language_is_stored()
    {
        await using var program = await RunningProgram.StartAsync();
        var settings = program.ViewModel.SettingsViewModel;
        var keyboard = (GlobalKeyboardHook)App.ServiceProvider!.GetRequiredService<IGlobalKeyboardHook>();
        var mouse = (GlobalMouseHook)App.ServiceProvider!.GetRequiredService<IGlobalMouseHook>();
        // Counters for the events the hooks raise while tracking is on.
        var (keys, clicks) = (0, 0);
        keyboard.KeyboardPressed += (_, _) => keys++;
        mouse.MousePressed += (_, _) => clicks++;

        // Twice, so each ends as it was.
        for (var round = 0; round < 2; round++)
        {
            // The expected states are the opposites of the current ones, because each command
            // flips its setting.
            var (keyboardOn, mouseOn) = (!settings.AllowTrackingKeyboard, !settings.AllowTrackingMouse);
            settings.AllowTrackingKeyboardCommand.Execute().Subscribe();
            settings.AllowTrackingMouseCommand.Execute().Subscribe();
            (keys, clicks) = (0, 0);
            // The hooks are fed a press and a release each, so an enabled hook counts 2 events and
            // a disabled one 0.
            keyboard.Input("key down F24");
            keyboard.Input("key up F24");
            mouse.Input("mouse down Left");
            mouse.Input("mouse up Left");

            Assert.Equal((keyboardOn ? 2 : 0, mouseOn ? 2 : 0), (keys, clicks));
            // A new AppOptionsManager reads the stored file, showing that both toggles were saved.
            var stored = new AppOptionsManager(new Pathes()).Activation;
            Assert.Equal((keyboardOn, mouseOn), (stored.AllowTrackingKeyboard == true, stored.AllowTrackingMouse == true));
        }

        var languages = App.ServiceProvider!.GetRequiredService<IAppOptionsManager>().Transcribe.Languages;
        // The last ComboBox in the languages editor is the blank one used to add a language.
        var blank = program.Window.GetVisualDescendants().OfType<LanguagesEditorView>().Single()
            .GetVisualDescendants().OfType<ComboBox>().Last();
        // Picks a language not chosen yet, skipping the blank entry.
        var chosen = blank.Items.Cast<LanguageItemViewModel>().First(x => x.Key != "" && !languages.Contains(x.Key));
        blank.SelectedItem = chosen;
        Assert.Equal([.. languages, chosen.Key], new AppOptionsManager(new Pathes()).Transcribe.Languages);
        // Choosing the blank item again removes the added language, so the stored list ends as it
        // began.
        blank.SelectedItem = LanguageItemViewModel.Empty;
        Assert.Equal(languages, new AppOptionsManager(new Pathes()).Transcribe.Languages);
    }

    [AvaloniaFact]
    public async Task The_microphones_dialog_lists_the_microphone_and_the_one_chosen_is_stored()
    {
        var wav = TabTestHelpers.WriteWav();
        var name = Path.GetFileNameWithoutExtension(wav);
        // The environment variable names the WAV, which the dialog is expected to list under the
        // file's name.
        Environment.SetEnvironmentVariable(Microphone.EnvironmentVariable, wav);
        // The dialog's owner is the desktop lifetime's main window: the test application has no lifetime, and its
        // setter is closed once the application has started.
        var lifetimeField = typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!;
        using var lifetime = new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        lifetimeField.SetValue(Application.Current, lifetime);
        var recording = new AppOptionsManager(new Pathes()).Recording;
        var dialogs = new List<SelectMicrophoneDialogView>();
        using var watch = Window.WindowOpenedEvent.AddClassHandler<SelectMicrophoneDialogView>((x, _) => dialogs.Add(x));
        try
        {
            await using var program = await RunningProgram.StartAsync();
            // This window only: another one opening meanwhile becomes program.Window.
            var window = program.Window;
            ((MainViewModel)window.DataContext!).SelectedTabIndex = (int)MainWindowTabs.Settings;
            await WaitUntilAsync(() => window.GetVisualDescendants().OfType<SettingsTabView>().Any());
            var button = window.GetVisualDescendants().OfType<Button>().Single(x => x.Name == "SelectMicrophoneButton");

            button.Command!.Execute(null);
            await WaitUntilAsync(() => dialogs.Count == 1);
            RadioButton? choice = null;
            // The radio button is looked up repeatedly until the dialog has loaded and one of its
            // buttons shows the WAV's name.
            await WaitUntilAsync(() => dialogs[0].IsLoaded && (choice = dialogs[0].GetVisualDescendants().OfType<RadioButton>()
                .SingleOrDefault(x => program.VisibleTexts(x).Contains(name))) != null);
            choice!.Command!.Execute(choice.CommandParameter);

            await WaitUntilAsync(() => !dialogs[0].IsVisible);
            var stored = new AppOptionsManager(new Pathes()).Recording;
            // The chosen device is stored with the WAV path as DeviceId and the file name as
            // DeviceName, and the button then shows that name.
            Assert.Equal((wav, name), (stored.DeviceId, stored.DeviceName));
            Assert.Contains(name, program.VisibleTexts(button));
        }
        finally
        {
            // The earlier recording device is restored and saved, then the lifetime and the
            // environment variable are cleared.
            var options = App.ServiceProvider!.GetRequiredService<IAppOptionsManager>();
            (options.Recording.DeviceId, options.Recording.DeviceName) = (recording.DeviceId, recording.DeviceName);
            options.Changed();
            lifetimeField.SetValue(Application.Current, null);
            Environment.SetEnvironmentVariable(Microphone.EnvironmentVariable, null);
        }
    }

    [AvaloniaFact]
    public async Task A_due_reminder_shows_the_Transcribe_hotkey_and_can_be_put_off_for_today()
    {
        await RunningProgram.UseTestServicesAsync();
        var services = App.ServiceProvider!;
        var hotKeys = services.GetRequiredService<IAppOptionsManager>().HotKeys.Load().Items;
        // At index 0 this hotkey is the one shown, and its text lists the modifier before the key.
        var hotKey = new HotKeyRecord([Key.F8], [Key.LeftShift]);
        hotKeys.Insert(0, hotKey);
        var reminders = new List<RemindWindow>();
        using var watch = Window.WindowOpenedEvent.AddClassHandler<RemindWindow>((x, _) => reminders.Add(x));
        try
        {
            // Checking at a time one day ahead makes the reminder due.
            services.GetRequiredService<RemindService>().Check(DateTime.UtcNow.AddDays(1));

            await WaitUntilAsync(() => reminders.Count == 1 && reminders[0].HotKeyRun.Text == "Left Shift + F8");
            reminders[0].GetVisualDescendants().OfType<Button>().Single(x => Equals(x.Content, Resources.DontRemindMeToday))
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // The button sets DontRemindOnDate to today's UTC date.
            Assert.Equal(DateTime.UtcNow.Date, Global.DontRemindOnDate);
        }
        finally
        {
            // The hotkey, the date and the reminder window are all removed, so the stored hotkeys
            // and later reminder checks are unaffected.
            hotKeys.Remove(hotKey);
            Global.DontRemindOnDate = null;
            services.GetRequiredService<NotificationService>().CloseRemind();
        }
    }

    [AvaloniaFact]
    public async Task Trial_window_offers_the_plans_page_or_sign_in_and_the_upgrade_window_opens_the_plans_page()
    {
        await using var program = await RunningProgram.StartAsync();
        var accountService = App.ServiceProvider!.GetRequiredService<IAccountService>();
        // The backend stand-in never grants a licence: this one is the trial licence the middleware's check lets
        // through (expiring within 7 days), and the window is built as ShowTrialLicenseExpireSoonMiddleware builds it.
        var license = new UserLicenseDto("Trial", DateTime.UtcNow.AddDays(-11), DateTime.UtcNow.AddDays(3), "trial",
            false, true, null, null, null, null, null, null);
        // The licence began 11 days ago and ends in 3, so it is a trial expiring within 7 days,
        // and the window is expected to show the 3.
        Assert.True(license.IsTrial() && license.WillExpireIn(TimeSpan.FromDays(7)));
        try
        {
            await SignInAsync(program.ViewModel.AccountViewModel);
            var signedIn = new TrialLicenseExpireSoonWindowViewModel(accountService, license);
            var window = new TrialLicenseExpireSoonWindowView { DataContext = signedIn };
            // ShowDialog is not awaited, so the test can work the window while it is open.
            _ = window.ShowDialog(program.Window);
            Assert.Contains("3", window.GetVisualDescendants().OfType<TextBlock>().Where(x => x.IsEffectivelyVisible)
                .SelectMany(x => x.Inlines?.OfType<Run>() ?? []).Select(x => x.Text));
            // RefreshOnFocus is reset first, so the assertion after the click shows that the
            // button set it.
            Global.RefreshOnFocus = false;
            window.BuySubscriptionButton.Command!.Execute(null);
            Assert.True(Global.RefreshOnFocus);
            window.Close();

            await accountService.LogoutAsync();
            var windows = program.Windows.Count;
            // After logout, Subscribe leads to sign-in: a new window opens with the app view on
            // the Main tab.
            new TrialLicenseExpireSoonWindowViewModel(accountService, license).SubscribeCommand.Execute(null);
            await WaitUntilAsync(() => program.Windows.Count > windows && program.Window.AppView.IsVisible);
            Assert.Equal((int)MainWindowTabs.Main, program.Window.MainView.TabControl.SelectedIndex);

            var upgrades = new List<UpgradePlanWindowView>();
            using var watch = Window.WindowOpenedEvent.AddClassHandler<UpgradePlanWindowView>((x, _) => upgrades.Add(x));
            // The upgrade window is opened the way the notification service shows it for a plan
            // refusal. Its button must set RefreshOnFocus and close it.
            App.ServiceProvider!.GetRequiredService<NotificationService>()
                .ShowUpgradePlanDialog(UpgradePlanApiException.Create(Resources.YourPlanDoesntSupportAI));
            await WaitUntilAsync(() => upgrades.Count == 1);
            Global.RefreshOnFocus = false;
            upgrades[0].UpgradePlanButton.Command!.Execute(null);
            Assert.True(Global.RefreshOnFocus);
            Assert.False(upgrades[0].IsVisible);
        }
        finally
        {
            Global.RefreshOnFocus = false;
        }
    }

    [AvaloniaFact]
    public async Task Velopack_install_warm_up_signals_ready_and_the_uninstall_hook_deletes_the_app_data()
    {
        // The install and update hooks start the app in PreJIT: its hidden window sets the ready signal they wait for.
        await using var program = new RunningProgram();
        await RunningProgram.UseTestServicesAsync();
        // The ready event is reset first, so only this start can set it.
        Global.PreJITReadyEvent.Reset();
        Global.PreJIT = true;
        try
        {
            await ((App)Application.Current!).StartAsync();
            await WaitUntilAsync(() => Global.PreJITReadyEvent.WaitOne(0));
        }
        finally
        {
            // PreJIT is cleared even on failure, so later starts run normally.
            Global.PreJIT = false;
        }

        var config = Directory.CreateTempSubdirectory("vhk-hooks-").FullName;
        // Builds the VoiceHotKey folder under the temporary config with a logs subfolder inside,
        // so the folder is not empty. This is the app data the uninstall hook must delete.
        var appData = Directory.CreateDirectory(Path.Combine(config, "VoiceHotKey", "logs")).Parent!.FullName;
        // The platform assembly runs in its own process with the uninstall argument.
        // XDG_CONFIG_HOME points its config folder at the temporary one, so only that folder is
        // touched.
        var start = new ProcessStartInfo("dotnet")
        {
            ArgumentList = { typeof(WindowsPlatform).Assembly.Location, "--veloapp-uninstall", "1.2.161" },
            Environment = { ["XDG_CONFIG_HOME"] = config },
        };
        using var process = Process.Start(start)!;
        // The wait is cancelled after 60 seconds, so the test fails instead of hanging.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        await process.WaitForExitAsync(timeout.Token);

        Assert.Equal(0, process.ExitCode);
        Assert.False(Directory.Exists(appData));
    }

    /// <summary>
    /// Signs in on the Account tab with the code the backend stand-in would have mailed.
    /// </summary>
    private static async Task<string> SignInAsync(AccountViewModel account)
    {
        // Each call signs in a new, unique email. The code comes from the backend's CodeFor, and
        // each step waits for the account state to change before the next one.
        var backend = await BackendStandIn.StartAsync();
        var email = $"ui{Guid.NewGuid():N}@example.com";
        account.Email = email;
        account.SubmitEmailCommand.Execute(null);
        await WaitUntilAsync(() => account.State == AccountStates.SubmitAuthRequest);
        account.Code = backend.CodeFor(email);
        account.SubmitCodeCommand.Execute(null);
        await WaitUntilAsync(() => account.State == AccountStates.Authorized);
        return email;
    }
}
