namespace VoiceHotKey.UI.ActionSelection;

/// <summary>
/// What a key or wheel event means in the action selector. Unknown: not an action key;
/// None: a text box key that the text box handles itself.
/// </summary>
internal enum ActionSelectorActions
{
    Unknown,
    None,
    Cancel,
    AsIs,
    Activate,
    ActivateInPlace,
    Next,
    Prev,
    NextNoLoop,
    PrevNoLoop,
    PrevItem,
    NextItem,
    PrevRow,
    NextRow,
}
