/*
 * Generic view model holding an item collection and a selected item, each with change
 * notification. Nothing keeps SelectedItem a member of Items.
 */
using System.Collections.ObjectModel;
using ReactiveUI;

namespace VoiceHotKey.ViewModels;

public class Conductor<TItem> : Screen
{
    private TItem? _selectedItem;

    public TItem? SelectedItem
    {
        get => _selectedItem;
        set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
    }

    public ObservableCollection<TItem> Items
    {
        get => _items;
        set => this.RaiseAndSetIfChanged(ref _items, value);
    }

    private ObservableCollection<TItem> _items = new();
}
