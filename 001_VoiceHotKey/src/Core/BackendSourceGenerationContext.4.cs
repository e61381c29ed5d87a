using System.Text.Json.Serialization;
using VoiceHotKey.Services;

namespace VoiceHotKey.Core
{
    [JsonSerializable(typeof(ProblemReportData))]
    [JsonSerializable(typeof(VoiceHotKeyService.AuthNonRegisteredRequest))]
    [JsonSerializable(typeof(VoiceHotKeyService.SubmitCodeRequest))]
    [JsonSerializable(typeof(VoiceHotKeyService.CompletionRequest))]
    [JsonSerializable(typeof(VoiceHotKeyService.RefreshTokenResponse))]
    [JsonSerializable(typeof(VoiceHotKeyService.AuthRequestResponse))]
    [JsonSerializable(typeof(VoiceHotKeyService.BalancersResponse))]
    [JsonSerializable(typeof(VoiceHotKeyService.UploadResponse))]
    [JsonSerializable(typeof(VoiceHotKeyService.TranscribeResponse))]
    [JsonSerializable(typeof(VoiceHotKeyService.TranscribeProgress))]
    [JsonSerializable(typeof(VoiceHotKeyService.ErrorResponse))]
    [JsonSerializable(typeof(VoiceHotKeyService.PingResponse))]
    [JsonSerializable(typeof(VoiceHotKeyService.AIServersResponse))]
    [JsonSerializable(typeof(VoiceHotKeyService.CompletionResponse))]
    [JsonSerializable(typeof(VoiceHotKeyService.AIPromptsResponse))]
    [JsonSerializable(typeof(VoiceHotKeyService.UserConfigResponse))]
    [JsonSerializable(typeof(VoiceHotKeyService.UserConfigAIPrompts))]
    [JsonSerializable(typeof(VoiceHotKeyService.UserConfigSubstitutions))]
    [JsonSerializable(typeof(VoiceHotKeyService.UserConfigHotKeys))]
    [JsonSerializable(typeof(VoiceHotKeyService.AIModelsResponse))]
    [JsonSerializable(typeof(VoiceHotKeyService.TranscribeCompletionData))]
    internal partial class BackendSourceGenerationContext : JsonSerializerContext;
}
