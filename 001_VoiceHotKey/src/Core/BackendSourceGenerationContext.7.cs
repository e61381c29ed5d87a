using System.Text.Json.Serialization;
using VoiceHotKey.Services;
using static VoiceHotKey.Services.VoiceHotKeyService;
namespace VoiceHotKey.Core
{
    [JsonSerializable(typeof(ProblemReportData))]
    [JsonSerializable(typeof(AIModelsResponse))]
    [JsonSerializable(typeof(AIPromptsResponse))]
    [JsonSerializable(typeof(AIServersResponse))]
    [JsonSerializable(typeof(AuthNonRegisteredRequest))]
    [JsonSerializable(typeof(AuthRequestResponse))]
    [JsonSerializable(typeof(BalancersResponse))]
    [JsonSerializable(typeof(CompletionRequest))]
    [JsonSerializable(typeof(CompletionResponse))]
    [JsonSerializable(typeof(ErrorResponse))]
    [JsonSerializable(typeof(PingResponse))]
    [JsonSerializable(typeof(RefreshTokenResponse))]
    [JsonSerializable(typeof(SubmitCodeRequest))]
    [JsonSerializable(typeof(TranscribeCompletionData))]
    [JsonSerializable(typeof(TranscribeProgress))]
    [JsonSerializable(typeof(TranscribeResponse))]
    [JsonSerializable(typeof(UploadResponse))]
    [JsonSerializable(typeof(UserConfigAIPrompts))]
    [JsonSerializable(typeof(UserConfigHotKeys))]
    [JsonSerializable(typeof(UserConfigResponse))]
    [JsonSerializable(typeof(UserConfigSubstitutions))]
    internal partial class BackendSourceGenerationContext : JsonSerializerContext
    {
    }
}
