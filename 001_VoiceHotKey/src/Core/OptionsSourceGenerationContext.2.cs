using VoiceHotKey.Settings;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VoiceHotKey.Core
{
    [JsonSerializable(typeof(BalancersOptions))]
    [JsonSerializable(typeof(AccountOptions))]
    [JsonSerializable(typeof(AppOptions))]
    [JsonSerializable(typeof(NotificationsOptions))]
    [JsonSerializable(typeof(AIOptions))]
    [JsonSerializable(typeof(HotKeysOptions))]
    internal partial class OptionsSourceGenerationContext : JsonSerializerContext
    {
    }
}
