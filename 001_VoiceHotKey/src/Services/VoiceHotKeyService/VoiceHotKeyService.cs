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
