using System.Diagnostics.CodeAnalysis;

namespace VoiceHotKey.Settings;

/// <summary>
/// One substitution. Text written between slashes, such as <c>/(\w+)@/</c>, is a regular
/// expression; in Replace it is a replace pattern (\1 a group, \U \L \E the case, \n \r).
/// </summary>
public record SubstitutionPair(string Match, string Replace)
{
    public bool IsEmpty() => string.IsNullOrEmpty(Match);

    public static bool IsRegEx(string? input) => TryGetRegEx(input, out _);

    public static bool TryGetRegEx(string? input, [NotNullWhen(true)] out string? regex)
    {
        if (input is { Length: > 2 } && input[0] == '/' && input[^1] == '/')
        {
            regex = input[1..^1];
            return true;
        }

        regex = null;
        return false;
    }
}
