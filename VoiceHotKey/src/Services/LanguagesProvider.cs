/*
 * Maps language and culture codes to display names held in the resources under a "Lang" prefix,
 * and falls back to the code itself when no name is found. GetName looks up the resource key once
 * per code, caching it in KeyByCode, then reads the string in the requested culture. The Language
 * and UILanguage records call it at construction for an invariant-culture Name and on every read
 * for LocalizedName. Transcription and translation share one list built from every entry in Names,
 * while the interface list holds English alone.
 */
#region

using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Globalization;
using System.Resources;

#endregion

namespace VoiceHotKey.Services;

/// <summary>
/// Name is fixed when the record is built; LocalizedName is looked up again on each read, so it
/// follows changes to Resources.Culture.
/// </summary>
internal record Language(string Key)
{
    public string Key { get; init; } = Key;
    public string Name { get; init; } = LanguagesProvider.GetFullName(Key);

    public string LocalizedName => LanguagesProvider.GetLocalizedFullName(Key);
}

internal record UILanguage(string CultureName)
{
    public string CultureName { get; init; } = CultureName;

    public string Name { get; init; } = LanguagesProvider.GetFullName(CultureName);

    public string LocalizedName => LanguagesProvider.GetLocalizedFullName(CultureName);
}

/// <summary>
/// The languages offered for transcription, translation and the interface, named by the Lang*
/// strings of the resources.
/// </summary>
internal static class LanguagesProvider
{
    /// <summary>
    /// Language code → the name in the resources' Lang* keys.
    /// </summary>
    private static readonly (string Code, string Name)[] Names =
    [
        ("af", "Afrikaans"), ("sq", "Albanian"), ("am", "Amharic"), ("ar", "Arabic"), ("hy", "Armenian"),
        ("as", "Assamese"), ("az", "Azerbaijani"), ("ba", "Bashkir"), ("eu", "Basque"), ("be", "Belarusian"),
        ("bn", "Bengali"), ("bs", "Bosnian"), ("br", "Breton"), ("bg", "Bulgarian"), ("yue", "Cantonese"),
        ("ca", "Catalan"), ("ceb", "Cebuano"), ("zh", "Chinese"), ("co", "Corsican"), ("hr", "Croatian"),
        ("cs", "Czech"), ("da", "Danish"), ("nl", "Dutch"), ("en", "English"), ("eo", "Esperanto"),
        ("et", "Estonian"), ("fo", "Faroese"), ("fi", "Finnish"), ("fr", "French"), ("fy", "Frisian"),
        ("gl", "Galician"), ("ka", "Georgian"), ("de", "German"), ("el", "Greek"), ("gu", "Gujarati"),
        ("ht", "HaitianCreole"), ("ha", "Hausa"), ("haw", "Hawaiian"), ("he", "Hebrew"), ("hi", "Hindi"),
        ("hmn", "Hmong"), ("hu", "Hungarian"), ("is", "Icelandic"), ("ig", "Igbo"), ("id", "Indonesian"),
        ("ga", "Irish"), ("it", "Italian"), ("ja", "Japanese"), ("jv", "Javanese"), ("kn", "Kannada"),
        ("kk", "Kazakh"), ("km", "Khmer"), ("rw", "Kinyarwanda"), ("ko", "Korean"), ("ku", "Kurdish"),
        ("ky", "Kyrgyz"), ("lo", "Lao"), ("la", "Latin"), ("lv", "Latvian"), ("ln", "Lingala"),
        ("lt", "Lithuanian"), ("lb", "Luxembourgish"), ("mk", "Macedonian"), ("mg", "Malagasy"), ("ms", "Malay"),
        ("ml", "Malayalam"), ("mt", "Maltese"), ("mi", "Maori"), ("mr", "Marathi"), ("mn", "Mongolian"),
        ("my", "Myanmar"), ("ne", "Nepali"), ("no", "Norwegian"), ("ny", "NyanjaChichewa"), ("nn", "Nynorsk"),
        ("oc", "Occitan"), ("or", "Odia"), ("ps", "Pashto"), ("fa", "Persian"), ("pl", "Polish"),
        ("pt", "Portuguese"), ("pa", "Punjabi"), ("ro", "Romanian"), ("ru", "Russian"), ("sm", "Samoan"),
        ("sa", "Sanskrit"), ("gd", "ScottishGaelic"), ("sr", "Serbian"), ("st", "Sesotho"), ("sn", "Shona"),
        ("sd", "Sindhi"), ("si", "Sinhala"), ("sk", "Slovak"), ("sl", "Slovenian"), ("so", "Somali"),
        ("es", "Spanish"), ("su", "Sundanese"), ("sw", "Swahili"), ("sv", "Swedish"), ("tl", "Tagalog"),
        ("tg", "Tajik"), ("ta", "Tamil"), ("tt", "Tatar"), ("te", "Telugu"), ("th", "Thai"),
        ("bo", "Tibetan"), ("tr", "Turkish"), ("tk", "Turkmen"), ("uk", "Ukrainian"), ("ur", "Urdu"),
        ("ug", "Uyghur"), ("uz", "Uzbek"), ("vi", "Vietnamese"), ("cy", "Welsh"), ("xh", "Xhosa"),
        ("yi", "Yiddish"), ("yo", "Yoruba"), ("zu", "Zulu")
    ];

    /// <summary>
    /// Maps each code to its resource key, ignoring case so "EN" and "en" share an entry. A null
    /// value is stored for unknown codes so they are not searched again.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string?> KeyByCode = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The interface languages: those the resources are written in.
    /// </summary>
    public static IReadOnlyCollection<UILanguage> SupportedUILanguages { get; } = [new UILanguage("en")];

    /// <summary>
    /// Holds one Language per table entry, in table order, which is alphabetical by English name.
    /// </summary>
    public static IReadOnlyCollection<Language> TranscribeLanguages { get; } = Names.Select(x => new Language(x.Code)).ToArray();

    /// <summary>
    /// This is the same instance, so both lists always match.
    /// </summary>
    public static IReadOnlyCollection<Language> TranslateLanguages { get; } = TranscribeLanguages;

    /// <summary>
    /// The English name, or the code itself when it is not known.
    /// </summary>
    public static string GetFullName(string code) => GetName(code, CultureInfo.InvariantCulture);

    /// <summary>
    /// The name in the interface language, or the code itself when it is not known.
    /// </summary>
    public static string GetLocalizedFullName(string code) => GetName(code, VoiceHotKey.Lang.Resources.Culture);

    /// <summary>
    /// Example: "en-US" splits to "en", matches English and gives the key "LangEnglish". "xx" finds
    /// no match, caches null and returns "xx". A null code is cached under the empty string and
    /// returns empty.
    /// </summary>
    private static string GetName(string code, CultureInfo? culture)
    {
        // Under concurrency GetOrAdd may run this factory more than once for one code, but every
        // run yields the same key.
        var key = KeyByCode.GetOrAdd(code ?? string.Empty, c =>
        {
            // A culture name such as "en-US" is named by its language.
            var language = c.Split('-', '_')[0];
            // When nothing matches, FirstOrDefault yields a default tuple whose Name is null,
            // which marks the code as unknown.
            var name = Names.FirstOrDefault(x => string.Equals(x.Code, language, StringComparison.OrdinalIgnoreCase)).Name;
            return name is null ? null : "Lang" + name;
        });

        // A null culture makes ResourceManager use the current UI culture; a missing resource
        // string also falls back to the code.
        return (key is null ? null : VoiceHotKey.Lang.Resources.ResourceManager.GetString(key, culture)) ?? code ?? string.Empty;
    }
}
