/*
 * Kinds of token a replacement pattern is split into: literal text or group.
 */
using Velopack;

namespace VoiceHotKey;

public enum PatternTokenType
{
    Text,
    Group
}
