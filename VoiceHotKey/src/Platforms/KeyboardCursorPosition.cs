/*
 * Holds the on-screen caret position for a focused element, plus a success flag.
 */
using VoiceHotKey.Common.Platforms.Interfaces;

namespace VoiceHotKey.Platforms;

public record KeyboardCursorPosition(IPlatformFocusData FocusData, int Left, int Bottom, int Top, bool Success);
