/*
 * Checks the History tab against real transcriptions. Each TranscribeAsync runs the file pipeline
 * on a new WAV, and its history entry then appears in the view model. The test removes one entry
 * and answers the Clear history question first with No, then with Yes. It finally checks that a
 * new transcription shows up in the emptied list and clears IsEmpty.
 */
using Xunit;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using System.Reactive.Linq;
using System.Windows.Input;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.Pipelines;
using VoiceHotKey.Services.History;
using VoiceHotKey.UI.History;
using VoiceHotKey.UI.Notifications;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.Tests;

public class HistoryTabTests
{
    [AvaloniaFact]
    public async Task ListsSavedItemDeletesItAndClearsAfterConfirming()
    {
        await using var backend = await BackendStandIn.StartAsync();
        using var services = TestServices.Build();
        using var scope = services.CreateScope();
        var viewModel = scope.ServiceProvider.GetRequiredService<MainViewModel>().HistoryViewModel;
        new Window { Content = new HistoryView { DataContext = viewModel } }.Show();

        var path = await TranscribeAsync(services);
        // Items reach the view model asynchronously after the pipeline finishes, so the test waits
        // for the entry with this file path.
        await TabTestHelpers.WaitUntilAsync(() => viewModel.Items.Any(x => x.HistoryItem.FilePath == path));
        var item = viewModel.Items.First(x => x.HistoryItem.FilePath == path);
        Assert.False(string.IsNullOrEmpty(item.TranscribedText));

        await viewModel.RemoveCommand.Execute(item);
        Assert.DoesNotContain(item, viewModel.Items);
        // The entry must be gone from the HistoryService store as well, not only from the list.
        Assert.DoesNotContain(await services.GetRequiredService<HistoryService>().GetAsync().ToListAsync(), x => x.FilePath == path);

        path = await TranscribeAsync(services);
        await TabTestHelpers.WaitUntilAsync(() => viewModel.Items.Any(x => x.HistoryItem.FilePath == path));
        var count = viewModel.Items.Count;
        // No must remove nothing. done returns true at once, so the helper only waits for the
        // question to close and for busy to clear.
        await ClearAnsweringAsync(viewModel, "NoButton", () => true);
        Assert.Equal(count, viewModel.Items.Count);
        await ClearAnsweringAsync(viewModel, "YesButton", () => viewModel.Items.Count == 0);
        Assert.True(viewModel.IsEmpty);

        path = await TranscribeAsync(services);
        await TabTestHelpers.WaitUntilAsync(() => viewModel.Items.Any(x => x.HistoryItem.FilePath == path));
        Assert.False(viewModel.IsEmpty);
    }

    private static async Task<string> TranscribeAsync(IServiceProvider services)
    {
        var factory = services.GetRequiredService<PipelinesFactory>();
        var path = TabTestHelpers.WriteWav();
        using var context = factory.FileContext(path);
        await factory.TranscribeFilePipeline().InvokeAsync(context);
        Assert.True(context.IsCompleted(), context.Error?.ToString());
        return path;
    }

    /// <summary>
    /// Runs the tab's Clear history button, answers its question with the named button and waits
    /// for the outcome.
    /// </summary>
    private static async Task ClearAnsweringAsync(HistoryViewModel viewModel, string buttonName, Func<bool> done)
    {
        NotificationWindow? question = null;
        // The class handler catches the NotificationWindow as it opens and is removed when the
        // method returns.
        using var _ = Window.WindowOpenedEvent.AddClassHandler<NotificationWindow>((w, _) => question = w);
        ((ICommand)viewModel.GetActions().Single().ActionCommand).Execute(null);
        await TabTestHelpers.WaitUntilAsync(() => question != null);
        // Raising the named button's Click event answers the question.
        question!.FindControl<Button>(buttonName)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await TabTestHelpers.WaitUntilAsync(() => !question.IsVisible && !viewModel.IsBusy && done());
    }
}
