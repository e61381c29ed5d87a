using System.Collections.ObjectModel;
using ReactiveUI;

namespace VoiceHotKey.UI.ActionSelection;

/// <summary>
/// One row of the action selector: an optional header and its action buttons.
/// </summary>
internal class ActionRowViewModel : ReactiveObject
{
    public string Header { get; init; } = string.Empty;

    public bool HaveHeader => !string.IsNullOrEmpty(Header);

    public ObservableCollection<ActionViewModel> Items { get; init; } = new();
}
