/*
 * Builds an ordered list of language slots from a provider and saves the picks back after every
 * change. The constructor fills two choice lists sorted by localized name, then adds one slot per
 * saved key and a trailing blank one. Each slot's selection change runs
 * AddOrRemoveLanguageIfNeeded, which adjusts the trailing blanks and saves through
 * InjectToOptions.
 */
using System.Collections.ObjectModel;
using ReactiveUI;
using VoiceHotKey.Platforms;
using VoiceHotKey.Services;

namespace VoiceHotKey.UI.Settings.Fragments;

internal class LanguagesEditorViewModel : ReactiveObject, IDisposable
{
    private readonly ObservableCollection<LanguageItemViewModel> _allLanguages;
    private readonly ObservableCollection<LanguageItemViewModel> _allLanguagesWithoutEmpty;
    private readonly ILanguagesEditorLanguagesProvider _languagesProvider;
    private readonly List<IDisposable> _toDispose = new();

    public ObservableCollection<LanguageViewModel> Languages { get; } = new();

    public LanguagesEditorViewModel(ILanguagesEditorLanguagesProvider languagesProvider, IPlatform platform)
    {
        _languagesProvider = languagesProvider;

        // The first slot draws from this list, so it offers no "not selected" choice; later slots
        // use _allLanguages, which starts with Empty.
        _allLanguagesWithoutEmpty = new();

        _allLanguages = new ObservableCollection<LanguageItemViewModel>
        {
            LanguageItemViewModel.Empty
        };

        foreach (var language in languagesProvider.GetAll().OrderBy(x => x.LocalizedName))
        {
            var item = new LanguageItemViewModel(language.Key, language.LocalizedName);
            _allLanguages.Add(item);
            _allLanguagesWithoutEmpty.Add(item);
        }

        var selectedLanguages = _languagesProvider.Get();

        // Gives at least two slots and one beyond the saved keys: none saved gives 2 blank slots,
        // while three saved give 4 with the last one blank.
        var slotCount = Math.Max(2, selectedLanguages.Length + 1);
        for (int i = 0; i < slotCount; ++i)
        {
            string lang = selectedLanguages.ElementAtOrDefault(i);

            if (string.IsNullOrEmpty(lang))
            {
                Add(LanguageItemViewModel.Empty);
            }
            else
            {
                var languageDesc = _allLanguages.FirstOrDefault(x => x.Key == lang);

                // A saved key missing from the catalogue becomes an item named by its key and is
                // appended to both lists so it stays selectable.
                if (languageDesc == null)
                {
                    languageDesc = new LanguageItemViewModel(lang, lang);

                    _allLanguages.Add(languageDesc);
                    _allLanguagesWithoutEmpty.Add(languageDesc);
                }

                Add(languageDesc);
            }
        }
    }

    private void Add(LanguageItemViewModel languageItem)
    {
        var languageViewModel = new LanguageViewModel(Languages.Count == 0 ? _allLanguagesWithoutEmpty : _allLanguages, languageItem);

        // The initial value is skipped, so only later changes trigger a resize and save; the
        // subscription is kept for Dispose.
        _toDispose.Add(languageViewModel.ObservableForProperty(x => x.SelectedItem, false, true).Subscribe(_ => AddOrRemoveLanguageIfNeeded()));
        Languages.Add(languageViewModel);
    }

    private void AddOrRemoveLanguageIfNeeded()
    {
        // The last slot holds a language, so save and then append a blank slot for the next one.
        if (Languages.Count == 0 ||
            Languages.Last().SelectedItem != LanguageItemViewModel.Empty)
        {
            InjectToOptions();
            Add(LanguageItemViewModel.Empty);
            return;
        }

        if (Languages.Count < 3)
        {
            InjectToOptions();
            return;
        }

        var lastLanguage = Languages[Languages.Count - 1];

        if (lastLanguage.SelectedItem == LanguageItemViewModel.Empty)
        {
            // One trailing slot is dropped only when the last two are both blank, e.g. [en, blank,
            // blank] becomes [en, blank].
            if (Languages[Languages.Count - 2].SelectedItem == LanguageItemViewModel.Empty)
            {
                Languages.Remove(lastLanguage);
            }
        }

        InjectToOptions();
    }

    public void InjectToOptions()
    {
        // Blank slots are skipped and repeated keys kept once in first order, so slots en, blank,
        // de, en save as [en, de].
        var languages = Languages
            .Select(x => x.SelectedItem)
            .Where(i => i != LanguageItemViewModel.Empty)
            .Select(x => x.Key)
            .Distinct()
            .ToArray();

        _languagesProvider.Set(languages);
    }

    public void Dispose()
    {
        foreach (var d in _toDispose)
        {
            d.Dispose();
        }

        _toDispose.Clear();
    }
}
