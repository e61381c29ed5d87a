using VoiceHotKey.Settings;

namespace VoiceHotKey.Services.VoiceHotKeyService;

public record SubmitCodeRequest(Guid Uuid, string Code);

public record AuthNonRegisteredRequest(string DeviceId, string OS, string App);

/// <summary>
/// Internal by default; models and their licences arrive in one response.
/// </summary>
record AIModelsResponse(AIModelDto[] Items, AILicenseDto[] Licenses);

record AIServersResponse(AIServerDto[] Items);

record BalancersResponse(BalancerDto[] Items);

record AIPromptsResponse(AIPromptDto[] Items);

/// <summary>
/// Error is the word that picks the exception; Stop forbids failover; Status is set only inside
/// streamed lines.
/// </summary>
public record ErrorResponse(string Error, string Message, bool? Stop = null, int? Status = null);

public record UploadResponse(string Uuid);

public record PingResponse(string Pong);

public record AuthRequestResponse(Guid Uuid);

public record RefreshTokenResponse(string Token);

public record CompletionRequest(string Text, string? AppLang, string TextLang, string? Prompt, string? PromptId, string? PromptParam, string? Model);

public record AIPromptDto(string Id, string Name, string Prompt);
