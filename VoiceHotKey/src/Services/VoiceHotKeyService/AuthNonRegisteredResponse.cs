/*
 * Immutable record pairing a token string with a UserLicenseDto, compared by value.
 */
namespace VoiceHotKey.Services.VoiceHotKeyService;

public record AuthNonRegisteredResponse(string Token, UserLicenseDto License);
