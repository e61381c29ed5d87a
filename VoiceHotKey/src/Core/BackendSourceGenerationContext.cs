using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Text.Unicode;
using Avalonia.Input;
using VoiceHotKey.Platforms.Mouse;
using VoiceHotKey.Services;
using VoiceHotKey.Settings;

namespace VoiceHotKey.Core;

[JsonSourceGenerationOptions]
[JsonSerializable(typeof(ProblemReportData))]
[JsonSerializable(typeof(VoiceHotKeyService.AIModelsResponse))]
[JsonSerializable(typeof(VoiceHotKeyService.AIPromptsResponse))]
[JsonSerializable(typeof(VoiceHotKeyService.AIServersResponse))]
[JsonSerializable(typeof(VoiceHotKeyService.AuthNonRegisteredRequest))]
[JsonSerializable(typeof(VoiceHotKeyService.AuthRequestResponse))]
[JsonSerializable(typeof(VoiceHotKeyService.BalancersResponse))]
[JsonSerializable(typeof(VoiceHotKeyService.CompletionRequest))]
[JsonSerializable(typeof(VoiceHotKeyService.CompletionResponse))]
[JsonSerializable(typeof(VoiceHotKeyService.ErrorResponse))]
[JsonSerializable(typeof(VoiceHotKeyService.PingResponse))]
[JsonSerializable(typeof(VoiceHotKeyService.RefreshTokenResponse))]
[JsonSerializable(typeof(VoiceHotKeyService.SubmitCodeRequest))]
[JsonSerializable(typeof(VoiceHotKeyService.TranscribeCompletionData))]
[JsonSerializable(typeof(VoiceHotKeyService.TranscribeProgress))]
[JsonSerializable(typeof(VoiceHotKeyService.TranscribeResponse))]
[JsonSerializable(typeof(VoiceHotKeyService.UploadResponse))]
[JsonSerializable(typeof(VoiceHotKeyService.UserConfigAIPrompts))]
[JsonSerializable(typeof(VoiceHotKeyService.UserConfigHotKeys))]
[JsonSerializable(typeof(VoiceHotKeyService.UserConfigResponse))]
[JsonSerializable(typeof(VoiceHotKeyService.UserConfigSubstitutions))]
internal partial class BackendSourceGenerationContext : JsonSerializerContext
{
    // Custom context: apply converter to support TimeSpan serialization
    public static BackendSourceGenerationContext Custom { get; } = new BackendSourceGenerationContext(new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
        Converters = { new CustomTimeSpanJsonConverter() }
    });
}
