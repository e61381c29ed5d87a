/*
 * Describes a local action: its id is the enum member's name in lowercase, and its display name
 * gets a "Header: " prefix only when a header is set.
 */
namespace VoiceHotKey.UI.ActionSelection.Definitions;

/// <summary>
/// 本地动作的实现
/// </summary>
/// <param name="Header">动作头, 用于标识动作来源, 依次为: 翻译,润色,自定义</param>
internal record LocalActionDefinition
    (string Header, LocalActionType Id, string Name, bool IsVisible = true)
    : IActionDefinition
{
    public string ResolveId()
    {
        // The invariant culture keeps the id the same whatever the system locale is.
        return Id.ToString().ToLowerInvariant();
    }

    public string ResolveDisplayName()
    {
        return string.IsNullOrEmpty(Header) ? Name : Header + ": " + Name;
    }
}
