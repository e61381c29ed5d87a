/*
 * Drives the Files tab through FilesViewModel. Setting FilePath to a WAV starts a transcription at
 * once. Its progress stages are collected from PropertyChanged, and its final text must match the
 * view's text box. A missing or non-audio path must instead produce a validation error on FilePath
 * and never set IsBusy.
 */
using Xunit;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using VoiceHotKey.UI.Files;
using VoiceHotKey.ViewModels;

namespace VoiceHotKey.Tests;

public class FilesTabTests
{
    [AvaloniaFact]
    public async Task WavFileShowsProgressAndFinalText()
    {
        await using var backend = await BackendStandIn.StartAsync();
        using var services = TestServices.Build();
        using var scope = services.CreateScope();
        var viewModel = scope.ServiceProvider.GetRequiredService<MainViewModel>().FilesViewModel;
        var view = new FilesView { DataContext = viewModel };
        new Window { Content = view }.Show();
        var stages = new List<string>();
        viewModel.PropertyChanged += (_, e) =>
        {
            // Empty values are not recorded, so only named stages reach the list.
            if (e.PropertyName == nameof(FilesViewModel.ProgressStage) && viewModel.ProgressStage != "")
            {
                stages.Add(viewModel.ProgressStage);
            }
        };

        viewModel.FilePath = TabTestHelpers.WriteWav();

        // Busy right after the assignment, because setting the path itself starts the work.
        Assert.True(viewModel.IsBusy);
        await TabTestHelpers.WaitUntilAsync(() => !viewModel.IsBusy);
        Assert.Null(viewModel.ErrorText);
        Assert.Contains(Lang.Resources.TranscribingProgressStage, stages);
        Assert.False(string.IsNullOrWhiteSpace(viewModel.FinalText));
        // Checks the binding: the view's text box shows the same text the view model holds.
        Assert.Equal(viewModel.FinalText, view.FinalTextBox.Text);
    }

    [AvaloniaFact]
    public async Task MissingFileIsRefusedWithoutTranscribing()
    {
        using var services = TestServices.Build();
        using var scope = services.CreateScope();
        var viewModel = scope.ServiceProvider.GetRequiredService<MainViewModel>().FilesViewModel;

        viewModel.FilePath = "/nonexistent/recording.wav";

        Assert.False(viewModel.IsBusy);
        // Errors are read through GetErrors for the FilePath property and turned into strings to
        // compare with the resource text.
        Assert.Contains(Lang.Resources.FileNotExistsOrCantBeAccessed,
            viewModel.GetErrors(nameof(FilesViewModel.FilePath)).Cast<object>().Select(x => x.ToString()));

        // A second unsupported file is refused as the first was.
        foreach (var name in new[] { "notes.txt", "notes.doc" })
        {
            // The GUID prefix keeps each file name unique in the shared temp folder.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + name);
            await File.WriteAllTextAsync(path, "not audio");
            viewModel.FilePath = path;

            Assert.False(viewModel.IsBusy);
            // Each file holds text, not audio, so it must leave the view model invalid without
            // starting any work.
            Assert.False(viewModel.ValidationContext.IsValid);
        }
        await Task.CompletedTask;
    }
}
