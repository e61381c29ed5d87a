/*
 * Positional records holding transcription and completion text plus completion settings, where
 * only AppLang is declared non-nullable.
 */
namespace VoiceHotKey.Services.VoiceHotKeyService;

public record TranscribeResponse(string Text, string Language, string Error, string Message, string Completion);
public record CompletionResponse(string Completion);
public record TranscribeCompletionData(string AppLang, string? Prompt, string? PromptId, string? PromptParam, string? Model);
