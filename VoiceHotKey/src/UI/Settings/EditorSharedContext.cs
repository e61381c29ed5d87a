/*
 * Builds the option lists that the settings editors share: two fixed action-context choices, each
 * labelled with an emoji plus localized text, and the translation target languages. Both
 * collections are filled once in the constructor and are not changed afterwards here.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using VoiceHotKey.Lang;
using VoiceHotKey.Services;
using VoiceHotKey.UI.Settings.Fragments;
using VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;
using VoiceHotKey.Utils;

namespace VoiceHotKey.UI.Settings;

internal sealed class EditorSharedContext
{
    public ObservableCollection<ActionContextOption> ActionContextOptions { get; } = new();
    public ObservableCollection<LanguageItemViewModel> TranslateLanguages { get; } = new();

    public EditorSharedContext()
    {
        ActionContextOptions.Add(
            new ActionContextOption("action", $"{EmojiUtils.GetEmoji("Action")}{Resources.Action}"));
        ActionContextOptions.Add(new ActionContextOption("translate",
            $"{EmojiUtils.GetEmoji("TranslateTo")}{Resources.TranslateTo}"));

        // Languages are sorted by their localized display name, not by key.
        TranslateLanguages.AddRange(LanguagesProvider.TranslateLanguages
            .Select(x => new LanguageItemViewModel(x.Key, x.LocalizedName))
            .OrderBy(x => x.Name));
    }
}
