#region

using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Resources;

#endregion

namespace VoiceHotKey.Services;

internal record Language(string Key)
{
    public string Key { get; init; } = Key;
    /// <summary>
    /// Name is computed once at creation. A with-expression changing Key keeps the old Name, while
    /// LocalizedName follows Key.
    /// </summary>
    public string Name { get; init; } = LanguagesProvider.GetFullName(Key);

    public string LocalizedName => LanguagesProvider.GetLocalizedFullName(Key);
}

internal record UILanguage(string CultureName)
{
    public string CultureName { get; init; } = CultureName;

    public string Name { get; init; } = LanguagesProvider.GetFullName(CultureName);

    public string LocalizedName => LanguagesProvider.GetLocalizedFullName(CultureName);
}
