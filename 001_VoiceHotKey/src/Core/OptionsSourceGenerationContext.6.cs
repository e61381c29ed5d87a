using System.Text.Json.Serialization;

using VoiceHotKey.Settings;

namespace VoiceHotKey.Core;

[JsonSerializable(typeof(BalancersOptions))]
[JsonSerializable(typeof(AccountOptions))]
[JsonSerializable(typeof(AppOptions))]
[JsonSerializable(typeof(NotificationsOptions))]
[JsonSerializable(typeof(AIOptions))]
[JsonSerializable(typeof(HotKeysOptions))]
internal partial class OptionsSourceGenerationContext : JsonSerializerContext
{
}
