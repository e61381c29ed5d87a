using System.ComponentModel;

namespace VoiceHotKey.UI.Settings.Fragments;

/// <summary>
/// A row of a CollectionEditorViewModel: its position in the list and whether it is the blank row.
/// </summary>
public interface ICollectionItem : INotifyPropertyChanged
{
    int Index { get; set; }

    bool IsEmpty { get; }
}
