using VoiceHotKey.Settings;

namespace VoiceHotKey.UI.ActionSelection.Definitions;

/// <summary>
/// 自定义 AI 快捷动作的实现
/// </summary>
/// <param name="Header">动作头, 用于标识动作来源, 依次为: 翻译,润色,自定义</param>
internal record AICustomActionDefinition
    (string Header, AIItemDto Item, bool IsVisible = true)
    : IActionDefinition
{
    /// <summary>
    /// The id is the item's own Id, unchanged, so the Header never affects which action a hotkey is
    /// bound to.
    /// </summary>
    public string ResolveId()
    {
        return Item.Id;
    }

    public string ResolveDisplayName()
    {
        return string.IsNullOrEmpty(Header) ? Item.Name : Header + ": " + Item.Name;
    }
}
