using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;

namespace VoiceHotKey.Core;

/// <summary>Json model context.</summary>
#pragma warning disable CA1852 // 可以将类型设为“sealed”，因为没有已知的内部子类型
[JsonSerializable(typeof(VoiceHotKey.Settings.BalancersOptions))]
[JsonSerializable(typeof(VoiceHotKey.Settings.AccountOptions))]
[JsonSerializable(typeof(VoiceHotKey.Settings.AppOptions))]
[JsonSerializable(typeof(VoiceHotKey.Settings.NotificationsOptions))]
[JsonSerializable(typeof(VoiceHotKey.Settings.AIOptions))]
[JsonSerializable(typeof(VoiceHotKey.Settings.HotKeysOptions))]
[JsonSerializable(typeof(VoiceHotKey.Settings.SubstitutionOptions))]

#pragma warning restore CA1852 // 可以将类型设为“sealed”，因为没有已知的内部子类型
internal partial class OptionsSourceGenerationContext : JsonSerializerContext
{
    /// <summary>
    /// Provides access to a <see cref="OptionsSourceGenerationContext" /> that writes indented JSON without escaping non-ASCII characters.
    /// </summary>
    public static OptionsSourceGenerationContext Custom { get; } =
        new OptionsSourceGenerationContext(
            new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
            });
}
