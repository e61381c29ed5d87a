/*
 * One language slot: the choices it offers and the choice currently picked, each raising change
 * notifications when replaced.
 */
using System.Collections.ObjectModel;
using ReactiveUI;

namespace VoiceHotKey.UI.Settings.Fragments;

public class LanguageViewModel : ReactiveObject
{
    private ObservableCollection<LanguageItemViewModel> _items;
    private LanguageItemViewModel _selectedItem;

    public LanguageViewModel(
        ObservableCollection<LanguageItemViewModel> items,
        LanguageItemViewModel selectedItem)
    {
        _items = items;
        _selectedItem = selectedItem;
    }

    public ObservableCollection<LanguageItemViewModel> Items
    {
        get => _items;
        set => this.RaiseAndSetIfChanged(ref _items, value);
    }

    public LanguageItemViewModel SelectedItem
    {
        get => _selectedItem;
        // Notifies only when a different item is set; the editor listens to this to grow, shrink
        // and save the slot list.
        set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
    }
}
