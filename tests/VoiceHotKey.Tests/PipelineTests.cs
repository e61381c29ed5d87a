/*
 * Runs whole dictation sessions end to end: each test starts a Dictation with a generated
 * microphone WAV and some hotkey records, types key events into the keyboard hook, and reads what
 * arrives in the queues that the platform's Pasted event and the history service's ItemSaved event
 * fill. Waits for an expected result poll with WaitUntilAsync. Fixed delays only give an unwanted
 * paste or save time to appear before the test asserts that none came. Dictation swaps
 * App.ServiceProvider and the microphone environment variable for the test, so its DisposeAsync
 * must run to put them back. IdleAsync keeps one session from overlapping the next.
 */
using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.Activation;
using VoiceHotKey.Desktop.Platforms;
using VoiceHotKey.Desktop.Platforms.Audio;
using VoiceHotKey.Desktop.Platforms.Keyboard;
using VoiceHotKey.Platforms.Keyboard;
using VoiceHotKey.Services.History;
using VoiceHotKey.Settings;
using VoiceHotKey.UI;
using VoiceHotKey.UI.Notifications;
using VoiceHotKey.UI.Plan;
using VoiceHotKey.ViewModels;
using VoiceHotKey.Views;
using Xunit;
using Actions = VoiceHotKey.Settings.HotKeyRecord.Actions;
using HoldOptions = VoiceHotKey.Settings.HotKeyRecord.HoldOptions;
using Resources = VoiceHotKey.Lang.Resources;

namespace VoiceHotKey.Tests;

/// <summary>
/// Hotkey dictation as the program joins it: keys typed to the keyboard stand-in, ActivationMonitor,
/// ApplicationViewModel, the pipelines, the microphone file and the backend stand-in.
/// </summary>
public class PipelineTests
{
    /// <summary>
    /// The shape of the text the tests expect for a stretch of recording: a duration with two
    /// decimals, then a negative level in dB, for example "3.00 seconds of sound at -6 dB".
    /// </summary>
    private const string Sound = @"\d\.\d\d seconds of sound at -\d+ dB";

    [AvaloniaFact]
    public async Task HoldToTalk_PastesTheSubstitutedTextAndSavesAHistoryItem()
    {
        // The file holds 3 s of tone. The hold lasts 800 ms from the start of recording, so the
        // release ends the recording well inside the tone.
        await using var app = await Dictation.StartAsync(MicrophoneFile((3, true)), HotKey(Key.RightCtrl, Actions.Transcribe, HoldOptions.Hold));
        // StartAsync clears the substitutions, so each test sets its own rules after the start and
        // before the text is processed.
        app.Options.Substitutions.Load().Items = [new SubstitutionPair("seconds", "secs")];

        await app.HoldAsync("RightCtrl", 800);

        var text = await app.PastedAsync(0);
        // Anchored at both ends, so the whole pasted text must be the substituted form and nothing
        // else.
        Assert.Matches(@"^\d\.\d\d secs of sound at -\d+ dB$", text);
        var item = await app.SavedAsync(0);
        Assert.Equal(text, item.FinalText);
        // The history item points at a recording file that is still on disk after the paste.
        Assert.True(File.Exists(item.FilePath));
    }

    [AvaloniaFact]
    public async Task Tap_StartsAndASecondTapStops()
    {
        await using var app = await Dictation.StartAsync(MicrophoneFile((3, true)), HotKey(Key.RightCtrl, Actions.Transcribe, HoldOptions.NoHold));

        // With NoHold, a press and an immediate release start a session. The monitor turning
        // disabled is the sign that recording began.
        await app.HoldAsync("RightCtrl", 0);
        await WaitUntilAsync(() => app.Monitor.IsDisabled());
        // The 800 ms with nothing pasted shows that the tap's release did not end the recording;
        // only the second tap below does.
        await Task.Delay(800);
        Assert.Empty(app.Pasted);
        await app.HoldAsync("RightCtrl", 0);

        Assert.Matches($"^{Sound}$", await app.PastedAsync(0));
    }

    [AvaloniaFact]
    public async Task LowerCaseAndCaps_ChangeTheCaseOfThePastedText()
    {
        await using var app = await Dictation.StartAsync(MicrophoneFile((3, true)),
            HotKey(Key.RightCtrl, Actions.TranscribeLowerCase, HoldOptions.Hold),
            HotKey(Key.RightAlt, Actions.Caps, HoldOptions.Hold));
        // A rule wrapped in slashes is a regular expression with \1 back-references. "3.00
        // seconds…" becomes "Heard 3.00 seconds…".
        app.Options.Substitutions.Load().Items = [new SubstitutionPair(@"/^(\d)/", @"/Heard \1/")];

        await app.HoldAsync("RightCtrl", 800);
        // The lower-case action pastes the substituted text in lower case with a leading space.
        Assert.Matches($"^ heard {Sound}$", await app.PastedAsync(0));
        // Waits for the first session to end, or the second hotkey's press could land while that
        // session still runs.
        await app.IdleAsync();
        await app.HoldAsync("RightAlt", 800);
        // Caps upper-cases everything, including the substituted word and the "dB" unit.
        Assert.Matches(@"^HEARD \d\.\d\d SECONDS OF SOUND AT -\d+ DB$", await app.PastedAsync(1));
    }

    [AvaloniaFact]
    public async Task KeyInNoHotKey_AbortsAndNothingIsPasted()
    {
        await using var app = await Dictation.StartAsync(MicrophoneFile((3, true)), HotKey(Key.RightCtrl, Actions.Transcribe, HoldOptions.Hold));

        // Key A goes down while RightCtrl is held. A is not part of any hotkey, so the session
        // aborts instead of transcribing.
        app.Keyboard.Input("key down RightCtrl");
        await WaitUntilAsync(() => app.Monitor.IsDisabled());
        await Task.Delay(600);
        app.Keyboard.Input("key down A");
        app.Keyboard.Input("key up A");
        app.Keyboard.Input("key up RightCtrl");
        await app.IdleAsync();
        // Gives an unwanted transcription time to arrive before the two empty asserts.
        await Task.Delay(1000);

        Assert.Empty(app.Pasted);
        Assert.Empty(app.Saved);
    }

    [AvaloniaFact]
    public async Task TranscribeLast_TranscribesTheNewestHistoryItemAgain()
    {
        await using var app = await Dictation.StartAsync(MicrophoneFile((3, true)),
            HotKey(Key.RightCtrl, Actions.Transcribe, HoldOptions.Hold),
            HotKey(Key.RightAlt, Actions.TranscribeLast, HoldOptions.Press));
        await app.HoldAsync("RightCtrl", 800);
        var first = await app.PastedAsync(0);
        var recorded = await app.SavedAsync(0);
        await app.IdleAsync();

        // The rule changes between the two runs. The repeat must therefore process the text again,
        // not paste the stored text.
        app.Options.Substitutions.Load().Items = [new SubstitutionPair("seconds", "secs")];
        await app.HoldAsync("RightAlt", 0);

        var again = await app.PastedAsync(1);
        Assert.Equal(first.Replace("seconds", "secs"), again);
        var updated = await app.SavedAsync(1);
        // Same file path: the repeat updates the newest item's text instead of recording anew.
        Assert.Equal(recorded.FilePath, updated.FilePath);
        Assert.Equal(again, updated.FinalText);
    }

    [AvaloniaFact]
    public async Task AutoTranscribe_PastesAChunkForEachStretchOfSound()
    {
        // 0.8 s tone, 1.0 s silence, 0.8 s tone, then 5 s of silence. The long tail keeps the
        // session running until the second chunk has been pasted.
        await using var app = await Dictation.StartAsync(MicrophoneFile((0.8, true), (1.0, false), (0.8, true), (5, false)),
            HotKey(Key.RightCtrl, Actions.AutoTranscribe, HoldOptions.NoHold));
        // The threshold puts the tone on the sound side and the zero samples on the silence side.
        // A silence duration of 300 lets the 1.0 s gap end the first chunk.
        app.Options.Recording.SilenceThreshold = 0.1f;
        app.Options.Recording.SilenceDurationThreshold = 300;

        await app.HoldAsync("RightCtrl", 0);
        var first = await app.PastedAsync(0);
        var second = await app.PastedAsync(1);
        await app.HoldAsync("RightCtrl", 0);
        await app.IdleAsync();
        await Task.Delay(1000);

        // Each chunk is pasted with a trailing space.
        Assert.Matches($"^{Sound} $", first);
        Assert.Matches($"^{Sound} $", second);
    }

    [AvaloniaFact]
    public async Task RecordingShorterThanTheDurationThreshold_IsDropped()
    {
        await using var app = await Dictation.StartAsync(MicrophoneFile((3, true)), HotKey(Key.RightCtrl, Actions.Transcribe, HoldOptions.Hold));
        // Above the time a press and its release take to record on a loaded machine; in memory only.
        var threshold = app.Options.Transcribe.DurationThreshold;
        app.Options.Transcribe.DurationThreshold = 2500;

        app.Keyboard.Input("key down RightCtrl");
        await WaitUntilAsync(() => app.Monitor.IsDisabled());
        app.Keyboard.Input("key up RightCtrl");
        await app.IdleAsync();
        await Task.Delay(1000);
        // Restored before the asserts, so a failing assert cannot leave the raised threshold
        // behind.
        app.Options.Transcribe.DurationThreshold = threshold;

        Assert.Empty(app.Pasted);
        Assert.Empty(app.Saved);
    }

    [AvaloniaFact]
    public async Task CopyAI_TakesTheSelectionButWithoutALicenceOnlyOffersTheUpgrade()
    {
        await using var app = await Dictation.StartAsync(MicrophoneFile((3, true)), HotKey(Key.RightCtrl, Actions.CopyAI, HoldOptions.Press));
        var notices = new List<NotificationWindow>();
        var upgrades = new List<UpgradePlanWindowView>();
        // Each watcher adds every window of its type that opens anywhere; disposing it removes the
        // handler.
        using var watchNotices = Opened(notices);
        using var watchUpgrades = Opened(upgrades);

        // An empty clipboard with no selection makes the action stop at a notification, before it
        // checks the plan.
        await GlobalDependencies.Clipboard.ClearAsync();
        await app.HoldAsync("RightCtrl", 0);
        await WaitUntilAsync(() => notices.Count > 0);
        await app.IdleAsync();
        Assert.Equal(Resources.ClipboardEmptyAndNothingHighlighted, notices[0].MessageTextBlock.Text);
        Assert.Empty(upgrades);

        // With text available, the action gets as far as the AI step. The account's plan lacks it,
        // so the upgrade window opens and nothing is pasted.
        await GlobalDependencies.Clipboard.SetTextAsync("the selected words");
        await app.HoldAsync("RightCtrl", 0);
        await WaitUntilAsync(() => upgrades.Count > 0);
        await app.IdleAsync();
        Assert.Equal(Resources.YourPlanDoesntSupportAI, upgrades[0].ViewModel!.ErrorMessage);
        Assert.Empty(app.Pasted);
        // Closed here so the window does not stay open into later tests.
        upgrades[0].Close();
    }

    [AvaloniaFact]
    public async Task ShowHistory_OpensTheMainWindowOnTheHistoryTab()
    {
        await using var app = await Dictation.StartAsync(MicrophoneFile((3, true)), HotKey(Key.RightCtrl, Actions.ShowHistory, HoldOptions.Press));
        // ??= keeps an existing answer and only fills an unanswered question, so it cannot hold up
        // the window's loading.
        app.Options.System.RunOnStartUp ??= false;
        var windows = new List<MainWindow>();
        using var watch = Opened(windows);

        await app.HoldAsync("RightCtrl", 0);
        await WaitUntilAsync(() => windows.Count > 0 && windows[0].AppView.IsVisible);

        Assert.Equal((int)MainWindowTabs.History, windows[0].MainView.TabControl.SelectedIndex);
        // ForceClose is set before Close, as RunningProgram.DisposeAsync does, so the window
        // actually closes.
        windows[0].ForceClose = true;
        windows[0].Close();
    }

    [AvaloniaFact]
    public async Task CancelInTheStatusOverlayDuringTranscription_PastesAndSavesNothing()
    {
        await using var app = await Dictation.StartAsync(MicrophoneFile((3, true)), HotKey(Key.RightCtrl, Actions.Transcribe, HoldOptions.Hold));
        // Set only when the click really happens. It shows the empty asserts follow from the
        // cancel and not from the status never reaching Transcribe.
        var cancelled = false;
        // The user clicks the overlay's Cancel as soon as it shows the transcription.
        using var watch = StatusWindow.StatusProperty.Changed.AddClassHandler<StatusWindow, Status>((window, e) =>
        {
            // The handler sees every status change of every StatusWindow. Only the change to
            // Transcribe acts.
            if (e.NewValue.Value == Status.Transcribe)
                Dispatcher.UIThread.Post(() =>
                {
                    // Posted work runs after the property change has finished, ahead of other
                    // queued work, and the button may no longer be visible by then.
                    if (!window.CancelButton.IsVisible) return;
                    cancelled = true;
                    window.CancelButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }, DispatcherPriority.Send);
        });

        await app.HoldAsync("RightCtrl", 800);
        await app.IdleAsync();
        await Task.Delay(1000);

        Assert.True(cancelled);
        Assert.Empty(app.Pasted);
        Assert.Empty(app.Saved);
    }

    /// <summary>
    /// A hotkey with no modifier keys and the one key given.
    /// </summary>
    private static HotKeyRecord HotKey(Key key, string action, string holdOption) =>
        new([], [key]) { Action = action, HoldOption = holdOption };

    /// <summary>
    /// A 16 kHz WAV of stretches of a 440 Hz tone (true) and of silence (false), in seconds.
    /// </summary>
    private static string MicrophoneFile(params (double Seconds, bool Sound)[] parts)
    {
        // 16000 samples a second, so 3 s gives 48000 samples. The tone peaks at ±16000, inside the
        // short range; silence is all zeros.
        const int rate = 16000;
        var samples = parts
            .SelectMany(x => Enumerable.Range(0, (int)(x.Seconds * rate))
                .Select(i => x.Sound ? (short)(Math.Sin(2 * Math.PI * 440 * i / rate) * 16000) : (short)0))
            .ToArray();
        // A new name for each call, so tests never share a microphone file.
        var path = Path.Combine(Path.GetTempPath(), $"vhk-microphone-{Guid.NewGuid():N}.wav");
        new WavFile(rate, 1, samples).Write(path);
        return path;
    }

    private static IDisposable Opened<T>(List<T> windows) where T : Window =>
        Window.WindowOpenedEvent.AddClassHandler(typeof(T), (sender, _) => windows.Add((T)sender!));

    /// <summary>
    /// Polls every 50 ms and fails with "timed out" once the sleeps add up to timeoutMs. Time spent
    /// inside the condition is not counted.
    /// </summary>
    private static async Task WaitUntilAsync(Func<bool> condition, int timeoutMs = 30000)
    {
        for (var waited = 0; !condition(); waited += 50)
        {
            Assert.True(waited < timeoutMs, "timed out");
            await Task.Delay(50);
        }
    }

    /// <summary>
    /// The program with the backend stand-in and a microphone file, recording what it pastes and
    /// saves to history.
    /// </summary>
    private sealed class Dictation : IAsyncDisposable
    {
        /// <summary>
        /// Fields are null! until StartAsync fills them; an instance is only usable after
        /// StartAsync returns.
        /// </summary>
        private BackendStandIn _backend = null!;
        private ServiceProvider _services = null!;
        /// <summary>
        /// The App.ServiceProvider that was there before this test, put back by DisposeAsync.
        /// </summary>
        private IServiceProvider? _appServices;
        public IAppOptionsManager Options { get; private set; } = null!;
        public GlobalKeyboardHook Keyboard { get; private set; } = null!;
        public ActivationMonitor Monitor { get; private set; } = null!;
        private ActivationContextManager _contexts = null!;
        /// <summary>
        /// Concurrent queues, because the Pasted and ItemSaved events may come from other threads.
        /// Items stay in arrival order for PastedAsync and SavedAsync.
        /// </summary>
        public ConcurrentQueue<string> Pasted { get; } = new();
        public ConcurrentQueue<HistoryItem> Saved { get; } = new();

        public static async Task<Dictation> StartAsync(string microphone, params HotKeyRecord[] hotKeys)
        {
            var app = new Dictation { _backend = await BackendStandIn.StartAsync() };
            // Points the microphone at the generated file before the services are built and before
            // any recording.
            Environment.SetEnvironmentVariable(Microphone.EnvironmentVariable, microphone);
            app._services = TestServices.Build();
            // The program's windows take their view models from App.ServiceProvider: the same services.
            (app._appServices, App.ServiceProvider) = (App.ServiceProvider, app._services);
            app.Options = app._services.GetRequiredService<IAppOptionsManager>();
            // Replaces every stored hotkey, so only the test's own keys trigger actions.
            app.Options.HotKeys.Load().Items = hotKeys.ToList();
            // No delay after the release, so a hold's recording ends when the key comes up.
            app.Options.Recording.DelayBeforeStop = 0;
            app.Options.Substitutions.Load().Items = [];
            // Cast to the concrete hook for its Input method. Hook must run before any typed key
            // reaches the monitor.
            app.Keyboard = (GlobalKeyboardHook)app._services.GetRequiredService<IGlobalKeyboardHook>();
            app.Keyboard.Hook();
            app.Monitor = app._services.GetRequiredService<ActivationMonitor>();
            app._contexts = app._services.GetRequiredService<ActivationContextManager>();
            // From here on, every paste and every saved history item is recorded in the queues.
            app._services.GetRequiredService<WindowsPlatform>().Pasted += (_, text) => app.Pasted.Enqueue(text);
            app._services.GetRequiredService<HistoryService>().ItemSaved += (_, item) => app.Saved.Enqueue(item);
            return app;
        }

        /// <summary>
        /// Presses the key; for a hold, the time counts from the start of the recording.
        /// </summary>
        public async Task HoldAsync(string key, int milliseconds)
        {
            Keyboard.Input($"key down {key}");
            // With 0 the release follows the press at once, as a tap. Otherwise the hold is timed
            // from the moment the monitor reports recording started.
            if (milliseconds > 0)
            {
                await WaitUntilAsync(() => Monitor.IsDisabled());
                await Task.Delay(milliseconds);
            }

            Keyboard.Input($"key up {key}");
        }

        public async Task<string> PastedAsync(int index)
        {
            await WaitUntilAsync(() => Pasted.Count > index);
            // ElementAt enumerates the queue in arrival order, so index 0 is the first paste.
            return Pasted.ElementAt(index);
        }

        public async Task<HistoryItem> SavedAsync(int index)
        {
            await WaitUntilAsync(() => Saved.Count > index);
            return Saved.ElementAt(index);
        }

        /// <summary>
        /// Until no session runs and activation is enabled again.
        /// </summary>
        public Task IdleAsync() => WaitUntilAsync(() => !Monitor.IsDisabled() && _contexts.GetCurrent() == null);

        public async ValueTask DisposeAsync()
        {
            App.ServiceProvider = _appServices;
            await _services.DisposeAsync();
            Environment.SetEnvironmentVariable(Microphone.EnvironmentVariable, null);
            await _backend.DisposeAsync();
        }
    }
}
