/*
 * Provides compile-time generated JSON metadata for the two request types of VoiceHotKeyService,
 * with one shared instance built with custom options.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using VoiceHotKey.Services;

namespace VoiceHotKey.Core;

[JsonSerializable(typeof(VoiceHotKeyService.AuthNonRegisteredRequest))]
[JsonSerializable(typeof(VoiceHotKeyService.SubmitCodeRequest))]

internal partial class RequestsSourceGenerationContext : JsonSerializerContext
{
    public static readonly RequestsSourceGenerationContext Custom = new(new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true,
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
    });
}
