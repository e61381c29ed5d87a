/*
 * Supplies compile-time generated System.Text.Json serialization metadata for HistoryItem, shared
 * through one static context instance.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using VoiceHotKey.Services.History;
using VoiceHotKey.Services.VoiceHotKeyService;

namespace VoiceHotKey.Core
{
    [JsonSerializable(typeof(HistoryItem))]
    internal partial class HistoryItemSourceGenerationContext : JsonSerializerContext
    {
        public static readonly HistoryItemSourceGenerationContext Custom = new HistoryItemSourceGenerationContext(
            new JsonSerializerOptions
            {
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
            });
    }
}
