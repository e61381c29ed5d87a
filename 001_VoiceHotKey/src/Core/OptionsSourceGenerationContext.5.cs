using System.Text.Json.Serialization;
using VoiceHotKey.Settings;

namespace VoiceHotKey.Core
{
    [JsonSerializable(typeof(HotKeysOptions))]
    [JsonSerializable(typeof(AppOptions))]
    [JsonSerializable(typeof(NotificationsOptions))]
    [JsonSerializable(typeof(AccountOptions))]
    [JsonSerializable(typeof(AIOptions))]
    [JsonSerializable(typeof(BalancersOptions))]
    internal partial class OptionsSourceGenerationContext : JsonSerializerContext
    {
    }
}
