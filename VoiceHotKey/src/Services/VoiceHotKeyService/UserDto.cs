/*
 * Immutable record holding one email string, with value-based equality and positional
 * deconstruction.
 */
namespace VoiceHotKey.Services.VoiceHotKeyService;

public record UserDto(string Email);
