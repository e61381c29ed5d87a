using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace VoiceHotKey.Core;
// The System.Text.Json source generator fills in the rest of this partial class at build time,
// producing metadata only for the root types listed here and the types they reach through their
// members. A new request or response type serialized through this context must get its own
// attribute, or serialization fails at runtime instead of at compile time.
[JsonSerializable(typeof(VoiceHotKey.Services.ProblemReportData))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.AuthNonRegisteredRequest))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.SubmitCodeRequest))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.CompletionRequest))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.RefreshTokenResponse))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.AuthRequestResponse))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.BalancersResponse))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.UploadResponse))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.TranscribeResponse))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.TranscribeProgress))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.ErrorResponse))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.PingResponse))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.AIServersResponse))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.CompletionResponse))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.AIPromptsResponse))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.UserConfigResponse))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.UserConfigAIPrompts))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.UserConfigSubstitutions))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.UserConfigHotKeys))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse))]
[JsonSerializable(typeof(VoiceHotKey.Services.VoiceHotKeyService.TranscribeCompletionData))]
internal partial class BackendSourceGenerationContext : JsonSerializerContext
{
}
