using System.Text.Json;
using System.Text.Json.Serialization;
using VoiceHotKey.Services;
using static VoiceHotKey.Services.VoiceHotKeyService;

namespace VoiceHotKey.Core
{
   [JsonSerializable(typeof(ProblemReportData))]
   [JsonSerializable(typeof(AuthNonRegisteredRequest))]
   [JsonSerializable(typeof(SubmitCodeRequest))]
   [JsonSerializable(typeof(CompletionRequest))]
   [JsonSerializable(typeof(RefreshTokenResponse))]
   [JsonSerializable(typeof(AuthRequestResponse))]
   [JsonSerializable(typeof(BalancersResponse))]
   [JsonSerializable(typeof(UploadResponse))]
   [JsonSerializable(typeof(TranscribeResponse))]
   [JsonSerializable(typeof(TranscribeProgress))]
   [JsonSerializable(typeof(ErrorResponse))]
   [JsonSerializable(typeof(PingResponse))]
   [JsonSerializable(typeof(AIServersResponse))]
   [JsonSerializable(typeof(CompletionResponse))]
   [JsonSerializable(typeof(AIPromptsResponse))]
   [JsonSerializable(typeof(UserConfigResponse))]
   [JsonSerializable(typeof(UserConfigAIPrompts))]
   [JsonSerializable(typeof(UserConfigSubstitutions))]
   [JsonSerializable(typeof(UserConfigHotKeys))]
   [JsonSerializable(typeof(AIModelsResponse))]
   [JsonSerializable(typeof(TranscribeCompletionData))]
   internal partial class BackendSourceGenerationContext : JsonSerializerContext
   {
   }
}
