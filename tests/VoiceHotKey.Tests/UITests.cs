using System.Net;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.Activation;
using VoiceHotKey.Core;
using VoiceHotKey.Exceptions;
using VoiceHotKey.Services.VoiceHotKeyService;
using VoiceHotKey.UI.Account;
using VoiceHotKey.UI.Settings;
using VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;
using VoiceHotKey.ViewModels;
using VoiceHotKey.Views;
using Xunit;
using Resources = VoiceHotKey.Lang.Resources;

namespace VoiceHotKey.Tests;

/// <summary>
/// The program's start, its main window and the Main and Settings tabs, driven through their views.
/// </summary>
public partial class UITests
{
    [AvaloniaFact]
    public async Task Start_opens_the_main_window_with_its_seven_tabs()
    {
        await using var program = await RunningProgram.StartAsync();

        Assert.Equal(7, program.Window.MainView.TabControl.ItemCount);
        Assert.Equal((int)MainWindowTabs.Main, program.Window.MainView.TabControl.SelectedIndex);
        Assert.NotNull(VoiceHotKeyAppBuilder.ApplicationViewModel);
    }

    [AvaloniaFact]
    public async Task A_second_start_asks_the_first_to_show_its_window_and_exits()
    {
        // The program is not started here: single-instance start-up is driven directly.
        await RunningProgram.UseTestServicesAsync();
        await using var program = new RunningProgram();
        try
        {
            // The first call becomes the single instance and opens no window by itself.
            Assert.True(App.StartSingleInstance());
            Assert.Empty(program.Windows);

            // The second call returns false. The window that appears next shows the first instance
            // was asked to show itself.
            Assert.False(App.StartSingleInstance());

            await program.WaitForWindowAsync();
        }
        finally
        {
            // Stops the IPC server so a later test can become the first instance again.
            IPC.StopServer();
        }
    }

    [AvaloniaFact]
    public async Task Sign_in_with_the_mailed_code_shows_the_email_on_the_Account_tab()
    {
        await using var program = await RunningProgram.StartAsync();
        var backend = await BackendStandIn.StartAsync();
        var account = program.ViewModel.AccountViewModel;
        var email = $"ui{Guid.NewGuid():N}@example.com";

        account.Email = email;
        account.SubmitEmailCommand.Execute(null);
        await WaitUntilAsync(() => account.State == AccountStates.SubmitAuthRequest);
        account.Code = "000000";
        account.SubmitCodeCommand.Execute(null);
        await WaitUntilAsync(() => !account.IsBusy);
        Assert.Equal(AccountStates.SubmitAuthRequest, account.State);
        account.Code = backend.CodeFor(email);
        account.SubmitCodeCommand.Execute(null);

        await WaitUntilAsync(() => program.VisibleTexts(program.Window.MainView.AccountView).Contains(email));
        Assert.Equal(AccountStates.Authorized, account.State);
    }

    [AvaloniaFact]
    public async Task A_licence_error_shows_on_the_Account_tab()
    {
        await using var program = await RunningProgram.StartAsync();
        var notifications = App.ServiceProvider!.GetRequiredService<NotificationService>();
        try
        {
            // An expired-licence error as the transcribe call would raise it.
            notifications.ShowLicenseError(new LicenseExpiredApiException("transcribe", "/transcribe",
                new ErrorResponse("LicenseExpired", "expired"), HttpStatusCode.PaymentRequired));

            await WaitUntilAsync(() => program.VisibleTexts(program.Window.MainView.AccountView).Contains(Resources.LicenseExpiredErrorMessage));
        }
        finally
        {
            // Cleared because later tests share the same services.
            notifications.ClearLicenseError();
        }
    }

    [AvaloniaFact]
    public async Task A_hotkey_captured_in_the_editor_is_stored_in_the_hotkeys_options()
    {
        await using var program = await RunningProgram.StartAsync();
        var editor = program.Window.GetVisualDescendants().OfType<HotKeysEditorView>().Single();
        // The rows' boxes come with the layout pass after the rows: wait for a box for every row.
        var boxes = () => editor.GetVisualDescendants().OfType<TextBox>().Where(x => x.Classes.Contains("HotKeyCapture")).ToList();
        await WaitUntilAsync(() => editor.ViewModel!.Items.Count > 0 && !editor.ViewModel.IsBusy && boxes().Count == editor.ViewModel.Items.Count);
        var blank = boxes().Last();
        // The window focuses the e-mail box a moment after it opens: capture after that, as a user clicks after it.
        var account = program.Window.MainView.AccountView;
        await WaitUntilAsync(() => account.EmailTextBox.IsFocused || !account.RegisterContainer.IsVisible);

        // Focusing the capture box disables the activation monitor, so the typed keys are captured
        // instead of starting a session.
        blank.Focus();
        Assert.True(App.ServiceProvider!.GetRequiredService<ActivationMonitor>().IsDisabled());
        // Ctrl goes down, then F9 with Control held, then both come up. This is stored as modifier
        // LeftCtrl with key F9.
        program.Window.KeyPress(Key.LeftCtrl, RawInputModifiers.Control);
        program.Window.KeyPress(Key.F9, RawInputModifiers.Control);
        program.Window.KeyRelease(Key.F9, RawInputModifiers.Control);
        program.Window.KeyRelease(Key.LeftCtrl, RawInputModifiers.None);

        var stored = App.ServiceProvider!.GetRequiredService<IAppOptionsManager>().HotKeys.Load().Items;
        Assert.Contains(stored, x => x.ModifierKeys.SequenceEqual([Key.LeftCtrl]) && x.Keys.SequenceEqual([Key.F9]));
        Assert.Equal("LeftCtrl+F9", blank.Text);
        // Filling the blank row adds a new blank row at the end.
        Assert.True(editor.ViewModel!.Items.Last().IsEmpty);
    }

    [AvaloniaFact]
    public async Task A_Settings_tab_change_persists()
    {
        await using var program = await RunningProgram.StartAsync();
        program.ViewModel.SelectedTabIndex = (int)MainWindowTabs.Settings;
        await WaitUntilAsync(() => program.Window.GetVisualDescendants().OfType<SettingsTabView>().Any());
        var minimize = program.Window.GetVisualDescendants().OfType<CheckBox>()
            .Single(x => Equals(x.Content, Resources.MinimizeWindowOnClose));
        // The opposite of the current value, so the test makes a real change whatever was stored.
        var wanted = minimize.IsChecked != true;

        minimize.IsChecked = wanted;

        // A new manager reads from disk, so the wait ends only once the change has been saved.
        await WaitUntilAsync(() => new AppOptionsManager(new Pathes()).System.MinimizeWindow == wanted);
    }

    private static async Task WaitUntilAsync(Func<bool> condition, int timeoutMs = 20000)
    {
        for (var waited = 0; !condition(); waited += 50)
        {
            Assert.True(waited < timeoutMs, "timed out");
            await Task.Delay(50);
        }
    }

    /// <summary>
    /// The program as App.StartAsync starts it, with the main windows it opens; disposing closes them.
    /// </summary>
    private sealed class RunningProgram : IAsyncDisposable
    {
        private readonly IDisposable _watch;

        public RunningProgram()
        {
            // Registered in the constructor, before the program starts, so the first main window
            // is caught.
            _watch = Avalonia.Controls.Window.WindowOpenedEvent.AddClassHandler(typeof(MainWindow), (sender, _) => Windows.Add((MainWindow)sender!));
        }

        public List<MainWindow> Windows { get; } = [];

        /// <summary>
        /// Without a desktop lifetime every Show opens a new main window: the last is the current one.
        /// </summary>
        public MainWindow Window => Windows.Last();

        public MainViewModel ViewModel => (MainViewModel)Window.DataContext!;

        public static async Task<RunningProgram> StartAsync()
        {
            await UseTestServicesAsync();
            var program = new RunningProgram();

            // Under the headless tests, Application.Current is the program's App.
            await ((App)Application.Current!).StartAsync();

            await program.WaitForWindowAsync();
            return program;
        }

        public static async Task UseTestServicesAsync()
        {
            await BackendStandIn.StartAsync();
            // ??= keeps a provider built by an earlier test.
            App.ServiceProvider ??= TestServices.Build();
            // Answered, so the run-on-start-up question never holds a window's loading.
            App.ServiceProvider.GetRequiredService<IAppOptionsManager>().System.RunOnStartUp ??= false;
        }

        /// <summary>
        /// The window counts as open once its AppView is visible.
        /// </summary>
        public Task WaitForWindowAsync() => WaitUntilAsync(() => Windows.Count > 0 && Window.AppView.IsVisible);

        public List<string?> VisibleTexts(Visual root) =>
            root.GetVisualDescendants().OfType<TextBlock>().Where(x => x.IsEffectivelyVisible).Select(x => x.Text).ToList();

        public ValueTask DisposeAsync()
        {
            _watch.Dispose();
            foreach (var window in Windows)
            {
                // ForceClose is set first so Close really closes the window.
                window.ForceClose = true;
                window.Close();
            }

            return ValueTask.CompletedTask;
        }
    }
}
