namespace VoiceHotKey.UI.ActionSelection.Definitions;

/// <summary>
/// 默认 AI 动作的实现
/// </summary>
/// <param name="Header">动作头, 用于标识动作来源, 依次为: 翻译,润色,自定义</param>
/// <param name="Id">值为 AIActionDto 的 Id 字段</param>
/// <param name="Name">值为 AIActionDto 的 Name 字段, 用于显示在 UI 上</param>
/// <param name="Param">仅翻译动作拥有, 是目标语言代码. 默认翻译动作 id 为 translate, 若传入目标语言代码, 则 id 为 translate_目标语言代码</param>
/// <param name="IsVisible">是否在菜单中显示</param>
internal record AIDefaultActionDefinition
    (string Header, string Id, string Name, string? Param = null, bool IsVisible = true)
    : IActionDefinition
{
    public string ResolveId()
    {
        // A null or empty Param keeps the plain Id. Otherwise Param follows an underscore, so Id
        // "translate" with Param "en" gives "translate_en".
        return string.IsNullOrEmpty(Param)
            ? Id
            : Id + "_" + Param;
    }

    public string ResolveDisplayName()
    {
        return string.IsNullOrEmpty(Header) ? Name : Header + ": " + Name;
    }
}
