using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;

namespace VoiceHotKey.UI.Files;

/// <summary>
/// The Files tab: an audio file dropped on the area, picked with a click or typed in is
/// transcribed at once; the microphone button records and transcribes.
/// </summary>
internal partial class FilesView : ReactiveUserControl<FilesViewModel>
{
    public FilesView()
    {
        InitializeComponent();
        DropArea.AddHandler(DragDrop.DropEvent, DropArea_OnDrop);
    }

    private void DropArea_OnDrop(object? sender, DragEventArgs e)
    {
        var path = e.Data.GetFiles()?.FirstOrDefault()?.TryGetLocalPath();
        if (path is not null && ViewModel is { } viewModel)
        {
            viewModel.FilePath = path;
        }
    }

    private async void DropArea_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (TopLevel.GetTopLevel(this) is not { } topLevel || ViewModel is not { } viewModel)
        {
            return;
        }

        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter =
            [
                new FilePickerFileType(Lang.Resources.File) { Patterns = Constants.AudioFileExtensions.Select(x => "*" + x).ToArray() },
                FilePickerFileTypes.All,
            ],
        });
        // A cancelled picker gives no file and leaves the path as it is.
        var path = files.FirstOrDefault()?.TryGetLocalPath();
        if (path is not null)
        {
            viewModel.FilePath = path;
        }
    }
}
