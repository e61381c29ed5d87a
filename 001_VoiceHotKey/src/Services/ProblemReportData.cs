using System;
using System.Text.Json.Serialization;
using VoiceHotKey.Services;

namespace VoiceHotKey.Services
{
    /// <summary>
    /// Serialized through the source-generated BackendSourceGenerationContext, so any property
    /// added here is picked up when the project is rebuilt. Null strings are written as JSON null
    /// unless that context's options say otherwise.
    /// </summary>
    public class ProblemReportData {
        public string? InternalUserId { get; set; }
        public string? OS { get; set; }
        public string? App { get; set; }
        public string? Version { get; set; }
        public string? Hardware { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is sent as DateTime.MinValue rather than omitted.
        /// System.Text.Json writes ISO 8601, and the DateTimeKind decides the suffix: Utc adds "Z",
        /// Local adds the machine's offset, Unspecified adds none.
        /// </summary>
        public DateTime Date { get; set; }
    }
}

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
    internal partial class BackendSourceGenerationContext : JsonSerializerContext {
    }
}
