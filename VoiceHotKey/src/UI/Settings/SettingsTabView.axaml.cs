/*
 * Lets the user pick a recordings folder: the click handler opens a single-folder picker and
 * writes the chosen folder's local path into the recordings text box.
 */
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using VoiceHotKey.Lang;

namespace VoiceHotKey.UI.Settings;

internal partial class SettingsTabView : ReactiveUserControl<SettingsTabViewModel>
{
    public SettingsTabView()
    {
        InitializeComponent();
    }

    private async void ChooseFolderButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (TopLevel.GetTopLevel(this) is not {} topLevel) return;
        var storageProvider = topLevel.StorageProvider;
        FolderPickerOpenOptions pickerOptions = new() {AllowMultiple = false};
        // The typed path becomes the picker's start location only if it is non-empty and exists on
        // disk; otherwise the picker opens at its default place.
        if (!string.IsNullOrEmpty(RecordingsSaveDirectoryTextBox.Text) && Directory.Exists(RecordingsSaveDirectoryTextBox.Text))
        {
            var folder = await storageProvider.TryGetFolderFromPathAsync(RecordingsSaveDirectoryTextBox.Text);

            if (folder is not null)
            {
                pickerOptions.SuggestedStartLocation = folder;
            }
        }
        
        var selectedFolder = (await storageProvider.OpenFolderPickerAsync(pickerOptions)).FirstOrDefault();
        // A cancelled picker yields no folder, leaving the text box unchanged.
        if (selectedFolder is null) return;

        // TryGetLocalPath may return null for non-local folders, which sets the text to null.
        RecordingsSaveDirectoryTextBox.Text = selectedFolder.TryGetLocalPath();
    }
}
