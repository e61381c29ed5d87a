/*
 * Provides compile-time generated JSON metadata for InfoData, so serializing that type needs no
 * runtime reflection.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using VoiceHotKey.Services;

namespace VoiceHotKey.Core;

[JsonSerializable(typeof(InfoData))]
internal partial class InfoDataSourceGenerationContext : JsonSerializerContext
{
    /// <summary>
    /// Shared instance: output has no indentation, a property FooBar is written as "foo_bar", and
    /// allowing all Unicode ranges leaves most non-ASCII text unescaped.
    /// </summary>
    public static readonly InfoDataSourceGenerationContext Custom = new(new JsonSerializerOptions
    {
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
        WriteIndented = false,
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower
    });
}
