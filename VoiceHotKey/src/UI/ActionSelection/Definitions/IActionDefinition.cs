namespace VoiceHotKey.UI.ActionSelection.Definitions;

/// <summary>
/// One button of the action selector, as AIActionsProvider lists it.
/// </summary>
internal interface IActionDefinition
{
    string Header { get; }

    bool IsVisible { get; }

    string ResolveId();

    string ResolveDisplayName();
}
