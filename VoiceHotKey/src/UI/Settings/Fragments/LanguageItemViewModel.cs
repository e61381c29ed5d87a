/*
 * One selectable language: a key plus a display name that is either fixed or fetched from a
 * delegate on every read, so it follows the current UI resources.
 */
using ReactiveUI;
using VoiceHotKey.Lang;

namespace VoiceHotKey.UI.Settings.Fragments;

public class LanguageItemViewModel : ReactiveObject
{
    private readonly string _name;
    private readonly Func<string>? _getName;

    /// <summary>
    /// Shared "not selected" item; the editor code finds blank slots by comparing against this
    /// exact instance.
    /// </summary>
    public static readonly LanguageItemViewModel Empty = new("", () => Resources.NotSelected);

    public string Key { get; }

    public string Name
    {
        get
        {
            if (_getName != null)
            {
                return _getName();
            }

            return _name;
        }
    }

    public LanguageItemViewModel(string key, Func<string> getName)
    {
        Key = key;
        _getName = getName;
    }

    public LanguageItemViewModel(string key, string name)
    {
        Key = key;
        _name = name;
    }

    public override string ToString()
        => Name;
}
