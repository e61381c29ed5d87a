/*
 * A selectable context for a hot key: Id is compared against the Action and Translate constants,
 * and Name is the text shown in lists.
 */
using ReactiveUI;

namespace VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;

internal sealed class ActionContextOption : ReactiveObject
{
    public const string Action = "action";
    public const string Translate = "translate";
    public string Id { get; }

    public string Name { get; }

    /// <inheritdoc />
    public ActionContextOption(string id, string name)
    {
        Id = id;
        Name = name;
    }

    /// <inheritdoc />
    public override string ToString() => Name;
}
