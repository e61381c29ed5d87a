/*
 * Holds a user configuration reply as a flag plus raw JSON, which Map turns into typed records
 * such as the prompt, substitution or hotkey lists.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;
using VoiceHotKey.Settings;

#nullable enable
namespace VoiceHotKey.Services.VoiceHotKeyService;

#region UserConfig
internal record UserConfigAIPrompts(AIItemDto[] Items);

internal record UserConfigSubstitutions(SubstitutionPair[] Items);

internal record UserConfigHotKeys(HotKeyRecord[] Items);

internal record UserConfigResponse(bool Has, JsonObject Data)
{
    /// <summary>
    /// Deserializes Data through the caller's JsonTypeInfo; the result is declared non-null.
    /// </summary>
    public T Map<T>(JsonTypeInfo<T> jsonTypeInfo)
        where T : class => JsonSerializer.Deserialize(Data, jsonTypeInfo)!;
}
#endregion
