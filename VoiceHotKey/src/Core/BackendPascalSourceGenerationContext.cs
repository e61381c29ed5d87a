/*
 * Supplies compile-time System.Text.Json metadata for two response types of VoiceHotKeyService, so
 * they can be read and written without reflection.
 */
namespace VoiceHotKey.Core;

using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using VoiceHotKey.Services;

[JsonSerializable(typeof(VoiceHotKeyService.AuthNonRegisteredResponse))]
[JsonSerializable(typeof(VoiceHotKeyService.UserResponse))]
internal partial class BackendPascalSourceGenerationContext : JsonSerializerContext
{
    public static readonly BackendPascalSourceGenerationContext Custom = new(new System.Text.Json.JsonSerializerOptions()
    {
        PropertyNameCaseInsensitive = true,
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
    });
}
